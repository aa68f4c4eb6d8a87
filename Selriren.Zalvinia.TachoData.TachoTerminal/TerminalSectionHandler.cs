/*
 * Turns a configuration section into a Hashtable keyed by element name, where each value is a
 * Hashtable of that element's attributes. The section's own attributes are stored under the
 * section name. For example, a child element T1 with type and port attributes becomes T1 mapped to
 * a table of those two values. Duplicate child names make Add throw.
 */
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
				// No attributes yields null, which LoadTerminals cannot enumerate, so no terminal
				// is built.
				return null;
			}

			var elements = new Hashtable();
			var attributes = new Hashtable();
			var attributeNodes = section.Attributes.Cast<XmlAttribute>().Where(attrib => XmlNodeType.Attribute == attrib.NodeType);
			foreach (var attrib in attributeNodes)
			{
				attributes.Add(attrib.Name, attrib.Value);
			}
			elements.Add(section.Name, attributes);
			foreach (XmlNode child in section.ChildNodes)
			{
				if (XmlNodeType.Element == child.NodeType)
				{
					var childAttributes = new Hashtable();
					if (child.Attributes != null)
					{
						var childAttributeNodes = child.Attributes.Cast<XmlAttribute>().Where(childAttrib => XmlNodeType.Attribute == childAttrib.NodeType);
						foreach (var childAttrib in childAttributeNodes)
						{
							childAttributes.Add(childAttrib.Name, childAttrib.Value);
						}
						elements.Add(child.Name, childAttributes);
					}
				}
			}
			return elements;
		}
	}
}
