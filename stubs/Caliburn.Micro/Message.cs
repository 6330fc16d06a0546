// Stand-in for Caliburn.Micro (Message.Attach / ActionExecutionContext): calls a view model method when an element
// raises an event, e.g. cal:Message.Attach="[Event KeyDown] = [Action KeyDownAction($executionContext)]".
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Caliburn.Micro
{
    /// <summary>
    /// This stub carries only EventArgs; Caliburn.Micro's context also gives the source, view,
    /// target and method.
    /// </summary>
    public class ActionExecutionContext
    {
        public EventArgs EventArgs { get; set; }
    }

    public static class Message
    {
        /// <summary>
        /// One or more "[Event Name] = [Action Method(parameters)]" separated by ';', or just "Method" (called on Click).
        /// The parameters are $eventArgs, $dataContext, $source, $executionContext or a literal value.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(OnAttachChanged));

        private static readonly Regex Syntax = new Regex(
            @"^\s*(?:\[Event (?<event>\w+)\]\s*=\s*\[Action (?<method>\w+)(?:\((?<parameters>[^)]*)\))?\]|(?<method>\w+))\s*$");

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (var text in ((string)e.NewValue).Split(';'))
            {
                var match = Syntax.Match(text);
                if (!match.Success)
                {
                    throw new FormatException("cal:Message.Attach cannot read '" + text + "'.");
                }

                // The short form always hooks Click here, while Caliburn.Micro takes the element
                // type's default event.
                var eventName = match.Groups["event"].Success ? match.Groups["event"].Value : "Click";
                var parameters = match.Groups["parameters"].Value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
                Attach((FrameworkElement)d, eventName, match.Groups["method"].Value, parameters);
            }
        }

        /// <summary>
        /// When the element raises the event, calls the method on the nearest DataContext up the tree that has it.
        /// </summary>
        internal static void Attach(FrameworkElement element, string eventName, string methodName, string[] parameters)
        {
            var eventInfo = element.GetType().GetEvent(eventName);
            Action<object, EventArgs> handler = (sender, e) => Invoke(element, methodName, parameters, e);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method));
        }

        private static void Invoke(FrameworkElement element, string methodName, string[] parameters, EventArgs eventArgs)
        {
            for (DependencyObject d = element; d != null; d = VisualTreeHelper.GetParent(d))
            {
                var target = (d as FrameworkElement)?.DataContext;
                var method = target == null ? null : ViewModelBinder.FindMethod(target.GetType(), methodName, parameters.Length);
                // No Can-prefixed guard is checked before the call, unlike Caliburn.Micro.
                if (method != null)
                {
                    method.Invoke(target, method.GetParameters().Select((x, i) => Resolve(parameters[i], x.ParameterType, element, eventArgs)).ToArray());
                    return;
                }
            }
            throw new InvalidOperationException("No target found for method " + methodName + ".");
        }

        private static object Resolve(string parameter, Type type, FrameworkElement source, EventArgs eventArgs)
        {
            switch (parameter.ToLowerInvariant())
            {
                case "$eventargs":
                    return eventArgs;
                case "$datacontext":
                    return source.DataContext;
                case "$source":
                    return source;
                case "$executioncontext":
                    return new ActionExecutionContext { EventArgs = eventArgs };
                default:
                    return Convert.ChangeType(parameter, type);
            }
        }
    }
}
