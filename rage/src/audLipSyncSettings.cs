using System.Collections.Generic;

namespace rage
{
	/// <summary>
	/// The LipsyncSettings section of the project settings, as audProjectSettings.ParseLipsyncSetting
	/// reads it (the text and build XML paths are read by no tool here); paths the section leaves out are
	/// null, the config lists are never null.
	/// </summary>
	public class audLipSyncSettings
	{
		public audLipSyncSettings( string lipsyncTextPath, string lipsyncBuildXMLPath, string customAnimationDir, string wavesBaseDir, string lipsyncAnimsBaseDir, List<audScriptedSpeechConfig> scriptedSpeechConfigs, List<audAmbientSpeechConfig> ambientSpeechConfigs )
		{
			this.CustomAnimationDir = customAnimationDir;
			this.WavesBaseDir = wavesBaseDir;
			this.LipsyncAnimsBaseDir = lipsyncAnimsBaseDir;
			this.ScriptedSpeechConfigs = scriptedSpeechConfigs;
			this.AmbientSpeechConfigs = ambientSpeechConfigs;
		}

		public string CustomAnimationDir { get; private set; }
		public string WavesBaseDir { get; private set; }
		public string LipsyncAnimsBaseDir { get; private set; }
		public List<audScriptedSpeechConfig> ScriptedSpeechConfigs { get; private set; }
		public List<audAmbientSpeechConfig> AmbientSpeechConfigs { get; private set; }
	}
}
