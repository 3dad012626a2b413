/*
 * One Resource element of the dictionary XML: its Name attribute and Bundle child elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Bundlr.Dictionary
{
	public class ResourceDescription
	{
		[XmlAttribute]
		public string Name;

		[XmlElement("Bundle")]
		public List<BundleDescription> Bundles = new List<BundleDescription>();
	}
}
