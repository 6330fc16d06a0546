/*
 * Declares the About entry of the settings menu. It is a SettingsViewModel subclass whose
 * constructor passes every injected service and view model straight to the base class, then fills
 * in the item's display name, image, caption and automation id.
 */
using System.Linq.Expressions;
using System.Web;
using System.Windows;
using System.Windows.Media;
using MahApps.Metro.Controls;
using GARVAREN.Entity.Models;
using GARVAREN.App.Models;
using GARVAREN.App.Properties;
using GARVAREN.App.Views;
using GARVAREN.Core.Interfaces;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;
using Caliburn.Micro;
using System.Timers;
using System.Windows.Controls;
using GARVAREN.App.UserControls;
using GARVAREN.App.Interface;
using System.Security.Policy;
using System.Web.UI.WebControls;
using Newtonsoft.Json;


namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Settings menu entry for the About page.
    /// </summary>
    public class AboutSettingsViewModel : SettingsViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutSettingsViewModel"/> class.
        /// </summary>
        public AboutSettingsViewModel(IEventAggregator events, IAtomService atomService,
           UpdateViewModel updateViewModel,
           ICommonProperties commonProperties,
           CountriesConnectViewModel countriesConnectViewModel,
           QuickConnectViewModel QuickConnectViewModel) : base(QuickConnectViewModel, countriesConnectViewModel, events, atomService, updateViewModel, commonProperties)
        {
            // The name doubles as the resource key on the next line, so it must match a key in the
            // application's resource dictionaries.
            DisplayName = "ic_menu_about";
            // The as cast leaves DisplayImage null, rather than throwing, if the key is missing or
            // the resource is not a DrawingImage.
            DisplayImage = Application.Current.Resources[DisplayName] as DrawingImage;
            DisplayItemName = Resources.AboutUsMenuText;
            AutomationId = "ic_about_menu";
        }
    }
}
