/*
 * Schedules a single run at a stored moment, which defaults to one hour after the object is
 * created. It uses the same one-minute window and LastRun test as the other schedules.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace BogUp
{
    class buSheduleOnce : buSheduleClass
    {
        public DateTime Time = DateTime.Now.AddHours(1);

        public buSheduleOnce()
        {
            SheduleType = buSheduleTypes.Once;
        }

        public override bool IsValid()
        {
            return true;
        }

        public override void WriteToFile(XmlTextWriter writer)
        {
            writer.WriteAttributeString("Time", Time.ToString());
        }

        public override void LoadFromFile(XmlNode node)
        {
            Time = DateTime.Parse(node.Attributes["Time"].Value);
        }

        public override bool IsTimeToRun(buTask bTask)
        {
            // Seconds in Time count here, so the window runs from Time to Time plus one minute,
            // exclusive at both ends.
            return (Time < DateTime.Now) && (Time.AddMinutes(1) > DateTime.Now)
                && (((Time < bTask.LastRun) && (Time.AddMinutes(1) > bTask.LastRun)) == false);
        }

    }
}
