using System.Xml;

namespace rage
{
	/// <summary>
	/// The AudioDataBuilderSettings section. Nothing in these tools reads it further, so the
	/// element is kept whole for callers to read, as BuildModules and RAVEPlugins are.
	/// </summary>
	public class audDataBuilderSettings
	{
		public audDataBuilderSettings( XmlNode node )
		{
			this.Node = node;
		}

		public XmlNode Node { get; private set; }
	}
}
