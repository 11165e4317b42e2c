using System.Xml;

namespace rage
{
	/// <summary>
	/// A BuildSet element of the BatchBuilds section. Nothing in these tools reads it, so it keeps nothing.
	/// </summary>
	public class audBuildSet
	{
		public audBuildSet( XmlNode node )
		{
		}
	}
}
