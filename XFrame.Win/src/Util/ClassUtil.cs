/*
 * Copies values by reflection between an object's public instance properties and a dictionary
 * keyed by property name. Incoming values are converted to each property's type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XFrame.Util
{
    public static class ClassUtil
    {
        private static IEnumerable<PropertyInfo> Properties(object obj)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped, because the calls below pass no index arguments.
                if (property.GetIndexParameters().Length == 0)
                {
                    yield return property;
                }
            }
        }

        /// <summary>
        /// The readable public properties of obj by name.
        /// </summary>
        public static Dictionary<string, object> GetValues(object obj)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // A null object gives an empty dictionary instead of an exception.
            if (obj == null)
            {
                return values;
            }
            foreach (PropertyInfo property in Properties(obj))
            {
                if (property.CanRead)
                {
                    values[property.Name] = property.GetValue(obj, null);
                }
            }
            return values;
        }

        /// <summary>
        /// Sets each writable public property of obj whose name is in values, converted to its type.
        /// </summary>
        public static void SetValues(object obj, Dictionary<string, object> values)
        {
            foreach (PropertyInfo property in Properties(obj))
            {
                // Properties whose names are not keys stay as they are, and keys that match no
                // writable property are ignored; matching follows the dictionary's own comparer.
                if (property.CanWrite && values.ContainsKey(property.Name))
                {
                    property.SetValue(obj, ChangeType(values[property.Name], property.PropertyType), null);
                }
            }
        }

        private static object ChangeType(object value, Type type)
        {
            // Strings and dates are handled before the empty test: null becomes "" for a string,
            // and "" becomes Define.MIN_DATETIME for a DateTime. For an int, " " gives 0 through
            // Activator.CreateInstance and "12" gives 12 through Convert.ChangeType.
            if (value != null && type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return _c.IfNull(value);
            }
            if (type == typeof(DateTime))
            {
                return _c.ToDate(value);
            }
            if (_v.IsEmpty(value))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// True when type is baseType itself, derives from it or implements it.
        /// </summary>
        public static bool CheckInherit(Type type, Type baseType)
        {
            return baseType.IsAssignableFrom(type);
        }
    }
}
