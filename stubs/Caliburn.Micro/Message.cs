// Stand-in for Caliburn.Micro (Message.Attach / ActionMessage / ActionExecutionContext): invokes a view model
// method when an element raises an event, e.g. cal:Message.Attach="[Event KeyDown] = [Action KeyDownAction($executionContext)]".
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public class ActionExecutionContext
    {
        public EventArgs EventArgs { get; set; }

        public FrameworkElement Source { get; set; }

        public object Target { get; set; }
    }

    public static class Message
    {
        /// <summary>
        /// One or more "[Event Name] = [Action Method(parameters)]" separated by ';'. The event may be left out (the
        /// element's default event); parameters are $eventArgs, $dataContext, $source, $executionContext, 'literal'
        /// or the name of an element (its value). Without parentheses the parameters are found by convention.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly Regex Syntax = new Regex(
            @"^\s*(?:\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*)?\[?\s*(?:Action\s+)?(?<method>\w+)\s*(?:\((?<parameters>[^)]*)\))?\s*\]?\s*$");

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)d;
            foreach (var text in ((string)e.NewValue).Split(';').Where(x => x.Trim().Length > 0))
            {
                var match = Syntax.Match(text);
                if (!match.Success)
                {
                    throw new FormatException("cal:Message.Attach cannot read '" + text + "'.");
                }

                var eventName = match.Groups["event"].Success ? match.Groups["event"].Value : ConventionManager.FindConvention(element.GetType()).Event;
                var parameters = match.Groups["parameters"].Success
                    ? match.Groups["parameters"].Value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray()
                    : null;
                new ActionMessage(element, eventName, match.Groups["method"].Value, parameters, null);
            }
        }
    }

    /// <summary>
    /// Calls a method of the target (given, or the nearest DataContext up the tree that has the method) when the
    /// element raises the event; a Can&lt;Method&gt; property or method of the target sets the element's IsEnabled.
    /// </summary>
    public class ActionMessage
    {
        private readonly FrameworkElement _element;
        private readonly string _methodName;
        private readonly string[] _parameters;
        private readonly object _target;

        public ActionMessage(FrameworkElement element, string eventName, string methodName, string[] parameters, object target)
        {
            _element = element;
            _methodName = methodName;
            _parameters = parameters;
            _target = target;

            var eventInfo = element.GetType().GetEvent(eventName)
                ?? throw new ArgumentException(element.GetType() + " has no event " + eventName + ".");
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(ActionMessage).GetMethod(nameof(Invoke))));

            if (target != null)
            {
                Guard(target);
            }
            else
            {
                element.Loaded += OnLoaded;
            }
        }

        public void Invoke(object sender, EventArgs eventArgs)
        {
            var context = new ActionExecutionContext { EventArgs = eventArgs, Source = _element, Target = _target ?? FindTarget() };
            if (context.Target == null)
            {
                throw new InvalidOperationException("No target found for method " + _methodName + ".");
            }

            var method = ConventionManager.FindMethod(context.Target.GetType(), _methodName, _parameters?.Length);
            var values = method.GetParameters()
                .Select((x, i) => Coerce(_parameters == null ? ByConvention(x, context) : Resolve(_parameters[i], context), x.ParameterType))
                .ToArray();
            method.Invoke(context.Target, values);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _element.Loaded -= OnLoaded;
            var target = FindTarget();
            if (target != null)
            {
                Guard(target);
            }
        }

        private object FindTarget()
        {
            for (DependencyObject d = _element; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            {
                var dataContext = (d as FrameworkElement)?.DataContext;
                if (dataContext != null && ConventionManager.FindMethod(dataContext.GetType(), _methodName, _parameters?.Length) != null)
                {
                    return dataContext;
                }
            }
            return null;
        }

        private void Guard(object target)
        {
            var guardName = "Can" + _methodName;
            var property = ConventionManager.FindProperty(target.GetType(), guardName);
            var method = property == null ? ConventionManager.FindMethod(target.GetType(), guardName, 0) : null;
            if (property == null && method == null)
            {
                return;
            }

            void Update() => _element.IsEnabled = (bool)(property != null ? property.GetValue(target) : method.Invoke(target, null));
            Update();
            if (target is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += (sender, e) =>
                {
                    if (method != null || string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == guardName)
                    {
                        Update();
                    }
                };
            }
        }

        private static object Resolve(string parameter, ActionExecutionContext context)
        {
            switch (parameter.ToLowerInvariant())
            {
                case "$eventargs":
                    return context.EventArgs;
                case "$datacontext":
                    return context.Source.DataContext;
                case "$source":
                    return context.Source;
                case "$executioncontext":
                    return context;
            }

            if (parameter.StartsWith("'") || parameter.StartsWith("\""))
            {
                return parameter.Substring(1, parameter.Length - 2);
            }
            return context.Source.FindName(parameter) is FrameworkElement named ? ConventionManager.ValueOf(named) : parameter;
        }

        private static object ByConvention(ParameterInfo parameter, ActionExecutionContext context)
        {
            if (parameter.ParameterType == typeof(ActionExecutionContext))
            {
                return context;
            }
            if (parameter.ParameterType.IsInstanceOfType(context.EventArgs))
            {
                return context.EventArgs;
            }
            return context.Source.FindName(parameter.Name) is FrameworkElement named ? ConventionManager.ValueOf(named) : context.Source.DataContext;
        }

        private static object Coerce(object value, Type type)
        {
            return value == null || type.IsInstanceOfType(value) || !(value is IConvertible) ? value : Convert.ChangeType(value, type);
        }
    }
}
