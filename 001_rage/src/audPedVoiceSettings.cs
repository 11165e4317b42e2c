using System.Xml;

namespace rage
{
	/// <summary>
	/// One child element of the PedVoiceSettings section. Nothing in these tools reads it further, so the
	/// element is kept whole for callers to read, as BuildModules and RAVEPlugins are.
	/// </summary>
	public class audPedVoiceSettings
	{
		public audPedVoiceSettings( XmlNode node )
		{
			this.Node = node;
		}

		public XmlNode Node { get; private set; }
	}
}
