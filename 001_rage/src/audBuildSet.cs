using System.Xml;

namespace rage
{
	/// <summary>
	/// A BuildSet element of the BatchBuilds section. Nothing in these tools reads it further, so the
	/// element is kept whole for callers to read, as BuildModules and RAVEPlugins are.
	/// </summary>
	public class audBuildSet
	{
		public audBuildSet( XmlNode node )
		{
			this.Node = node;
		}

		public XmlNode Node { get; private set; }
	}
}
