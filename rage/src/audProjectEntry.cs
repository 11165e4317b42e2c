using System.Xml;

namespace rage
{
	/// <summary>
	/// One project of the project list: a Project element of the list's document, whose
	/// depotRoot and projectSettings attributes hold its values. The setters write into the
	/// element, so audProjectList.Save stores them; an attribute not set reads as null.
	/// </summary>
	public class audProjectEntry
	{
		public audProjectEntry( XmlNode node )
		{
			this.Node = node;
		}

		public XmlNode Node { get; private set; }

		public string DepotRoot
		{
			get { return GetAttribute( "depotRoot" ); }
			set { ( (XmlElement)Node ).SetAttribute( "depotRoot", value ); }
		}

		public string ProjectSettings
		{
			get { return GetAttribute( "projectSettings" ); }
			set { ( (XmlElement)Node ).SetAttribute( "projectSettings", value ); }
		}

		private string GetAttribute( string name )
		{
			XmlAttribute attribute = Node.Attributes[ name ];
			return attribute == null ? null : attribute.Value;
		}
	}
}
