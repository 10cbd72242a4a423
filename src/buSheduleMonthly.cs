/*
 * Schedules a task for one day of each month at a fixed hour and minute. Both values are saved as
 * XML attribute text and parsed back, and IsTimeToRun checks the current moment against that slot.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace BogUp
{
    class buSheduleMonthly : buSheduleClass
    {
        public int DayInMonth = 1;
        public DateTime TimeInDay = new DateTime(1, 1, 1, 0, 0, 0);

        public buSheduleMonthly()
        {
            SheduleType = buSheduleTypes.Monthly;
        }

        public override bool IsValid()
        {
            return (DayInMonth > 0);
        }

        public override void WriteToFile(XmlTextWriter writer)
        {
            writer.WriteAttributeString("DayInMonth", DayInMonth.ToString());
            writer.WriteAttributeString("TimeInDay", TimeInDay.ToString());
        }

        public override void LoadFromFile(XmlNode node)
        {
            DayInMonth = Int32.Parse(node.Attributes["DayInMonth"].Value);
            TimeInDay = DateTime.Parse(node.Attributes["TimeInDay"].Value);
        }

        public override bool IsTimeToRun(buTask bTask)
        {
            DateTime planedDate;
            DateTime now = DateTime.Now;
            // Months shorter than DayInMonth are skipped; for example, day 31 in a 30-day month
            // returns false. This also keeps the DateTime constructor below from receiving an
            // invalid day.
            if (DayInMonth > DateTime.DaysInMonth(now.Year, now.Month))
                return false;
            planedDate = new DateTime(now.Year, DateTime.Now.Month, DayInMonth, TimeInDay.Hour, TimeInDay.Minute, 0);

            // True only strictly inside the minute after the planned time, and only if LastRun is
            // not already in that minute. With 14:30 planned and now 14:30:20, a LastRun of
            // 14:30:05 gives false.
            return (planedDate < DateTime.Now) && (planedDate.AddMinutes(1) > DateTime.Now)
                && (((planedDate < bTask.LastRun) && (planedDate.AddMinutes(1) > bTask.LastRun)) == false);

          
        }
    }
}
