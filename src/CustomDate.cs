/*
 * Gives the whole seconds from a fixed UTC reference date to a date; the cast truncates toward
 * zero.
 */
using System;

namespace Obravel.Common
{
    public static class CustomDate
    {
        private static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long SecondsSinceReferenceDate(DateTime date)
        {
            return (long)(date.ToUniversalTime() - ReferenceDate).TotalSeconds;
        }
    }
}
