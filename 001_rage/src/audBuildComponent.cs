using System.Xml;

namespace rage
{
	/// <summary>
	/// A PreBuilder, Builder or PostBuilder element of the BuildPipeline section. Nothing in these tools reads it further, so the
	/// element is kept whole for callers to read, as BuildModules and RAVEPlugins are.
	/// </summary>
	public class audBuildComponent
	{
		public audBuildComponent( XmlNode node )
		{
			this.Node = node;
		}

		public XmlNode Node { get; private set; }
	}
}
