/*
 * Parses one activity change from XML nodes, reading each node's inner text as an integer; all
 * values are fixed at construction.
 */
using System.Xml;

namespace Selriren.Zalvinia.DeviceReport.Common
{
	public class ActivityChangeInfo {
		public ActivityChangeInfo(XmlNode slot, XmlNode activity, XmlNode inserted, XmlNode crew, string tag) {
			Tag = tag;
			Slot = int.Parse(slot.InnerText);
			// The number is cast straight to the enum, so text "2" becomes Work.
			Activity = (Activities) int.Parse(activity.InnerText);
			Inserted = int.Parse(inserted.InnerText);
			Crew = int.Parse(crew.InnerText);
		}

		public string Tag { get; }

		public int Slot { get; }

		public Activities Activity { get; }

		public int Inserted { get; }

		public int Crew { get; }
	}
}
