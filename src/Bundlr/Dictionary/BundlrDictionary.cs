using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Bundlr.Dictionary
{
	/// <summary>
	/// The bundle server's list of resources and the bundle files holding each one, read from XML:
	/// &lt;Dictionary&gt;&lt;Resource Name="..."&gt;&lt;Bundle Name="..." Size="..."/&gt;...&lt;/Resource&gt;...&lt;/Dictionary&gt;
	/// </summary>
	[XmlRoot("Dictionary")]
	public class BundlrDictionary
	{
		[XmlElement("Resource")]
		public List<ResourceDescription> Resources = new List<ResourceDescription>();

		public void Load(string content)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(BundlrDictionary));
			Resources = ((BundlrDictionary)serializer.Deserialize(new StringReader(content))).Resources;
		}
	}
}
