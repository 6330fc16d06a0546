using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace GARVAREN.App.Extension
{
    /// <summary>
    /// Small helpers the view models call on strings, enums, exceptions, models and lists.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Copies every readable property of <paramref name="source"/> to the writable property of the same name and a compatible type on <paramref name="destination"/>.
        /// </summary>
        public static void CopyProperties(this object source, object destination)
        {
            foreach (var sourceProperty in source.GetType().GetProperties().Where(p => p.CanRead))
            {
                var target = destination.GetType().GetProperty(sourceProperty.Name);
                if (target?.GetSetMethod() != null && target.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    target.SetValue(destination, sourceProperty.GetValue(source));
                }
            }
        }

        /// <summary>
        /// The value's [Description], or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }

        public static bool IsStringNullorEmptyorWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsStringNotNullorEmptyorWhitespace(this string value) => !string.IsNullOrWhiteSpace(value);

        /// <summary>
        /// The message of the innermost exception, where the cause is told.
        /// </summary>
        public static string GetInnerMostMessage(this Exception exception)
        {
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception.Message;
        }

        /// <summary>
        /// The position of the first item that matches, or -1.
        /// </summary>
        public static int Index<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
