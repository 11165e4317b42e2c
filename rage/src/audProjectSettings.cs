/*
 * Loads a project's settings from an XML file whose root element is ProjectSettings and exposes
 * them through properties and Get methods. The constructor creates the list properties and then
 * calls LoadSettings. LoadSettings walks the root's direct children and hands each known element
 * name to a Parse method, which fills fields or properties; unknown elements are ignored. Parsing
 * the PlatformSettings section also picks a current platform. Path-related methods such as
 * GetBuildOutputPath and ResolvePath read from that current platform, so they need that section to
 * have been parsed or a platform set first.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace rage
{
	/// <summary>
	/// Each instance holds one parsed settings file. Values for sections absent from the file stay
	/// at their defaults (null, zero or false), apart from the lists created in the constructor and
	/// by GetPedVoiceSettings.
	/// </summary>
	public class audProjectSettings
	{

		#region Constructor

		/// <summary>
		/// Parse errors surface as exceptions, not as a false result. These include a missing file,
		/// bad XML, a non-numeric integer field, or a yes/no field holding another value. A false
		/// result from LoadSettings, meaning a wrong root name or a missing name attribute, is
		/// turned into an Exception here.
		/// </summary>
		public audProjectSettings( string projectSettingsPath )
		{
			// These four lists are created before loading, so they are non-empty-safe even when
			// their sections are missing from the file. Some Parse methods replace them and others
			// append to them.
			BatchBuilds = new List<audBuildSet>();
			MuteSoloEnabledObjectTypes = new List< string >();
			AlphabeticalSortHierarchyTypes = new List<string>();
			DialoguePaths = new List<string>();

			if ( !LoadSettings( projectSettingsPath ) )
			{
				throw new Exception( "Couldn't load project settings from " + projectSettingsPath );
			}
		}

		#endregion

		#region Properties

		public audDataBuilderSettings AudioDataBuilderSettings
		{
			get; private set;
		}

		/// <summary>
		/// Replaced as a whole by ParseBatchBuilds each time a BatchBuilds section is read.
		/// </summary>
		public List<audBuildSet> BatchBuilds
		{
			get; private set;
		}

		public XmlNode[] BuildModules
		{
			get; private set;
		}

        /// <summary>
        /// The only property with a public setter, so callers can override the value read from the
        /// file.
        /// </summary>
        public string DefaultModelPath
        {
            get;
            set;
        }

        public string FailBuildAtStage
		{
			get; private set;
		}

		public string GlobalVariablesList
		{
		  get; private set;
		}

		/// <summary>
		/// Stays null unless a MetadataCompilerJitPaths element inside MetadataSettings holds at
		/// least one MetadataCompilerJitPath child.
		/// </summary>
		public string[] MetadataCompilerJitPaths
		{
			get; private set;
		}

		public audRpfGeneratorSettings RpfGeneratorSettings
		{
			get;
			private set;
		}

		/// <summary>
		/// Set to the path passed to LoadSettings before the file is opened. It keeps that value
		/// even if loading then fails.
		/// </summary>
		public string Path
		{
			get; private set;
		}

		/// <summary>
		/// Initialised at declaration and only ever appended to, so repeated
		/// PlaceholderSpeechGenerationSettings sections accumulate.
		/// </summary>
		private List<audPlaceholderSpeechGeneration> placeholderSpeechGenerationSettings = new List<audPlaceholderSpeechGeneration>();

		public List<audPlaceholderSpeechGeneration> PlaceholderSpeechGenerationSettings
		{
		  get
		  {
				return placeholderSpeechGenerationSettings;
		  }
		}

		public string WaveGestureContextList
		{
		  get; private set;
		}

	  public string P4vPath
	  {
		get;
		private set;
		}

	  public string WaveSlotsXmlPath
	  {
		get;
		private set;
		}

	  public WaveSlotCheckerSettings WaveSlotCheckerSettings
	  {
		get; private set;
		}

	  /// <summary>
	  /// One inner list per child of WavePackGroups, holding the text of that child's own children
	  /// in document order.
	  /// </summary>
	  public IList< IList< string > > WavePackGroups
		{
			get;
			private set;
		}

		public string LipsyncTextPath
		{
			get; private set;
		}

		public audLipSyncSettings LipsyncDialogueSettings
		{
			get; private set;
		}

		/// <summary>
		/// Maps each Development attribute to its Release attribute; see
		/// ParseMasteredCutsceneLocations.
		/// </summary>
		public Dictionary<string, string> MasteredCutsceneLocations
		{
			get; private set;
		}

		public List<string> MuteSoloEnabledObjectTypes
		{
			get; private set;
		}

		public List<string> AlphabeticalSortHierarchyTypes
		{
			get; private set;
		}

		public string RaveDriveRoot
		{
			get; private set;
		}

		public string PreviewFolder
		{
			get; private set;
		}

		/// <summary>
		/// True only when the element's text, lower-cased, is exactly "true". Unlike
		/// ParseBoolValue, "yes" gives false here and no value throws.
		/// </summary>
		public bool MetadataTagsEnabled
		{
			get; private set;
		}

		/// <summary>
		/// Filled from every SpeechGeneration element, including disabled ones; see
		/// ParsePlaceholderSpeechGeneration.
		/// </summary>
		public List< string > DialoguePaths
		{
			get; private set;
		}

		#endregion

		#region Private member variables

		private string m_assetProject;
		private string m_assetServer;
		private string m_backupWorkingPath;
		private string m_buildAssetClient;
		private string m_buildAssetPassword;
		private string m_buildAssetUser;
		private string m_buildPath;
		private string m_buildToolsPath;
		private ArrayList m_builderList;
		/// <summary>
		/// Chosen by getDefaultPlatform when PlatformSettings is parsed. It can be changed later
		/// through SetCurrentPlatform or SetCurrentPlatformByTag. The platform-specific getters and
		/// ResolvePath dereference it.
		/// </summary>
		private PlatformSetting m_currentPlatform;
		private string m_metadataCompilerPath;
		private audMetadataFile[] m_metadataSettings;
		/// <summary>
		/// Backing array for GetMetadataTypes, rebuilt on each MetadataSettings section.
		/// </summary>
		private audMetadataType[] m_metatdataTypes;
		/// <summary>
		/// Created on first use by either GetPedVoiceSettings or ParsePedVoices, so both can share
		/// one list.
		/// </summary>
		private List<audPedVoiceSettings> m_pedVoiceSettings;
		private ArrayList m_platformSettings;
		private ArrayList m_postBuilderList;
		private ArrayList m_preBuilderList;
		private string m_presetPath;
		private string m_projectName;
		private XmlNode[] m_ravePlugins;
		private string m_serverHost;
		private int m_serverPort;
		private bool m_shouldEncrypt;
		private string m_soundXml;
		/// <summary>
		/// Keyed by each child's platform attribute; see ParseWaveSlotSettings.
		/// </summary>
		private Dictionary<String, String> m_staticWaveSlotSettings;
		private String[] m_waveAttributes;
		private IList< string > m_waveSlotAttributes;
		private string m_waveInput;

		private List<string> m_waveRefsToSkip;
		private string m_waveSlotSettings;

		#endregion

		#region Public methods

		/// <summary>
		/// The comparison ignores case and accepts only the two words, with surrounding whitespace
		/// not trimmed. For example, "YES" gives true, "No" gives false, and "true" or "1" throws a
		/// FormatException naming the element and its text.
		/// </summary>
		public static bool ParseBoolValue( System.Xml.XmlNode node )
		{
			if ( String.Compare( node.InnerText, "yes", true ) == 0 )
			{
				return true;
			}
			else if ( String.Compare( node.InnerText, "no", true ) == 0 )
			{
				return false;
			}
			else
			{
				throw new FormatException( String.Format( "Invalid value for boolean field {0} ({1}): expected yes or no", node.Name, node.InnerText ) );
			}
		}

		/// <summary>
		/// Conditional("DEBUG") means calls to these print methods are dropped from callers
		/// compiled without the DEBUG symbol.
		/// </summary>
		[Conditional("DEBUG")]
		public void DebugPrintAssetPaths()
		{
			Debug.WriteLine( "Asset Paths:" );
			Debug.WriteLine( "Asset Server: " + this.m_assetServer );
			Debug.WriteLine( "Asset Project:" + this.m_assetProject );
			Debug.WriteLine( "Sound Xml: " + this.m_soundXml );
			Debug.WriteLine( "Wave Input: " + this.m_waveInput );
		}

		[Conditional("DEBUG")]
		public void DebugPrintBuildServer()
		{
			Debug.WriteLine( "Build Server:" );
			Debug.WriteLine( "Host: " + this.m_serverHost );
			Debug.WriteLine( "Port: " + this.m_serverPort );
			Debug.WriteLine( "UserName: " + this.m_buildAssetUser );
			// Only whether a password is set is shown. A non-empty value prints as asterisks and
			// an empty or null one prints as nothing.
			Debug.WriteLine( "Password: " + ( String.IsNullOrEmpty( this.m_buildAssetPassword ) ? "" : "********" ) );
		}

		[Conditional("DEBUG")]
		public void DebugPrintPlatformSettings()
		{
			// The header line is written once per platform, not once overall.
			foreach ( PlatformSetting setting in this.m_platformSettings )
			{
				Debug.WriteLine( "Platform Settings:" );
				Debug.WriteLine( "\tTag: " + setting.PlatformTag );
				Debug.WriteLine( "\tBigEndian: " + setting.IsBigEndian );
				Debug.WriteLine( "\tBuildOutput: " + setting.BuildOutput );
				Debug.WriteLine( "\tBuildInfo: " + setting.BuildInfo );
			}
		}
		
		/// <summary>
		/// Prints platforms, asset paths and build server details, in that order.
		/// </summary>
		[Conditional("DEBUG")]
		public void DebugPrintSettings()
		{
			this.DebugPrintPlatformSettings();
			this.DebugPrintAssetPaths();
			this.DebugPrintBuildServer();
		}
	
		public string GetAssetProject()
		{
			return this.m_assetProject;
		}

		public string GetAssetServer()
		{
			return this.m_assetServer;
		}

		public string GetBackupWorkingPath()
		{
			return this.m_backupWorkingPath;
		}


		public string GetBuildAssetClient()
		{
			return this.m_buildAssetClient;
		}

		public string GetBuildAssetPassword()
		{
			return this.m_buildAssetPassword;
		}

		public string GetBuildAssetUser()
		{
			return this.m_buildAssetUser;
		}

		/// <summary>
		/// This and the other current-platform getters below read from the current platform, so
		/// they need PlatformSettings to have been parsed or a platform set first.
		/// </summary>
		public string GetBuildInfoPath()
		{
			return this.m_currentPlatform.BuildInfo;
		}

		public string GetBuildOutputPath()
		{
			return this.m_currentPlatform.BuildOutput;
		}

		public string GetBuildPath()
		{
			return this.m_buildPath;
		}

		public String GetBuildToolsPath()
		{
			return this.m_buildToolsPath;
		}

		public ArrayList GetBuilders()
		{
			return this.m_builderList;
		}

		public PlatformSetting GetCurrentPlatform()
		{
			return this.m_currentPlatform;
		}

		public string GetMetadataCompilerPath()
		{
			return this.m_metadataCompilerPath;
		}

		public audMetadataFile[] GetMetadataSettings()
		{
			return this.m_metadataSettings;
		}

		public audMetadataType[] GetMetadataTypes()
		{
			return this.m_metatdataTypes;
		}

		/// <summary>
		/// Creates and stores an empty list on first call when no PedVoiceSettings section was
		/// read. Later calls and ParsePedVoices then share that same list.
		/// </summary>
		public List<audPedVoiceSettings> GetPedVoiceSettings()
		{
			return this.m_pedVoiceSettings ?? ( this.m_pedVoiceSettings = new List<audPedVoiceSettings>() );
		}

		public ArrayList GetPlatformSettings()
		{
			return this.m_platformSettings;
		}

		public string GetPlatformTag()
		{
			return this.m_currentPlatform.PlatformTag;
		}

		public ArrayList GetPostBuilders()
		{
			return this.m_postBuilderList;
		}

		public ArrayList GetPreBuilders()
		{
			return this.m_preBuilderList;
		}

		public string GetPresetPath()
		{
			return this.m_presetPath;
		}

		public string GetProjectName()
		{
			return this.m_projectName;
		}

		public XmlNode[] GetRavePlugins()
		{
			return this.m_ravePlugins;
		}

		public string GetServerHost()
		{
			return this.m_serverHost;
		}

		public int GetServerPort()
		{
			return this.m_serverPort;
		}

		public string GetSoundXmlPath()
		{
			return this.m_soundXml;
		}

		public Dictionary<string, string> GetStaticWaveSlotPaths()
		{
			return this.m_staticWaveSlotSettings;
		}

		public String[] GetWaveAttributes()
		{
			return this.m_waveAttributes;
		}

		public IList< String > GetWaveSlotAttributes()
		{
			return this.m_waveSlotAttributes;
		}

		public string GetWaveInputPath()
		{
			return this.m_waveInput;
		}

		public string GetWaveSlotSettings()
		{
			return this.m_waveSlotSettings;
		}

		public bool IsBigEndian()
		{
			return this.m_currentPlatform.IsBigEndian;
		}
		
		/// <summary>
		/// Returns false only for a wrong root element name or a missing name attribute; other
		/// problems throw. Child elements are handled in document order. If a section appears
		/// twice, most Parse methods replace what the first one set. ParsePedVoices and
		/// ParsePlaceholderSpeechGeneration append instead.
		/// </summary>
		public bool LoadSettings( string projectSettingsPath )
		{
			Path = projectSettingsPath;
			XmlDocument projectSettingsDoc = new XmlDocument();
			projectSettingsDoc.Load( projectSettingsPath );

			// The root name test is case-sensitive, so a root of "projectSettings" is rejected.
			if ( projectSettingsDoc.DocumentElement.Name != "ProjectSettings" || projectSettingsDoc.DocumentElement.Attributes[ "name" ] == null )
			{
				return false;
			}

			this.m_projectName = projectSettingsDoc.DocumentElement.Attributes[ "name" ].Value;

			// Only direct children of the root are examined, and the element names are matched
			// case-sensitively.
			foreach ( XmlNode node in projectSettingsDoc.DocumentElement.ChildNodes )
			{
				switch ( node.Name )
				{
					case "PlatformSettings":
						ParsePlatformSettings( node );
					  break;

					case "AssetPaths":
						ParseAssetPaths( node );
						break;

					case "StaticWaveSlotSettings":
						ParseWaveSlotSettings( node );
						break;

					case "BuildServer":
						ParseBuildServer( node );
						break;

					case "RpfGenerator":
						ParseRpfGenerator( node );
						break;

					case "BuildPipeline":
						ParseBuildPipeline( node );
						break;

					case "WaveAttributes":
						ParseWaveAttributes( node );
						break;

					case "WaveSlotAttributes":
						this.ParseWaveSlotAttributes( node );
						break;

					case "MetadataSettings":
						this.ParseMetadataSettings( node );
						break;

					case "RAVEPlugins":
						this.ParseRavePlugins( node );
						break;

					case "BuildModules":
						this.ParseBuildModules( node );
						break;

					case "WaveRefs":
						this.ParseWaveRefs( node );
						break;

                    case "DefaultModelPath":
                        this.DefaultModelPath = node.InnerText;
                        break;

					case "PedVoiceSettings":
						this.ParsePedVoices( node );
						break;


					case "BatchBuilds":
						this.ParseBatchBuilds( node );
						break;

					case "PlaceholderSpeechGenerationSettings":
					  this.ParsePlaceholderSpeechGeneration( node );
						break;

					case "GlobalVariablesList":
						this.GlobalVariablesList = node.InnerText;
						break;

					case "AudioDataBuilderSettings":
						this.AudioDataBuilderSettings = new audDataBuilderSettings( node );
						break;

					case "FailBuildAtStage":
						this.FailBuildAtStage = node.InnerText;
						break;

					case "WaveGestureContextList":
						this.WaveGestureContextList = node.InnerText;
						break;

					case "P4vPath":
						this.P4vPath = node.InnerText;
						break;

					case "WaveSlotsXmlPath":
						this.WaveSlotsXmlPath = node.InnerText;
						break;

					case "WaveSlotChecker":
						WaveSlotCheckerSettings = new WaveSlotCheckerSettings( node );
						break;

					case "WavePackGroups":
						ParseWavePackGroupsSettings( node );
						break;

					case "LipsyncTextPath":
						LipsyncTextPath = node.InnerText;
						break;

					case "LipsyncSettings":
						ParseLipsyncSetting( node );
						break;

					case "MasteredCutsceneLocations":
						ParseMasteredCutsceneLocations( node );
						break;

					case "MuteSoloEnabledObjectTypes":
						ParseMutedSoloEnabledObjectTypes( node );
						break;

					case "AlphabeticalSortHierarchyTypes":
						ParseAlphabeticalSortHierarchyTypes( node );
						break;

					case "RaveDriveRootDirectory":
						RaveDriveRoot = node.InnerText;
						break;
					
					case "PreviewFolder":
						// Only PreviewFolder is trimmed; every other text value is stored exactly
						// as written, including surrounding whitespace.
						PreviewFolder = node.InnerText.Trim();
						break;

					case "MetadataTagsEnabled":
						MetadataTagsEnabled = node.InnerText.ToLower().Equals("true");
						break;

					default:
						break;
				}
			}

			// Runs only in DEBUG builds, after all sections are parsed, so it prints the final
			// values.
			this.DebugPrintSettings();

			return true; 
		}

		/// <summary>
		/// The placeholder check ignores case. When the placeholder is found, the whole path is
		/// upper-cased before replacement. For example, "x:/out/{platform}/data" with tag "A"
		/// becomes "X:/OUT/A/DATA". A path without the placeholder comes back unchanged in its
		/// original case.
		/// </summary>
		public String ResolvePath( String path )
		{
			String resolvedPath = path;
			if ( resolvedPath.ToUpper().Contains( "{PLATFORM}" ) )
			{
				resolvedPath = resolvedPath.ToUpper().Replace( "{PLATFORM}", m_currentPlatform.PlatformTag );
			}
			return resolvedPath;
		}

		public void SetCurrentPlatform(PlatformSetting s)
		{
			m_currentPlatform = s;
		}

		/// <summary>
		/// Matches the tag case-sensitively and takes the first platform that matches. It returns
		/// false and leaves the current platform unchanged when none matches.
		/// </summary>
		public Boolean SetCurrentPlatformByTag( String platformTag )
		{
			foreach ( PlatformSetting setting in m_platformSettings )
			{
				if ( setting.PlatformTag == platformTag )
				{
					SetCurrentPlatform( setting );
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike SetCurrentPlatformByTag, this compares tags ignoring case. It throws instead of
		/// returning null when nothing matches.
		/// </summary>
		public PlatformSetting GetPlatformByTag( String platformTag )
		{
			foreach ( PlatformSetting setting in m_platformSettings )
			{
				if ( setting.PlatformTag.ToUpper().Equals( platformTag.ToUpper() ) )
				{
					return setting;
				}
			}
			throw new Exception( "No platform found with platform tag " + platformTag );
		}

		public bool ShouldEncrypt()
		{
			return this.m_shouldEncrypt;
		}

		public List< String > WaveRefsToSkip()
		{
			return this.m_waveRefsToSkip;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The element must carry a name attribute. WaveMemory, AlignmentSamples and
		/// StreamingPacketBytes go through Int32.Parse, so non-numeric text throws a
		/// FormatException. The yes/no fields go through ParseBoolValue. Child elements with other
		/// names are skipped, and a repeated child overwrites the earlier value.
		/// </summary>
		private static PlatformSetting ParsePlatformSetting( XmlNode node )
		{
			PlatformSetting platformSetting = new PlatformSetting { Name = node.Attributes[ "name" ].Value };
			foreach ( XmlNode setting in node.ChildNodes )
			{
				switch ( setting.Name )
				{
					case "Tag":
						platformSetting.PlatformTag = setting.InnerText;
						break;

					case "BigEndian":
						platformSetting.IsBigEndian = ParseBoolValue( setting );
						break;

					case "BuildOutput":
						platformSetting.BuildOutput = setting.InnerText;
						break;

					case "LiveOutput":
						platformSetting.LiveOutput = setting.InnerText;
						break;

					case "BuildInfo":
						platformSetting.BuildInfo = setting.InnerText;
						break;
					
					case "WaveMemory":
						platformSetting.MaxWaveMemory = Int32.Parse(setting.InnerText);
						break;
					
					case "IsActive":
						platformSetting.IsActive = ParseBoolValue( setting );
						break;

					case "BuildEnabled":
						platformSetting.BuildEnabled = ParseBoolValue( setting );
						break;

					case "GetLatestEnabled":
						platformSetting.GetLatestEnabled = ParseBoolValue( setting );
						break;

					case "AlignmentSamples":
						platformSetting.AlignmentSamples = Int32.Parse( setting.InnerText );
						break;
					
					case "Encoder":
						platformSetting.Encoder = setting.InnerText;
						break;
					
					case "StreamingPacketBytes":
						platformSetting.StreamingPacketBytes = Int32.Parse( setting.InnerText );
						break;
					
					case "EncryptionKey":
						platformSetting.EncryptionKey = setting.InnerText;
						break;

					case "CodeSymbol":
						platformSetting.CodeSymbol = setting.InnerText;
						break;                      

					default:
						break;
				}
			}
			return platformSetting;
		}

		/// <summary>
		/// Sets only the fields whose elements are present, leaving the others as they were. A
		/// repeated element keeps the last value.
		/// </summary>
		private void ParseAssetPaths( XmlNode node )
		{
			foreach ( XmlNode assetPath in node.ChildNodes )
			{
				switch ( assetPath.Name )
				{
					case "AssetServer":
						this.m_assetServer = assetPath.InnerText;
						break;

					case "AssetProject":
						this.m_assetProject = assetPath.InnerText;
						break;

					case "SoundXml":
						this.m_soundXml = assetPath.InnerText;
						break;

					case "WaveInput":
						this.m_waveInput = assetPath.InnerText;
						break;

					case "WaveSlotSettings":
						this.m_waveSlotSettings = assetPath.InnerText;
						break;


					default:
						break;
				}
			}
		}

		/// <summary>
		/// A fresh list replaces any previous one. Only BuildSet children become entries, in
		/// document order.
		/// </summary>
		private void ParseBatchBuilds( XmlNode node )
		{
			this.BatchBuilds = new List<audBuildSet>();

			foreach ( XmlNode childNode in node.ChildNodes )
			{
				if ( childNode.Name == "BuildSet" )
				{
					this.BatchBuilds.Add( new audBuildSet( childNode ) );
				}
			}
		}

		/// <summary>
		/// Keeps the raw BuildModule nodes for later interpretation, preserving document order.
		/// </summary>
		private void ParseBuildModules( XmlNode node )
		{
			this.BuildModules = node.ChildNodes.Cast< XmlNode >().Where( child => child.Name == "BuildModule" ).ToArray();
		}

		/// <summary>
		/// All three lists are recreated, so a second BuildPipeline section discards the first.
		/// Within each stage, the components keep their document order.
		/// </summary>
		private void ParseBuildPipeline( XmlNode node )
		{
			this.m_preBuilderList = new ArrayList();
			this.m_builderList = new ArrayList();
			this.m_postBuilderList = new ArrayList();

			foreach ( XmlNode child in node.ChildNodes )
			{
				switch ( child.Name )
				{
					case "PreBuilder":
						this.m_preBuilderList.Add( new audBuildComponent( child ) );
						break;

					case "Builder":
						this.m_builderList.Add( new audBuildComponent( child ) );
						break;

					case "PostBuilder":
						this.m_postBuilderList.Add( new audBuildComponent( child ) );
						break;

					default:
						break;
				}
			}
		}

		private void ParseBuildServer( XmlNode node )
		{
			foreach ( XmlNode child in node.ChildNodes )
			{
				switch ( child.Name )
				{
					case "Path":
						this.m_buildPath = child.InnerText;
						break;

					case "BuildToolsPath":
						m_buildToolsPath = child.InnerText;
						break;

					case "ServerHost":
						this.m_serverHost = child.InnerText;
						break;

					case "ServerPort":
						// Non-numeric text throws a FormatException out of LoadSettings. A missing
						// ServerPort leaves the port at 0.
						this.m_serverPort = Int32.Parse( child.InnerText );
						break;

					case "AssetUser":
						this.m_buildAssetUser = child.InnerText;
						break;

					case "AssetPassword":
						this.m_buildAssetPassword = child.InnerText;
						break;

					case "AssetClient":
						this.m_buildAssetClient = child.InnerText;
						break;

					case "EnableEncryption":
						this.m_shouldEncrypt = ParseBoolValue( child );
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// Values are gathered into locals and the settings object is built once at the end.
		/// Missing elements therefore pass null paths or empty collections instead of leaving
		/// RpfGeneratorSettings null.
		/// </summary>
		private void ParseRpfGenerator( XmlNode node )
		{
			String p4IntegrateExePath = null;
			String p4IntegrateWorkingPath = null;
			String rpfRootPath = null;
			List< String > devIgnoreList = new List< String >();
			Dictionary< String, List< String > > releaseIgnoreMap = new Dictionary< String, List< String > >();
			List< String > ignoreExceptionList = new List< String >();

			foreach ( XmlNode child in node.ChildNodes )
			{
				switch ( child.Name )
				{
					case "P4IntegrateExe":
						p4IntegrateExePath = child.InnerText;
						break;

					case "P4IntegrateWorkingPath":
						p4IntegrateWorkingPath = child.InnerText;
						break;

					case "RpfRootPath":
						rpfRootPath = child.InnerText;
						break;

					case "DevIgnorePackList":
						foreach ( XmlNode packNode in child.ChildNodes )
						{
							devIgnoreList.Add( packNode.InnerText );
						}
						break;

					// Pack entries are grouped by their platform attribute, and entries without
					// one are skipped. For example, two packs with platform="A" and one with
					// platform="B" give map["A"] with two names and map["B"] with one.
					case "ReleaseIgnorePackList":
						foreach ( XmlNode packNode in child.ChildNodes )
						{
							if ( packNode.Attributes[ "platform" ] != null )
							{
								String platform = packNode.Attributes[ "platform" ].Value;
								if ( !releaseIgnoreMap.ContainsKey( platform ) )  releaseIgnoreMap.Add( platform, new List< String >() );
								releaseIgnoreMap[ platform ].Add( packNode.InnerText );
							}
						}
						break;

					case "IgnoreExceptionPackList":
						foreach ( XmlNode packNode in child.ChildNodes )
						{
							ignoreExceptionList.Add( packNode.InnerText );
						}
						break;

					default:
						break;
				}
			}

			RpfGeneratorSettings = new audRpfGeneratorSettings( p4IntegrateExePath, p4IntegrateWorkingPath, rpfRootPath, devIgnoreList, releaseIgnoreMap, ignoreExceptionList );
		}

		/// <summary>
		/// Only MetadataCompilerJitPath children count. When there are none, the property keeps its
		/// earlier value rather than becoming an empty array.
		/// </summary>
		private void ParseMetadataCompilerJitPaths( XmlNode node )
		{
			string[] metadataCompilerJitPaths = node.ChildNodes.OfType<XmlNode>().Where(childNode => childNode.Name == "MetadataCompilerJitPath").Select( childNode => childNode.InnerText).ToArray();
			if (metadataCompilerJitPaths.Length> 0)
			{
				MetadataCompilerJitPaths = metadataCompilerJitPaths;
			}
		}


		/// <summary>
		/// Files and types are collected into lists and converted to arrays at the end. Each
		/// MetadataSettings section therefore replaces both arrays, which keep document order.
		/// </summary>
		private void ParseMetadataSettings( XmlNode node )
		{
			List< audMetadataFile > metadataFiles = new List< audMetadataFile >();
			List< audMetadataType > metadataTypes = new List< audMetadataType >();

			foreach ( XmlNode child in node.ChildNodes )
			{
				switch ( child.Name )
				{
					case "MetadataFile":
						metadataFiles.Add( new audMetadataFile( child ) );
						break;

					case "MetadataType":
						metadataTypes.Add( new audMetadataType( child ) );
						break;

					case "MetadataCompilerPath":
						this.m_metadataCompilerPath = child.InnerText;
						break;

					case "BackupWorkingPath":
						m_backupWorkingPath = child.InnerText;
						break;

					case "MetadataCompilerJitPaths":
						ParseMetadataCompilerJitPaths(child);
						break;

					default:
						break;
				}
			}

			this.m_metadataSettings = metadataFiles.ToArray();
			this.m_metatdataTypes = metadataTypes.ToArray();
		}

		/// <summary>
		/// Every child becomes an entry whatever its element name. Entries are appended to any list
		/// that already exists, including one created by GetPedVoiceSettings.
		/// </summary>
		private void ParsePedVoices( XmlNode node )
		{
			if ( this.m_pedVoiceSettings == null )
			{
				this.m_pedVoiceSettings = new List<audPedVoiceSettings>();
			}

			foreach ( XmlNode child in node.ChildNodes )
			{
				this.m_pedVoiceSettings.Add( new audPedVoiceSettings( child ) );
			}
		}

		/// <summary>
		/// The nested LipsyncTextPath goes only into LipsyncDialogueSettings. It is separate from
		/// the top-level LipsyncTextPath element, which sets the LipsyncTextPath property. Missing
		/// attributes and elements are passed on as null.
		/// </summary>
		private void ParseLipsyncSetting( XmlNode node )
		{
			String lipsyncTextPath = null;
			String lipsyncBuildXMLPath = null;
			String customAnimationDir = null;
			String wavesBaseDir = null;
			String lipsyncAnimsBaseDir = null;

			List< audScriptedSpeechConfig > scriptedSpeechConfig = new List< audScriptedSpeechConfig >();
			List< audAmbientSpeechConfig > ambientSpeechConfig = new List< audAmbientSpeechConfig >();

			foreach ( XmlNode child in node.ChildNodes )
			{
				switch ( child.Name )
				{
					case "LipsyncTextPath":
						lipsyncTextPath = child.InnerText;
						break;
					
					case "LipsyncBuildXMLPath":
						lipsyncBuildXMLPath = child.InnerText;
						break;

					case "CustomAnimationDir":
						customAnimationDir = child.InnerText;
						break;

					case "WavesBaseDir":
						wavesBaseDir = child.InnerText;
						break;

					case "LipsyncAnimsBaseDir":
						lipsyncAnimsBaseDir = child.InnerText;
						break;

					// Each ScriptedSpeechConfig element adds one entry, taking its values from
					// attributes, not child elements.
					case "ScriptedSpeechConfig":
						String scriptedSpeechConfigPath = null;
						String dialogueFilesFile = null;
						String dialogueFile = null;
						String dialogueCustomAnimationDir = null;
						if ( child.Attributes[ "Path" ] != null )							scriptedSpeechConfigPath = child.Attributes[ "Path" ].Value;
						if ( child.Attributes[ "DialogueFilesFile" ] != null )				dialogueFilesFile = child.Attributes[ "DialogueFilesFile" ].Value;
						if ( child.Attributes[ "DialogueFile" ] != null )					dialogueFile = child.Attributes[ "DialogueFile" ].Value;
						if ( child.Attributes[ "CustomAnimationDir" ] != null )				dialogueCustomAnimationDir = child.Attributes[ "CustomAnimationDir" ].Value;

						scriptedSpeechConfig.Add( new audScriptedSpeechConfig( scriptedSpeechConfigPath, dialogueFilesFile, dialogueFile, dialogueCustomAnimationDir ) );
						break;

					case "AmbientSpeechConfig":
						String ambientSpeechConfigPath = null;
						if ( child.Attributes[ "Path" ] != null )							ambientSpeechConfigPath = child.Attributes[ "Path" ].Value;

						ambientSpeechConfig.Add( new audAmbientSpeechConfig( ambientSpeechConfigPath ) );
						break;

					default:
						break;
				}
			}

			this.LipsyncDialogueSettings = new audLipSyncSettings( lipsyncTextPath, lipsyncBuildXMLPath, customAnimationDir, wavesBaseDir, lipsyncAnimsBaseDir, scriptedSpeechConfig, ambientSpeechConfig );
		}


		/// <summary>
		/// Only SpeechGeneration children are considered, and each must carry an enabled attribute.
		/// A settings entry is added only when enabled is exactly "True", case-sensitive, so "true"
		/// skips it. An enabled element also needs a name attribute.
		/// </summary>
		private void ParsePlaceholderSpeechGeneration( XmlNode node )
		{
			foreach ( XmlNode speechGenerationNode in node.ChildNodes )
			{
				string enabled = null;
				if ( speechGenerationNode.Name.Equals( "SpeechGeneration" ) )
				{
					enabled = speechGenerationNode.Attributes["enabled"].Value;
					if ( enabled != null && enabled.Equals( "True" ) )
					{
						String speechGenerationName = speechGenerationNode.Attributes[ "name" ].Value;
						bool isExclusion = false;
						if ( speechGenerationNode.Attributes[ "excludePlaceholderConversation" ] != null )
						{
							// This attribute, unlike enabled, is compared ignoring case, and it
							// defaults to false when absent.
							isExclusion = speechGenerationNode.Attributes[ "excludePlaceholderConversation" ].Value.Equals( "True", StringComparison.InvariantCultureIgnoreCase );
						}

						string dialogueDir = "";
						string characterVoiceConfig = "";
						List<audPlaceholderSpeechPack> speechPacks = new List<audPlaceholderSpeechPack>();

						foreach ( XmlNode child in speechGenerationNode.ChildNodes )
						{
							switch ( child.Name )
							{
								// If several DialoguePath children exist, the last one wins for
								// this entry.
								case "DialoguePath":
									dialogueDir = child.InnerText;
									break;

								case "CharacterVoiceConfig":
									characterVoiceConfig = child.InnerText;
									break;

								case "PlaceholderSpeechPacks":
									foreach ( XmlNode speechPackNode in child.ChildNodes )
									{
										string maxFileSize = null;
										string bankFolder = null;
										string associatedSpeechPack = null;
										string associatedSpeechBankfolder = null;
										if ( speechPackNode.Attributes[ "maxFileSize" ] != null )							maxFileSize = speechPackNode.Attributes[ "maxFileSize" ].Value;
										if ( speechPackNode.Attributes[ "bankFolder" ] != null )							bankFolder = speechPackNode.Attributes[ "bankFolder" ].Value;
										if ( speechPackNode.Attributes[ "associatedSpeechPack" ] != null )					associatedSpeechPack = speechPackNode.Attributes[ "associatedSpeechPack" ].Value;
										if ( speechPackNode.Attributes[ "associatedSpeechBankfolder" ] != null )			associatedSpeechBankfolder = speechPackNode.Attributes[ "associatedSpeechBankfolder" ].Value;

										// The pack element's text is passed as the first argument,
										// and missing attributes are passed as null.
										speechPacks.Add( new audPlaceholderSpeechPack( speechPackNode.InnerText, maxFileSize, bankFolder, associatedSpeechPack, associatedSpeechBankfolder ) );
									}
									break;
							}
						}


						PlaceholderSpeechGenerationSettings.Add( new audPlaceholderSpeechGeneration( speechGenerationName, isExclusion, dialogueDir, characterVoiceConfig, speechPacks ) );
					}

					// Runs for enabled and disabled SpeechGeneration elements alike. It matches
					// DialoguePath ignoring case and appends every match, so DialoguePaths can
					// hold more paths than the enabled entries record.
					foreach ( XmlNode child in speechGenerationNode.ChildNodes )
					{
						if ( child.Name.Equals( "DialoguePath", StringComparison.InvariantCultureIgnoreCase ) )
						{
							DialoguePaths.Add( child.InnerText );
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the platform list with the Platform children in document order. It then picks
		/// the current platform from them, which throws if there are no Platform children.
		/// </summary>
		private void ParsePlatformSettings( XmlNode node )
		{
			this.m_platformSettings = new ArrayList();

			foreach ( XmlNode child in node )
			{
				if ( child.Name == "Platform" )
				{
					this.m_platformSettings.Add( ParsePlatformSetting( child ) );
				}
			}

			this.m_currentPlatform = getDefaultPlatform();
		}

	  /// <summary>
	  /// Returns the first platform with BuildEnabled set, and falls back to the first platform
	  /// when none is enabled. For example, platforms [A (disabled), B (enabled), C (enabled)] give
	  /// B, and [A, B] both disabled give A.
	  /// </summary>
	  public PlatformSetting getDefaultPlatform()
	  {
		PlatformSetting platformSetting = (PlatformSetting) this.m_platformSettings[ 0 ];
		foreach ( PlatformSetting setting in this.m_platformSettings )
		{
		  if ( setting.BuildEnabled )
		  {
			platformSetting = setting;
			break;
				  }
		}
		return platformSetting ;
	  }

	  /// <summary>
	  /// Keeps the raw Plugin nodes in document order for later interpretation.
	  /// </summary>
	  private void ParseRavePlugins( XmlNode node )
		{
			this.m_ravePlugins = node.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "Plugin").ToArray();
		}

		/// <summary>
		/// Wave attributes keep document order. A repeated PresetPath keeps the last value, and
		/// other child names are ignored.
		/// </summary>
		private void ParseWaveAttributes( XmlNode node )
		{
			List<String> waveAttributes = new List<string>();
	  
			foreach ( XmlNode attributeNode in node.ChildNodes )
			{
				switch ( attributeNode.Name )
				{
					case "WaveAttribute":
						waveAttributes.Add( attributeNode.InnerText );
						break;

				  case "PresetPath":
						try
						{
							this.m_presetPath = attributeNode.InnerText;
				  }
						catch ( Exception e )
						{
							Debug.WriteLine( e.Message );
					  
						}
						break;
				}
			}

			this.m_waveAttributes = waveAttributes.ToArray();
		}

		/// <summary>
		/// Recreated on each section. Only WaveAttribute children are kept, in document order.
		/// </summary>
		private void ParseWaveSlotAttributes( XmlNode node )
		{
			this.m_waveSlotAttributes = new List< String >();

			foreach ( XmlNode attributeNode in node.ChildNodes )
			{
				switch ( attributeNode.Name )
				{
					case "WaveAttribute":
						this.m_waveSlotAttributes.Add( attributeNode.InnerText );
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// Only Skip children are kept. WaveRefsToSkip returns null when the file has no WaveRefs
		/// section.
		/// </summary>
		private void ParseWaveRefs( XmlNode node )
		{
			this.m_waveRefsToSkip = new List<string>();
			foreach ( XmlNode childNode in node.ChildNodes )
			{
				if ( childNode.Name == "Skip" )
				{
					this.m_waveRefsToSkip.Add( childNode.InnerText );
				}
			}
		}

		/// <summary>
		/// Every child is used whatever its name and must carry a platform attribute. A second
		/// child with the same platform value makes Dictionary.Add throw an ArgumentException.
		/// </summary>
		private void ParseWaveSlotSettings( XmlNode node )
		{
			this.m_staticWaveSlotSettings = new Dictionary<String, String>();

			foreach ( XmlNode childNode in node.ChildNodes )
			{
				this.m_staticWaveSlotSettings.Add( childNode.Attributes[ "platform" ].Value, childNode.InnerText );
			}
		}

		/// <summary>
		/// Each direct child defines one group, and a child with no children yields an empty group.
		/// Groups and their items keep document order.
		/// </summary>
		private void ParseWavePackGroupsSettings( XmlNode node )
		{
			WavePackGroups = new List< IList< String > >();

			foreach ( XmlNode child in node.ChildNodes )
			{
				List< String > waveItemsList = new List<string>();
				WavePackGroups.Add( waveItemsList );
				waveItemsList.AddRange( child.ChildNodes.Cast<XmlNode>().Select(itemNode => itemNode.InnerText));
			}
		}

		/// <summary>
		/// Only children that have both Development and Release attributes become entries; others
		/// are skipped. A repeated Development value makes Dictionary.Add throw an
		/// ArgumentException.
		/// </summary>
		private void ParseMasteredCutsceneLocations( XmlNode node )
		{
			MasteredCutsceneLocations = new Dictionary<string, string>();
			foreach ( XmlNode child in node.ChildNodes )
			{
				if ( child.Attributes[ "Development" ] == null || child.Attributes[ "Release" ] == null )
				{
				}
				else
				{
					string devLocation = child.Attributes[ "Development" ].Value;
					string releaseLocation = child.Attributes[ "Release" ].Value;

					if ( devLocation != null && releaseLocation != null )
					{
						this.MasteredCutsceneLocations.Add( devLocation, releaseLocation );
					}
				}
			}
		}

		/// <summary>
		/// Replaces the list set up by the constructor. Every child's text is added whatever its
		/// element name.
		/// </summary>
		private void ParseMutedSoloEnabledObjectTypes( XmlNode node )
		{
			this.MuteSoloEnabledObjectTypes = new List<string>();
			foreach ( XmlNode child in node.ChildNodes )
			{
				this.MuteSoloEnabledObjectTypes.Add( child.InnerText );
			}
		}

		/// <summary>
		/// Replaces the list set up by the constructor. Every child's text is added in document
		/// order, whatever its element name.
		/// </summary>
		private void ParseAlphabeticalSortHierarchyTypes( XmlNode node )
		{
			this.AlphabeticalSortHierarchyTypes = new List<string>();
			foreach ( XmlNode child in node.ChildNodes )
			{
				this.AlphabeticalSortHierarchyTypes.Add( child.InnerText );
			}
		}
		#endregion
	}
}
