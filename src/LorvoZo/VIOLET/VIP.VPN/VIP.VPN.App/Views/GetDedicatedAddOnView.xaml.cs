using System.Windows.Controls;
using GARVAREN.App.ViewModels;

namespace GARVAREN.App.Views
{
    public partial class GetDedicatedAddOnView : UserControl
    {
        public GetDedicatedAddOnView()
        {
            this.InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is GetDedicatedAddOnViewModel viewModel)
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
            string html = (DataContext as GetDedicatedAddOnViewModel)?.HtmlContent;
            if (!string.IsNullOrEmpty(html))
            {
                HtmlPage.NavigateToString(html);
            }
        }
    }
}
