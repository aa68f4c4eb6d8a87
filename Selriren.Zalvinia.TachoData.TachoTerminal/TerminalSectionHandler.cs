using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Xml;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	public class TerminalSectionHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, Object configContext, XmlNode section)
		{
			if (section.Attributes == null)
			{
				return null;
			}

			var params1 = new Hashtable();
			var attributes = new Hashtable();
			var attribl = section.Attributes.Cast<XmlAttribute>().Where(attrib => XmlNodeType.Attribute == attrib.NodeType);
			foreach (var attrib in attribl)
			{
				attributes.Add(attrib.Name, attrib.Value);
			}
			params1.Add(section.Name, attributes);
			foreach (XmlNode child in section.ChildNodes)
			{
				if (XmlNodeType.Element == child.NodeType)
				{
					var recAttr = new Hashtable();
					if (child.Attributes != null)
					{
						var abCh = child.Attributes.Cast<XmlAttribute>().Where(childAttrib => XmlNodeType.Attribute == childAttrib.NodeType);
						foreach (var childAttrib in abCh)
						{
							recAttr.Add(childAttrib.Name, childAttrib.Value);
						}
						params1.Add(child.Name, recAttr);
					}
				}
			}
			return params1;
		}
	}
}
