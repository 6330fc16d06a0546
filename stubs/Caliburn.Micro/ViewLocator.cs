// Stand-in for Caliburn.Micro (ViewLocator): finds the view of a view model by name
// (".ViewModels." -> ".Views.", "...ViewModel" -> "...View") in the view model's assembly and AssemblySource.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        /// <summary>
        /// Returns the view model's last view when it is free to be shown again, else a new view
        /// (a "Cannot find view" text when no view type exists).
        /// </summary>
        public static UIElement LocateForModel(object model, object context = null)
        {
            if (context == null && model is IViewAware viewAware && viewAware.GetView() is FrameworkElement cached
                && !(cached is Window) && cached.Parent == null && VisualTreeHelper.GetParent(cached) == null)
            {
                return cached;
            }

            var viewType = LocateTypeForModelType(model.GetType(), context);
            return viewType == null
                ? new TextBlock { Text = "Cannot find view for " + model.GetType() + "." }
                : (UIElement)Activator.CreateInstance(viewType);
        }

        /// <summary>
        /// With a context, "Namespace.Views.CustomerView" becomes "Namespace.Views.Customer.Context".
        /// </summary>
        public static Type LocateTypeForModelType(Type modelType, object context)
        {
            var name = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (!name.EndsWith("ViewModel"))
            {
                return null;
            }

            name = name.Substring(0, name.Length - "Model".Length);
            if (context != null)
            {
                name = name.Substring(0, name.Length - "View".Length) + "." + context;
            }
            return new[] { modelType.Assembly }.Concat(AssemblySource.Instance)
                .Select(x => x.GetType(name))
                .FirstOrDefault(x => x != null);
        }
    }
}
