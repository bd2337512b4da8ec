/*
 * Extension methods that turn loosely typed values, including DBNull.Value from database reads,
 * into typed .NET values, plus date helpers for building SQL text. The numeric, Guid, bool and
 * DateTime converters all work in the same order: null or DBNull gives the fallback, a value whose
 * runtime type is assignable to the target is cast directly, and anything else is rendered with
 * AsString and run through the target type's TryParse, falling back again on failure. Inherits
 * supplies the type test and AsString the text form for every converter, so changing either one
 * changes them all.
 */
using System;
using System.Globalization;
using System.Text;

namespace SelvoTec
{
    public static class Extensions
    {
        static UTF8Encoding encoder = new UTF8Encoding();

        /// <summary>
        /// Picks the daylight or standard name of the local zone by whether dt falls in daylight
        /// saving time, then keeps the first letter of each space-separated word, so "Central
        /// Standard Time" gives "CST".
        /// </summary>
        public static string GetTimeZoneAbbreviation(this DateTime dt)
        {
            string abbreviation = TimeZone.CurrentTimeZone.IsDaylightSavingTime(dt) ? TimeZone.CurrentTimeZone.DaylightName : TimeZone.CurrentTimeZone.StandardName;
            string result = "";
            foreach (string word in abbreviation.Split(' '))
            {
                // Skips the empty pieces that Split yields for repeated, leading or trailing
                // spaces.
                if (word.Length >= 1)
                {
                    result += word.Substring(0, 1);
                }
            }

            return result;
        }

        public static DateTime ToEndOfDay(this DateTime dateTime)
        {
            // Takes midnight of the same day, moves to the next midnight and steps back one tick,
            // so 14:30 becomes 23:59:59.9999999 of that day; Date keeps the input's Kind.
            DateTime endOfDay = dateTime.Date;
            endOfDay = endOfDay.AddDays(1);
            endOfDay = endOfDay.AddTicks(-1);
            return endOfDay;
        }

        public static string ToNullableDateTime(this DateTime dateTime)
        {
            // MinValue and MaxValue dates are treated as "no date" and become the SQL literal
            // NULL; any other value is converted to UTC, written in ISO 8601 form, which the server
            // reads the same whatever the culture, and wrapped in single quotes for use in SQL text.
            if (!dateTime.Date.Equals(DateTime.MinValue.Date) && !dateTime.Date.Equals(DateTime.MaxValue.Date))
                return string.Format("'{0}'", dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
            else
                return "NULL";
        }

        /// <summary>
        /// Applies the same rules as the non-nullable overload, with a missing value also producing
        /// NULL.
        /// </summary>
        public static string ToNullableDateTime(this DateTime? dateTime)
        {
            if (dateTime != null)
                if (!dateTime.Value.Date.Equals(DateTime.MinValue.Date) && !dateTime.Value.Date.Equals(DateTime.MaxValue.Date))
                    return string.Format("'{0}'", dateTime.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));

            return "NULL";
        }

        public static TimeSpan AsTimeSpan(this object obj)
        {
            return AsTimeSpan(obj, TimeSpan.Zero);
        }

        public static TimeSpan AsTimeSpan(this object obj, TimeSpan defaultValue)
        {
            // Reads the value as a number of seconds, so "90" gives one minute thirty seconds; NaN
            // marks failure so that any real number, Double.MinValue included, counts as a
            // successful read.
            double result = AsDouble(obj, Double.NaN);
            if (!Double.IsNaN(result))
                return TimeSpan.FromSeconds(result);

            return defaultValue;

        }

        public static Guid AsGuid(this object obj)
        {
            return AsGuid(obj, Guid.Empty);
        }

        public static Guid AsGuid(this object obj, Guid defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            if (obj.Inherits(typeof(Guid)))
                return (Guid)obj;

            Guid result;
            if (Guid.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static double AsDouble(this object obj)
        {
            // Without an explicit default, a missing or unparsable value comes back as
            // Double.MinValue, so callers must test for that sentinel rather than zero; the
            // decimal, int, long and DateTime overloads use their own MinValue the same way.
            return AsDouble(obj, Double.MinValue);
        }

        public static double AsDouble(this object obj, double defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            // Only a boxed double passes this test; a boxed int fails it and goes through its text
            // instead, so a boxed 5 becomes "5" and then 5.0.
            if (obj.Inherits(typeof(double)))
                return (double)obj;

            double result;
            // TryParse uses the current culture here, so whether "1.5" reads as one and a half
            // depends on the thread's culture.
            if (double.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static decimal AsDecimal(this object obj)
        {
            return AsDecimal(obj, Decimal.MinValue);
        }

        public static decimal AsDecimal(this object obj, decimal defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            if (obj.Inherits(typeof(decimal)))
                return (decimal)obj;

            decimal result;
            if (decimal.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static bool AsBool(this object obj)
        {
            return AsBool(obj, false);
        }

        public static bool AsBool(this object obj, bool defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            if (obj.Inherits(typeof(bool)))
                return (bool)obj;

            // Only "true" or "false" in any letter case, with surrounding whitespace, parses; "1",
            // "0", "yes" and boxed numbers fall back to defaultValue.
            bool result;
            if (bool.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static bool? AsNullableBool(this object obj)
        {
            return AsNullableBool(obj, null);
        }

        public static bool? AsNullableBool(this object obj, bool? defaultValue)
        {
            // Unlike the non-nullable converters, null and DBNull give null whatever defaultValue
            // is passed; defaultValue is used only when a value is present but fails to parse.
            if (obj == null || obj == DBNull.Value)
                return null;

            if (obj.Inherits(typeof(bool)))
                return (bool?)obj;
            if (obj.Inherits(typeof(bool?)))
                return (bool?)obj;

            bool result;
            if (bool.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static DateTime AsDateTime(this object obj)
        {
            return AsDateTime(obj, DateTime.MinValue);
        }

        public static DateTime AsDateTime(this object obj, DateTime defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            if (obj.Inherits(typeof(DateTime)))
                return (DateTime)obj;

            DateTime result;
            // DateTime.TryParse uses the current culture, so the order of day and month in the
            // text depends on the thread's culture.
            if (DateTime.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static DateTime? AsNullableDateTime(this object obj)
        {
            return AsNullableDateTime(obj, null);
        }

        public static DateTime? AsNullableDateTime(this object obj, DateTime? defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return null;

            if (obj.Inherits(typeof(DateTime)))
                return (DateTime)obj;
            if (obj.Inherits(typeof(DateTime?)))
                return ((DateTime?)obj).HasValue ? ((DateTime?)obj).Value : (DateTime?)null;

            DateTime result;
            if (DateTime.TryParse(obj.AsString(), out result))
                return result;
            else if (defaultValue != null && defaultValue.HasValue)
                return defaultValue.Value;

            return defaultValue;
        }

        public static int AsInt(this object obj)
        {
            return AsInt(obj, int.MinValue);
        }

        public static int AsInt(this object obj, int defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            if (obj.Inherits(typeof(int)))
                return (int)obj;

            int result;
            if (int.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static long AsLong(this object obj)
        {
            return AsLong(obj, long.MinValue);
        }

        public static long AsLong(this object obj, long defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            if (obj.Inherits(typeof(long)))
                return (long)obj;

            long result;
            if (long.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static int? AsNullableInt(this object obj)
        {
            return AsNullableInt(obj, null);
        }

        public static int? AsNullableInt(this object obj, int? defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return null;

            if (obj.Inherits(typeof(int)))
                return (int?)obj;
            if (obj.Inherits(typeof(int?)))
                return (int?)obj;

            int result;
            if (int.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static double? AsNullableDouble(this object obj)
        {
            return AsNullableDouble(obj, null);
        }

        public static double? AsNullableDouble(this object obj, double? defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return null;

            if (obj.Inherits(typeof(double)))
                return (double?)obj;
            if (obj.Inherits(typeof(double?)))
                return (double?)obj;

            double result;
            if (double.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }

        public static long? AsNullableLong(this object obj)
        {
            return AsNullableLong(obj, null);
        }

        public static long? AsNullableLong(this object obj, long? defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return null;

            if (obj.Inherits(typeof(long)))
                return (long?)obj;
            if (obj.Inherits(typeof(long?)))
                return (long?)obj;

            long result;
            if (long.TryParse(obj.AsString(), out result))
                return result;

            return defaultValue;
        }
        public static string AsString(this object obj)
        {
            return AsString(obj, string.Empty);
        }

        public static string AsString(this object obj, String defaultValue)
        {
            if (obj == null || obj == DBNull.Value)
                return defaultValue;

            // Strings are returned unchanged even when empty, so an empty string never falls back
            // to defaultValue; for other objects an empty ToString result does.
            if (obj.Inherits(typeof(String)))
                return (String)obj;

            if (!string.IsNullOrEmpty(obj.ToString()))
                return obj.ToString();


            return defaultValue;
        }

        /// <summary>
        /// Same test as Inherits, with the arguments in reverse order.
        /// </summary>
        public static bool IsInheritedBy(this Type type, Object obj)
        {
            return type.IsAssignableFrom(obj.GetType());
        }

        /// <summary>
        /// Asks whether the runtime type of obj can be assigned to type, so derived and
        /// implementing types also pass; obj must not be null, which the converters ensure by
        /// checking for null first.
        /// </summary>
        public static bool Inherits(this Object obj, Type type)
        {
            return type.IsAssignableFrom(obj.GetType());
        }
    }

}
