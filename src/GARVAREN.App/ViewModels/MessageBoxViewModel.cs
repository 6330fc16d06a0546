/*
 * Three-button dialog whose texts default to the account-expired prompt. The public setters can
 * replace them before the dialog is shown; they raise no change notification. Each button records
 * which one was pressed in MessageBoxResponse and then closes. Only the primary button closes with
 * a true dialog result, so callers that need to tell secondary from tertiary must read
 * MessageBoxResponse.
 */
using Caliburn.Micro;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;

namespace GARVAREN.App.ViewModels
{
    public class MessageBoxViewModel : Screen
    {
        public string PrimaryButtonText { get; set; }

        public string SecondaryButtonText { get; set; }

        public string TertiaryButtonText { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Stays null if the dialog closes some other way than through one of the three buttons.
        /// </summary>
        public MessageBoxResponse? MessageBoxResponse { get; internal set; }

        public MessageBoxViewModel()
        {
            DisplayName = App.AppName;
            Title = Resources.AccountExpired;
            Message = Resources.AccountExpiredMessage;
            PrimaryButtonText = Resources.RenewNow;
            SecondaryButtonText = Resources.SwitchAccount;
            TertiaryButtonText = Resources.NotNow;
        }

        public void PrimaryButton()
        {
            MessageBoxResponse = Models.MessageBoxResponse.Primary;
            TryClose(true);
        }

        public void SecondaryButton()
        {
            MessageBoxResponse = Models.MessageBoxResponse.Secondary;
            TryClose(false);
        }

        public void TertiaryButton()
        {
            MessageBoxResponse = Models.MessageBoxResponse.Tertiary;
            TryClose(false);
        }
    }
}
