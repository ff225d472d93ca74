/*
 * Extension methods giving the absolute difference between two dates in calendar months or in
 * fractional days.
 */
using System;

namespace SelvaLix.Extensions
{
	public static class DateTimeExtension
    {
        public static int MonthDifference(this DateTime lValue, DateTime rValue)
        {
            // Days are ignored: 2020-11-30 and 2021-02-01 give abs((11-2)+12*(-1)) = 3.
            return Math.Abs((lValue.Month - rValue.Month) + 12 * (lValue.Year - rValue.Year));
        }

        public static double DayDifference(this DateTime lValue, DateTime rValue)
        {
            if (lValue > rValue)
            {
                TimeSpan span = lValue - rValue;
                return span.TotalDays;
            }
            else
            {
                TimeSpan span = rValue - lValue;
                return span.TotalDays;
            }
        }
    }
}
