using System.Collections.Generic;

namespace rage
{
	/// <summary>
	/// One enabled SpeechGeneration element of PlaceholderSpeechGenerationSettings. Nothing in these
	/// tools reads it, so it keeps nothing.
	/// </summary>
	public class audPlaceholderSpeechGeneration
	{
		public audPlaceholderSpeechGeneration( string name, bool isExclusion, string dialogueDir, string characterVoiceConfig, List<audPlaceholderSpeechPack> speechPacks )
		{
		}
	}

	/// <summary>
	/// One pack of PlaceholderSpeechPacks. Nothing in these tools reads it, so it keeps nothing.
	/// </summary>
	public class audPlaceholderSpeechPack
	{
		public audPlaceholderSpeechPack( string name, string maxFileSize, string bankFolder, string associatedSpeechPack, string associatedSpeechBankfolder )
		{
		}
	}
}
