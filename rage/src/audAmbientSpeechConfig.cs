namespace rage
{
	/// <summary>
	/// Location of ambient speech waves, relative to the lipsync settings' base directories; null
	/// when the AmbientSpeechConfig element has no Path attribute.
	/// </summary>
	public class audAmbientSpeechConfig
	{
		public audAmbientSpeechConfig( string path )
		{
			this.Path = path;
		}

		public string Path { get; private set; }
	}
}
