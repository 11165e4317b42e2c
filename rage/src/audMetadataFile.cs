using System.Xml;

namespace rage
{
	/// <summary>
	/// A MetadataFile element: the objects of one metadata type kept under DataPath and compiled
	/// into OutputFile. Each value is the text of the child element of the same name:
	/// &lt;MetadataFile&gt;&lt;Type&gt;SOUNDS&lt;/Type&gt;&lt;DataPath&gt;Sounds&lt;/DataPath&gt;&lt;OutputFile&gt;sounds.dat&lt;/OutputFile&gt;&lt;/MetadataFile&gt;
	/// An element the file leaves out gives null.
	/// </summary>
	public class audMetadataFile
	{
		public audMetadataFile( XmlNode node )
		{
			foreach ( XmlNode child in node.ChildNodes )
			{
				switch ( child.Name )
				{
					case "Type":
						Type = child.InnerText;
						break;

					case "DataPath":
						DataPath = child.InnerText;
						break;

					case "OutputFile":
						OutputFile = child.InnerText;
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// A metadata file of an episode; audEpisode has already put the episode name in place of
		/// {EpisodeName} in the element, so the name is not kept.
		/// </summary>
		public audMetadataFile( XmlNode node, string episodeName ) : this( node )
		{
		}

		public string Type { get; private set; }
		public string DataPath { get; private set; }
		public string OutputFile { get; private set; }
	}
}
