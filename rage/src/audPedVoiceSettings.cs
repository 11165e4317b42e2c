using System.Xml;

namespace rage
{
	/// <summary>
	/// One child element of the PedVoiceSettings section. Nothing in these tools reads it, so it keeps nothing.
	/// </summary>
	public class audPedVoiceSettings
	{
		public audPedVoiceSettings( XmlNode node )
		{
		}
	}
}
