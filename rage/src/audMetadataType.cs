using System.Collections.Generic;
using System.Xml;

namespace rage
{
	/// <summary>
	/// A MetadataType element: a metadata type and the files of type definitions its objects are
	/// described by (rage.Types.TypeDefinitionsManager reads them):
	/// &lt;MetadataType&gt;&lt;Type&gt;SOUNDS&lt;/Type&gt;
	///   &lt;ObjectDefinition&gt;&lt;DefinitionsFile&gt;Definitions/Sounds.xml&lt;/DefinitionsFile&gt;&lt;/ObjectDefinition&gt;...&lt;/MetadataType&gt;
	/// Object definitions keep their file order.
	/// </summary>
	public class audMetadataType
	{
		public audMetadataType( XmlNode node )
		{
			ObjectDefinitions = new List<audObjectDefinition>();
			foreach ( XmlNode child in node.ChildNodes )
			{
				switch ( child.Name )
				{
					case "Type":
						Type = child.InnerText;
						break;

					case "ObjectDefinition":
						ObjectDefinitions.Add( new audObjectDefinition( child ) );
						break;

					default:
						break;
				}
			}
		}

		public string Type { get; private set; }
		public List<audObjectDefinition> ObjectDefinitions { get; private set; }
	}

	/// <summary>
	/// An ObjectDefinition element of a MetadataType; DefinitionsFile is the text of its
	/// DefinitionsFile child, null when there is none.
	/// </summary>
	public class audObjectDefinition
	{
		public audObjectDefinition( XmlNode node )
		{
			XmlNode definitionsFile = node.SelectSingleNode( "DefinitionsFile" );
			if ( definitionsFile != null )
			{
				DefinitionsFile = definitionsFile.InnerText;
			}
		}

		public string DefinitionsFile { get; private set; }
	}
}
