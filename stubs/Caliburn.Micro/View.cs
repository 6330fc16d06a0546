// Stand-in for Caliburn.Micro (View attached properties and the XAML namespace http://www.caliburnproject.org).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsPrefix("http://www.caliburnproject.org", "cal")]

namespace Caliburn.Micro
{
    public static class View
    {
        /// <summary>
        /// cal:View.Model on a ContentControl shows the located view of the model, bound to it.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (ContentControl)d;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }

            var view = ViewLocator.LocateForModel(e.NewValue);
            ViewModelBinder.Bind(e.NewValue, view);
            host.Content = view;
        }
    }
}
