using System;

namespace XFrame.Util
{
    /// <summary>
    /// Value tests: null, DBNull and the unset date Define.MIN_DATETIME count as null.
    /// </summary>
    public static class _v
    {
        public static bool IsNull(object value)
        {
            return value == null || value is DBNull || (value is DateTime && (DateTime)value == Define.MIN_DATETIME);
        }

        public static bool IsNotNull(object value)
        {
            return !IsNull(value);
        }

        public static bool IsEmpty(object value)
        {
            return IsNull(value) || value.ToString().Trim().Length == 0;
        }

        public static bool IsNotEmpty(object value)
        {
            return !IsEmpty(value);
        }
    }

    /// <summary>
    /// Conversions that give a default instead of throwing.
    /// </summary>
    public static class _c
    {
        public static string IfNull(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }

        public static int ToInt(object value)
        {
            int result;
            return int.TryParse(IfNull(value).Trim(), out result) ? result : 0;
        }

        public static DateTime ToDate(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            DateTime result;
            return DateTime.TryParse(IfNull(value).Trim(), out result) ? result : Define.MIN_DATETIME;
        }
    }

    public static class Define
    {
        /// <summary>
        /// The unset date.
        /// </summary>
        public static readonly DateTime MIN_DATETIME = DateTime.MinValue;
    }

    public static class StringExtensions
    {
        public static int ToInt(this string value)
        {
            return _c.ToInt(value);
        }

        public static string IfNull(this string value)
        {
            return _c.IfNull(value);
        }
    }

    public static class StringUtil
    {
        /// <summary>
        /// A new number on every call, from a new Guid's hash code.
        /// </summary>
        public static uint GetGuidHashCode()
        {
            return (uint)Guid.NewGuid().GetHashCode();
        }
    }
}
