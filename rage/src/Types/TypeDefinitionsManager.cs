// Type definitions files, as TypeDefinitionsManager.Load reads them (the same files the
// metadata compiler takes as its schema):
//
//   <TypeDefinitions version="N">
//     <TypeDefinition name="Sound">
//       <Field name="Volume" type="s16" units="decibels"/>
//     </TypeDefinition>
//     <TypeDefinition name="SimpleSound" inheritsFrom="Sound">
//       <Field name="Envelope">                      a Field holding Fields is a composite field
//         <Field name="Attack" type="u16" units="milliseconds"/>
//       </Field>
//     </TypeDefinition>
//   </TypeDefinitions>
//
// units is a rage.Fields.Units member without its leading c, in any case (decibels, db,
// semitones, ratio, seconds, milliseconds, percent); a Field without units has Units.cNone.
// inheritsFrom names a type of any file the same manager has loaded, before or after.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using rage.Fields;

namespace rage.Types
{
	/// <summary>
	/// A type of objects: its own fields in file order, and the type it inherits the rest from
	/// (null when none, or when no loaded file defines it).
	/// </summary>
	public interface ITypeDefinition
	{
		IEnumerable<ICommonFieldDefinition> AllFields { get; }
		ITypeDefinition InheritsFrom { get; }
	}

	internal class TypeDefinition : ITypeDefinition
	{
		public TypeDefinition( string name, IList<ICommonFieldDefinition> fields )
		{
			Name = name;
			AllFields = fields;
		}

		public string Name { get; private set; }
		public IEnumerable<ICommonFieldDefinition> AllFields { get; private set; }
		public ITypeDefinition InheritsFrom { get; set; }
		public string InheritsFromName { get; set; }
	}

	/// <summary>
	/// The type definitions of the files loaded into it, looked up by type name (ignoring case).
	/// A type defined again by a later file replaces the earlier one.
	/// </summary>
	public class TypeDefinitionsManager
	{
		private readonly Dictionary<string, TypeDefinition> m_typeDefinitions = new Dictionary<string, TypeDefinition>( StringComparer.OrdinalIgnoreCase );

		public void Load( string path )
		{
			foreach ( XElement typeElement in XDocument.Load( path ).Root.Elements( "TypeDefinition" ) )
			{
				TypeDefinition typeDefinition = new TypeDefinition( (string)typeElement.Attribute( "name" ), ReadFields( typeElement ) );
				typeDefinition.InheritsFromName = (string)typeElement.Attribute( "inheritsFrom" );
				m_typeDefinitions[ typeDefinition.Name ] = typeDefinition;
			}

			// Bases are looked up again after every file, so a type may inherit from a type of a
			// file loaded after its own.
			foreach ( TypeDefinition typeDefinition in m_typeDefinitions.Values )
			{
				typeDefinition.InheritsFrom = typeDefinition.InheritsFromName == null ? null : FindTypeDefinition( typeDefinition.InheritsFromName );
			}
		}

		public ITypeDefinition FindTypeDefinition( string typeName )
		{
			TypeDefinition typeDefinition;
			return m_typeDefinitions.TryGetValue( typeName, out typeDefinition ) ? typeDefinition : null;
		}

		private static IList<ICommonFieldDefinition> ReadFields( XElement parent )
		{
			List<ICommonFieldDefinition> fields = new List<ICommonFieldDefinition>();
			foreach ( XElement fieldElement in parent.Elements( "Field" ) )
			{
				string name = (string)fieldElement.Attribute( "name" );
				string unitsText = (string)fieldElement.Attribute( "units" );
				Units unit = unitsText == null ? Units.cNone : (Units)Enum.Parse( typeof( Units ), "c" + unitsText, true );

				if ( fieldElement.Elements( "Field" ).Any() )
				{
					fields.Add( new CompositeFieldDefinition( name, unit, ReadFields( fieldElement ) ) );
				}
				else
				{
					fields.Add( new FieldDefinition( name, unit ) );
				}
			}
			return fields;
		}
	}
}
