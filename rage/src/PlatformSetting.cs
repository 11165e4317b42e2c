using System;

namespace rage
{
	/// <summary>
	/// One Platform element of the project settings; audProjectSettings.ParsePlatformSetting fills
	/// it, and elements the file leaves out keep their defaults (null, false, 0).
	/// </summary>
	public class PlatformSetting
	{
		public string Name { get; set; }
		public string PlatformTag { get; set; }
		public bool IsBigEndian { get; set; }
		public string BuildOutput { get; set; }
		public string LiveOutput { get; set; }
		public string BuildInfo { get; set; }
		public int MaxWaveMemory { get; set; }
		public bool IsActive { get; set; }
		public bool BuildEnabled { get; set; }
		public bool GetLatestEnabled { get; set; }
		public int AlignmentSamples { get; set; }
		public string Encoder { get; set; }
		public int StreamingPacketBytes { get; set; }
		public string EncryptionKey { get; set; }
		public string CodeSymbol { get; set; }
	}
}
