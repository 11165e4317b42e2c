using System.Xml;

namespace rage
{
	/// <summary>
	/// The AudioDataBuilderSettings section. Nothing in these tools reads it, so it keeps nothing.
	/// </summary>
	public class audDataBuilderSettings
	{
		public audDataBuilderSettings( XmlNode node )
		{
		}
	}
}
