// Stand-in for MahApps.Metro (ProgressRing): a busy indicator (a running bar), shown only while IsActive.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true, OnIsActiveChanged));

        /// <summary>
        /// Unlike MahApps' ring, this draws an indeterminate bar sized 100 by 10 unless the view
        /// sets a size.
        /// </summary>
        public ProgressRing()
        {
            IsIndeterminate = true;
            Width = 100;
            Height = 10;
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressRing)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
