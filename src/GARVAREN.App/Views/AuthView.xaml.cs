using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using GARVAREN.App.ViewModels;

namespace GARVAREN.App.Views
{
    public partial class AuthView : UserControl
    {
        #region Constructors

        /// <summary>
        /// InitializeComponent loads the XAML; named elements stay null until it runs.
        /// </summary>
        public AuthView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
