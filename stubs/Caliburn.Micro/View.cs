// Stand-in for Caliburn.Micro (View.Model and the XAML namespace http://www.caliburnproject.org).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    public static class View
    {
        /// <summary>
        /// cal:View.Model on a ContentControl shows the located view of the model, bound to it.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(OnModelChanged));

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentControl)d).Content = e.NewValue == null ? null : ViewModelBinder.CreateView(e.NewValue);
        }
    }
}
