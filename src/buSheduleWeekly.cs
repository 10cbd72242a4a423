/*
 * Schedules a task on chosen weekdays at a fixed hour and minute, keeping the days as a bit mask
 * laid out like SheduleWeeklyDay (Monday in bit 0 through Sunday in bit 6). The mask and time are
 * saved as XML attributes, and CheckCheckBoxes mirrors the mask into a list box. IsTimeToRun tests
 * today's bit before applying the one-minute window.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace BogUp
{
    class buSheduleWeekly : buSheduleClass
    {
        public enum SheduleWeeklyDay
        {
            Monday = 1 << 0,
            Tuesday = 1 << 1,
            Wednesday = 1 << 2,
            Thursday = 1 << 3,
            Friday = 1 << 4,
            Saturday = 1 << 5,
            Sunday = 1 << 6
        }
        /// <summary>
        /// Zero means no day is chosen, which IsValid rejects; Monday plus Friday is 1 + 16 = 17.
        /// </summary>
        public int DaysInWeek;
        public DateTime TimeInDay = new DateTime(1, 1, 1, 0, 0, 0);

        public buSheduleWeekly()
        {
            SheduleType = buSheduleTypes.Weekly;
        }

        public override bool IsValid()
        {
            return (DaysInWeek > 0);
        }

        public override void WriteToFile(XmlTextWriter writer)
        {
            writer.WriteAttributeString("DaysInWeek", DaysInWeek.ToString());
            writer.WriteAttributeString("TimeInDay", TimeInDay.ToString());
        }

        public override void LoadFromFile(XmlNode node)
        {
            DaysInWeek = Int32.Parse(node.Attributes["DaysInWeek"].Value);
            TimeInDay = DateTime.Parse(node.Attributes["TimeInDay"].Value);
        }
        public void CheckCheckBoxes(CheckedListBox daysListBox)
        {
            // Item i is checked when bit 2^i is set, so the list needs at least seven items with
            // Monday first.
            for (int i = 0; i < 7; i++)
            {
                daysListBox.SetItemChecked(i, ((DaysInWeek & (int)Math.Pow(2, i)) > 0));
            }
        }

        public override bool IsTimeToRun(buTask bTask)
        {
            DateTime planedDate;
            DateTime now = DateTime.Now;
            planedDate = new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day, TimeInDay.Hour, TimeInDay.Minute, 0);

            // Monday (DayOfWeek 1) becomes (1+6)%7 = 0, which matches the Monday bit 1 << 0.
            int day = (int)(planedDate.DayOfWeek + 6) % 7;	// nech nedelu znazorni ako 6 a nie 0
            if ((DaysInWeek & (int)Math.Pow(2, day)) == 0)
                return false;
            return (planedDate < DateTime.Now) && (planedDate.AddMinutes(1) > DateTime.Now)
                && (((planedDate < bTask.LastRun) && (planedDate.AddMinutes(1) > bTask.LastRun)) == false);



        }
    }
}
