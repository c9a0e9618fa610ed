// Stands in for the host application's helpers for sequences, text and days.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class StringHelper
    {
        /// <summary>The text's SHA-256 hash in hexadecimal: equal texts get equal hash strings.</summary>
        public static string GetHashString(this string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }
}

namespace Finkit.ManicTime.Shared.Utils
{
    public static class DateUtils
    {
        public static TimeSpan GetOffsetForTimeZone(TimeZoneInfo timeZone) => timeZone.GetUtcOffset(DateTime.UtcNow);

        /// <summary>The midnight that starts the day (a day number, as DateOnly counts them) at that offset, in local time.</summary>
        public static DateTime FromDayNumber(int dayNumber, TimeSpan offset) =>
            new DateTimeOffset(DateOnly.FromDayNumber(dayNumber).ToDateTime(TimeOnly.MinValue), offset).LocalDateTime;
    }
}
