using System.Collections.Generic;

namespace rage
{
	/// <summary>
	/// One enabled SpeechGeneration element of PlaceholderSpeechGenerationSettings.
	/// </summary>
	public class audPlaceholderSpeechGeneration
	{
		public audPlaceholderSpeechGeneration( string name, bool isExclusion, string dialogueDir, string characterVoiceConfig, List<audPlaceholderSpeechPack> speechPacks )
		{
			this.Name = name;
			this.IsExclusion = isExclusion;
			this.DialogueDir = dialogueDir;
			this.CharacterVoiceConfig = characterVoiceConfig;
			this.SpeechPacks = speechPacks;
		}

		public string Name { get; private set; }
		public bool IsExclusion { get; private set; }
		public string DialogueDir { get; private set; }
		public string CharacterVoiceConfig { get; private set; }
		public List<audPlaceholderSpeechPack> SpeechPacks { get; private set; }
	}

	/// <summary>
	/// One pack of PlaceholderSpeechPacks; the values are the element's text and attributes as
	/// written, null where an attribute is missing.
	/// </summary>
	public class audPlaceholderSpeechPack
	{
		public audPlaceholderSpeechPack( string name, string maxFileSize, string bankFolder, string associatedSpeechPack, string associatedSpeechBankfolder )
		{
			this.Name = name;
			this.MaxFileSize = maxFileSize;
			this.BankFolder = bankFolder;
			this.AssociatedSpeechPack = associatedSpeechPack;
			this.AssociatedSpeechBankfolder = associatedSpeechBankfolder;
		}

		public string Name { get; private set; }
		public string MaxFileSize { get; private set; }
		public string BankFolder { get; private set; }
		public string AssociatedSpeechPack { get; private set; }
		public string AssociatedSpeechBankfolder { get; private set; }
	}
}
