// Stand-in for Caliburn.Micro (ViewModelBinder / ConventionManager): binds a view to its view model and applies
// the name conventions: an element whose x:Name is a method of the view model invokes it on the element's default
// event (guarded by Can<Method>), an element whose x:Name is a property gets its default property bound to it.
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
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty ConventionsAppliedProperty =
            DependencyProperty.RegisterAttached("ConventionsApplied", typeof(bool), typeof(ViewModelBinder));

        /// <summary>
        /// Sets the view's DataContext, applies the conventions once per view and attaches the view to the view model.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
                if (!(bool)element.GetValue(ConventionsAppliedProperty))
                {
                    element.SetValue(ConventionsAppliedProperty, true);
                    ConventionManager.ApplyConventions(viewModel, element);
                }
            }
            (viewModel as IViewAware)?.AttachView(view);
        }
    }

    public static class ConventionManager
    {
        /// <summary>
        /// Per element type (full name, so that Caliburn needs no reference to MahApps): the property bound to a
        /// view model property of the element's name, whether it binds two-way, and the event that invokes a method.
        /// </summary>
        public static readonly Dictionary<string, (string Property, bool TwoWay, string Event)> Conventions =
            new Dictionary<string, (string Property, bool TwoWay, string Event)>
            {
                ["System.Windows.UIElement"] = ("Visibility", false, "MouseLeftButtonUp"),
                ["System.Windows.Controls.ContentControl"] = ("Content", false, "MouseLeftButtonUp"),
                ["System.Windows.Controls.Primitives.ButtonBase"] = ("Content", false, "Click"),
                ["System.Windows.Controls.Primitives.ToggleButton"] = ("IsChecked", true, "Click"),
                ["System.Windows.Controls.TextBox"] = ("Text", true, "TextChanged"),
                ["System.Windows.Controls.TextBlock"] = ("Text", false, "MouseLeftButtonUp"),
                ["System.Windows.Controls.ItemsControl"] = ("ItemsSource", false, "MouseLeftButtonUp"),
                ["System.Windows.Controls.Primitives.Selector"] = ("ItemsSource", false, "SelectionChanged"),
                ["MahApps.Metro.Controls.ToggleSwitch"] = ("IsOn", true, "Toggled"),
                ["MahApps.Metro.Controls.ProgressRing"] = ("IsActive", false, "MouseLeftButtonUp"),
            };

        /// <summary>
        /// Shows each item of an ItemsControl through the item's located view.
        /// </summary>
        public static readonly DataTemplate DefaultItemTemplate = CreateDefaultItemTemplate();

        public static (string Property, bool TwoWay, string Event) FindConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                if (Conventions.TryGetValue(type.FullName, out var convention))
                {
                    return convention;
                }
            }
            return default;
        }

        public static DependencyProperty FindDependencyProperty(Type elementType, string name)
        {
            var field = elementType.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return (DependencyProperty)field?.GetValue(null);
        }

        /// <summary>
        /// The value of an element's conventional property (e.g. TextBox.Text), else its DataContext.
        /// </summary>
        public static object ValueOf(FrameworkElement element)
        {
            var property = FindConvention(element.GetType()).Property;
            var dependencyProperty = property == null ? null : FindDependencyProperty(element.GetType(), property);
            return dependencyProperty == null ? element.DataContext : element.GetValue(dependencyProperty);
        }

        /// <summary>
        /// The most derived public method of that name (with that many parameters when given).
        /// </summary>
        public static MethodInfo FindMethod(Type type, string name, int? parameterCount)
        {
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsSpecialName && (parameterCount == null || x.GetParameters().Length == parameterCount))
                    .OrderBy(x => x.GetParameters().Length)
                    .FirstOrDefault();
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// The most derived public (instance or static) property of that name.
        /// </summary>
        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }

        public static void ApplyConventions(object viewModel, FrameworkElement view)
        {
            var type = viewModel.GetType();
            foreach (var element in NamedElements(view))
            {
                if (FindMethod(type, element.Name, null) != null)
                {
                    if (Message.GetAttach(element) == null)
                    {
                        new ActionMessage(element, FindConvention(element.GetType()).Event, element.Name, null, viewModel);
                    }
                }
                else if (FindProperty(type, element.Name) is PropertyInfo property)
                {
                    BindProperty(element, property, type);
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

        private static void BindProperty(FrameworkElement element, PropertyInfo property, Type viewModelType)
        {
            var convention = FindConvention(element.GetType());
            var target = FindDependencyProperty(element.GetType(), convention.Property);
            if (element is ContentControl contentControl && target == ContentControl.ContentProperty)
            {
                if (contentControl.Content is DependencyObject)
                {
                    return;
                }

                var isViewModel = !property.PropertyType.IsValueType && property.PropertyType != typeof(string);
                if (isViewModel && contentControl.ContentTemplate == null && contentControl.ContentTemplateSelector == null)
                {
                    target = View.ModelProperty;
                }
            }

            if (target == null || BindingOperations.IsDataBound(element, target))
            {
                return;
            }

            var twoWay = convention.TwoWay && property.GetSetMethod() != null;
            var binding = new Binding { Path = new PropertyPath("(0)", property), Mode = twoWay ? BindingMode.TwoWay : BindingMode.OneWay };
            if (twoWay)
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            if (target.PropertyType == typeof(Visibility) && property.PropertyType == typeof(bool))
            {
                binding.Converter = new BooleanToVisibilityConverter();
            }
            element.SetBinding(target, binding);

            if (element is ItemsControl itemsControl)
            {
                ApplyItemTemplate(itemsControl, property);
            }
            if (element is Selector selector)
            {
                BindSelectedItem(selector, property.Name, viewModelType);
            }
        }

        private static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
        {
            if (itemsControl.ItemTemplate != null || itemsControl.ItemTemplateSelector != null || !string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            {
                return;
            }

            var itemType = property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : typeof(object);
            if (!itemType.IsValueType && itemType != typeof(string))
            {
                itemsControl.ItemTemplate = DefaultItemTemplate;
            }
        }

        /// <summary>
        /// Binds SelectedItem of a selector named e.g. "Countries" to "ActiveCountry" or "SelectedCountry".
        /// </summary>
        private static void BindSelectedItem(Selector selector, string name, Type viewModelType)
        {
            if (BindingOperations.IsDataBound(selector, Selector.SelectedItemProperty))
            {
                return;
            }

            var singular = name.EndsWith("ies") ? name.Substring(0, name.Length - 3) + "y"
                : name.EndsWith("s") ? name.Substring(0, name.Length - 1) : name;
            var property = FindProperty(viewModelType, "Active" + singular) ?? FindProperty(viewModelType, "Selected" + singular);
            if (property != null)
            {
                selector.SetBinding(Selector.SelectedItemProperty, new Binding
                {
                    Path = new PropertyPath("(0)", property),
                    Mode = property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay
                });
            }
        }

        private static DataTemplate CreateDefaultItemTemplate()
        {
            var contentControl = new FrameworkElementFactory(typeof(ContentControl));
            contentControl.SetBinding(View.ModelProperty, new Binding());
            contentControl.SetValue(Control.IsTabStopProperty, false);
            contentControl.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            return new DataTemplate { VisualTree = contentControl };
        }
    }
}
