using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shell;

namespace GARVAREN.App.Views
{
	public partial class GetAddonView : UserControl
	{
		public GetAddonView()
		{
			InitializeComponent();
			// Restyling waits for Loaded, since GetWindow finds no host before then.
			Loaded += OnLoaded;
		}

		/// <summary>
		/// Loaded may fire again on re-entry; every setting is absolute, so repeats are harmless.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var window = Window.GetWindow(this);
			if (window is null)
				return;

			// fully disable native caption + default bevels
			WindowChrome.SetWindowChrome(window, new WindowChrome
			{
				CaptionHeight = 0,
				CornerRadius = new CornerRadius(0),
				GlassFrameThickness = new Thickness(-1), // negative → extend inca pe toata fereastra
				ResizeBorderThickness = new Thickness(0), // no resize grips
				UseAeroCaptionButtons = false
			});
			// These restyle the whole host window, and nothing here restores them afterwards.
			window.WindowStyle = WindowStyle.None;
			window.BorderThickness = new Thickness(0);
			window.ResizeMode = ResizeMode.NoResize;
			window.Background = Brushes.Transparent;
		}
	}
}
