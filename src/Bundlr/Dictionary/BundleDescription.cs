using System.Xml.Serialization;

namespace Bundlr.Dictionary
{
	/// <summary>
	/// A bundle file: its name on the server and its size in bytes.
	/// </summary>
	public class BundleDescription
	{
		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public long Size;
	}
}
