/*
 * Reads one activity change from four XML nodes, parsing each node's inner text as an integer and
 * keeping a caller-supplied tag.
 */
using System.Xml;

namespace Selriren.Zalvinia.CardReport.Common
{
    public class ActivityChangeInfo
    {
        public string Tag { get; }

        public ActivityChangeInfo(XmlNode slot, XmlNode activity, XmlNode inserted, XmlNode crew, string tag)
        {
            Tag = tag;
            Slot = int.Parse(slot.InnerText);
            // The cast is unchecked, so a number outside 0–3 becomes an unnamed Activities value.
            Activity = (Activities)int.Parse(activity.InnerText);
            Inserted = int.Parse(inserted.InnerText);
            Crew = int.Parse(crew.InnerText);
        }

        public int Slot { get; }

        public Activities Activity { get; }

        public int Inserted { get; }

        public int Crew { get; }
    }
}
