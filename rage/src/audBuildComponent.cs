using System.Xml;

namespace rage
{
	/// <summary>
	/// A PreBuilder, Builder or PostBuilder element of the BuildPipeline section. Nothing in these tools reads it, so it keeps nothing.
	/// </summary>
	public class audBuildComponent
	{
		public audBuildComponent( XmlNode node )
		{
		}
	}
}
