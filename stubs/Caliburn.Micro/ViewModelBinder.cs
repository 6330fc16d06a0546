// Stand-in for Caliburn.Micro (ViewLocator / ViewModelBinder / ConventionManager): finds the view of a view model by
// name (".ViewModels." -> ".Views.", "...ViewModel" -> "...View"), binds it to the view model and applies the name
// conventions: an element whose x:Name is a method of the view model calls it on Click (enabled by a Can<Method>
// property when there is one), an element whose x:Name is a property gets its default property bound to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    internal static class ViewModelBinder
    {
        private static readonly DependencyProperty ConventionsAppliedProperty =
            DependencyProperty.RegisterAttached("ConventionsApplied", typeof(bool), typeof(ViewModelBinder));

        /// <summary>
        /// Per element type, most derived first: the property bound to the view model property of the element's name.
        /// </summary>
        private static readonly (Type Type, DependencyProperty Property)[] Conventions =
        {
            (typeof(ToggleButton), ToggleButton.IsCheckedProperty),
            (typeof(TextBox), TextBox.TextProperty),
            (typeof(TextBlock), TextBlock.TextProperty),
            (typeof(ItemsControl), ItemsControl.ItemsSourceProperty),
            (typeof(ContentControl), View.ModelProperty),
            (typeof(UIElement), UIElement.VisibilityProperty),
        };

        /// <summary>
        /// The view model's last view when it is free to be shown again, else a new one; its DataContext is the view
        /// model, the conventions are applied once per view and the screen gets the view.
        /// </summary>
        public static FrameworkElement CreateView(object viewModel)
        {
            var view = (viewModel as Screen)?.GetView();
            if (view == null || view.Parent != null)
            {
                var name = viewModel.GetType().FullName.Replace(".ViewModels.", ".Views.");
                view = (FrameworkElement)Activator.CreateInstance(viewModel.GetType().Assembly.GetType(name.Substring(0, name.Length - "Model".Length)));
            }

            view.DataContext = viewModel;
            if (!(bool)view.GetValue(ConventionsAppliedProperty))
            {
                view.SetValue(ConventionsAppliedProperty, true);
                ApplyConventions(viewModel.GetType(), view);
            }
            (viewModel as Screen)?.AttachView(view);
            return view;
        }

        /// <summary>
        /// The public method of that name that takes that many parameters.
        /// </summary>
        public static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            return type.GetMethods().FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameterCount);
        }

        private static void ApplyConventions(Type viewModelType, FrameworkElement view)
        {
            foreach (var element in NamedElements(view))
            {
                if (FindMethod(viewModelType, element.Name, 0) != null)
                {
                    Message.Attach(element, "Click", element.Name, new string[0]);
                    if (viewModelType.GetProperty("Can" + element.Name) != null)
                    {
                        element.SetBinding(UIElement.IsEnabledProperty, "Can" + element.Name);
                    }
                }
                else if (viewModelType.GetProperty(element.Name) is PropertyInfo property)
                {
                    var target = Conventions.First(x => x.Type.IsInstanceOfType(element)).Property;
                    element.SetBinding(target, new Binding(property.Name)
                    {
                        Mode = property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        Converter = target == UIElement.VisibilityProperty ? new BooleanToVisibilityConverter() : null
                    });
                }
            }
        }

        /// <summary>
        /// The named elements of the view's logical tree, without looking inside nested user controls.
        /// </summary>
        private static IEnumerable<FrameworkElement> NamedElements(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                {
                    yield return element;
                }

                if (!(child is UserControl))
                {
                    foreach (var nested in NamedElements(child))
                    {
                        yield return nested;
                    }
                }
            }
        }
    }
}
