using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GARVAREN.App.ViewModels;
using GARVAREN.Entity.Models;
using Caliburn.Micro;

namespace GARVAREN.App.Views
{
    public partial class CountriesConnectView : UserControl
    {
        #region Constructors

        /// <summary>
        /// The view's only setup beyond loading its XAML is the search reset below.
        /// </summary>
        public CountriesConnectView()
        {
            this.InitializeComponent();
            // cleared each time the view is shown, not on every render while the user types
            this.Loaded += (sender, e) => SearchBar.Clear();
        }

        #endregion


        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // Each button sits in a row template, so its DataContext is that row's CityModel. Any
            // other DataContext gives null, which is passed on unchanged.
            var city = (button.DataContext as CityModel);

            // The view model is resolved from the Caliburn.Micro container, not taken from this
            // view's DataContext.
            var viewModel = IoC.Get<CountriesConnectViewModel>();
            viewModel.ConnectCity(city, false, false, false);
        }
    }
}
