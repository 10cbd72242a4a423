/*
 * Defines the schedule kinds and the contract every schedule implements: validating itself,
 * writing and reading its own XML attributes, and deciding whether a task is due now.
 */
using System.Xml;
using System.Windows.Forms;

namespace BogUp
{
    enum buSheduleTypes
    {
        Weekly = 0,
        Monthly,
        Once
    }

    abstract class buSheduleClass
    {
        public buSheduleTypes SheduleType;

        public abstract bool IsValid();
        public abstract void WriteToFile(XmlTextWriter writer);
        public abstract void LoadFromFile(XmlNode node);
        public abstract bool IsTimeToRun(buTask bTask);
    }
}
