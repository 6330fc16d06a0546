using System.Windows.Controls;
using GARVAREN.App.ViewModels;

namespace GARVAREN.App.Views
{
    public partial class PasswordManagerAddOnView : UserControl
    {
        public PasswordManagerAddOnView()
        {
            this.InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is PasswordManagerAddOnViewModel viewModel)
                {
                    viewModel.PropertyChanged += (sender, args) => { if (args.PropertyName == nameof(viewModel.HtmlContent)) ShowPage(); };
                }
                ShowPage();
            };
        }

        /// <summary>
        /// Shows the view model's HTML page (a content file) as a page, not as markup.
        /// </summary>
        private void ShowPage()
        {
            string html = (DataContext as PasswordManagerAddOnViewModel)?.HtmlContent;
            if (!string.IsNullOrEmpty(html))
            {
                HtmlPage.NavigateToString(html);
            }
        }
    }
}
