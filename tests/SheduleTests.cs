/*
 * Checks when one-time, weekly and monthly schedules are due. A schedule is due only within the
 * minute of its set time, and not once the task has run since then. Weekly and monthly schedules
 * are due only on a chosen day. Also checks how weekly days map to list checkboxes.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BogUp.Tests
{
    public class SheduleTests
    {
        // The schedules look at the current minute, so a check starts only where the minute has
        // time left.
        static DateTime NowWithTimeLeftInMinute()
        {
            // Sleeping six seconds from second 55 or later moves into the next minute, so the
            // checks that follow stay inside one minute.
            if (DateTime.Now.Second >= 55) Thread.Sleep(6000);
            return DateTime.Now;
        }

        [Fact]
        public void OnceIsDueInItsMinuteUnlessAlreadyRun()
        {
            buSheduleOnce once = new buSheduleOnce();
            once.Time = DateTime.Now.AddSeconds(-20);
            buTask task = new buTask();
            Assert.True(once.IsTimeToRun(task));
            Assert.True(once.IsValid());

            // A last run after the set time means the task already ran, so it is no longer due.
            task.LastRun = once.Time.AddSeconds(10);
            Assert.False(once.IsTimeToRun(task));

            once.Time = DateTime.Now.AddMinutes(-2);
            Assert.False(once.IsTimeToRun(new buTask()));
        }

        [Fact]
        public void WeeklyIsDueInItsMinuteOnAChosenDay()
        {
            DateTime now = NowWithTimeLeftInMinute();
            buSheduleWeekly weekly = new buSheduleWeekly();
            Assert.False(weekly.IsValid());
            // 127 sets the seven low bits, one for each day.
            weekly.DaysInWeek = 127;
            weekly.TimeInDay = now;
            buTask task = new buTask();
            Assert.True(weekly.IsValid());
            Assert.True(weekly.IsTimeToRun(task));

            task.LastRun = now;
            Assert.False(weekly.IsTimeToRun(task));

            // Maps DayOfWeek, where Sunday is 0, to an index where Monday is 0 and Sunday is 6;
            // that day's bit is then cleared.
            int today = ((int)now.DayOfWeek + 6) % 7;
            weekly.DaysInWeek = 127 & ~(1 << today);
            Assert.False(weekly.IsTimeToRun(new buTask()));

            weekly.DaysInWeek = 127;
            weekly.TimeInDay = now.AddMinutes(-2);
            Assert.False(weekly.IsTimeToRun(new buTask()));
        }

        [Fact]
        public void MonthlyIsDueInItsMinuteOnItsDay()
        {
            DateTime now = NowWithTimeLeftInMinute();
            buSheduleMonthly monthly = new buSheduleMonthly();
            monthly.DayInMonth = 0;
            Assert.False(monthly.IsValid());
            monthly.DayInMonth = now.Day;
            monthly.TimeInDay = now;
            buTask task = new buTask();
            Assert.True(monthly.IsValid());
            Assert.True(monthly.IsTimeToRun(task));

            task.LastRun = now;
            Assert.False(monthly.IsTimeToRun(task));

            monthly.TimeInDay = now.AddMinutes(-2);
            Assert.False(monthly.IsTimeToRun(new buTask()));

            monthly.TimeInDay = now;
            // A day past the month's last day is never reached, so the schedule is not due.
            monthly.DayInMonth = DateTime.DaysInMonth(now.Year, now.Month) + 1;
            Assert.False(monthly.IsTimeToRun(new buTask()));
        }

        [Fact]
        public void WeeklyChecksItsDaysInTheList()
        {
            buSheduleWeekly weekly = new buSheduleWeekly();
            // 17 is bits 0 and 4, so Mo and Fr are the only boxes checked.
            weekly.DaysInWeek = 17;
            CheckedListBox list = new CheckedListBox();
            list.Items.AddRange(new object[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" });
            weekly.CheckCheckBoxes(list);
            Assert.Equal(new[] { 0, 4 }, new[] { list.CheckedIndices[0], list.CheckedIndices[1] });
            Assert.Equal(2, list.CheckedIndices.Count);
        }
    }
}
