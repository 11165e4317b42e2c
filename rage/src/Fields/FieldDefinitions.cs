using System.Collections.Generic;
using rage.Types;

namespace rage.Fields
{
	/// <summary>
	/// The unit a field's value is kept in; the units attribute of a Field names it without the
	/// leading c (see TypeDefinitionsManager), and a field without one has cNone.
	/// </summary>
	public enum Units
	{
		cNone,
		/// <summary>Hundredths of a decibel.</summary>
		cDecibels,
		cDb,
		/// <summary>Hundredths of a semitone.</summary>
		cSemitones,
		/// <summary>Hundredths.</summary>
		cRatio,
		cSeconds,
		cMilliseconds,
		cPercent,
	}

	/// <summary>
	/// A field of a type definition.
	/// </summary>
	public interface ICommonFieldDefinition
	{
		string Name { get; }
		Units Unit { get; }
	}

	/// <summary>
	/// A field made of fields; TypeDefinition describes them as a type of their own, named as the
	/// field, that inherits from nothing.
	/// </summary>
	public interface ICompositeFieldDefinition : ICommonFieldDefinition
	{
		ITypeDefinition TypeDefinition { get; }
		IEnumerable<ICommonFieldDefinition> AllFields { get; }
	}

	internal class FieldDefinition : ICommonFieldDefinition
	{
		public FieldDefinition( string name, Units unit )
		{
			Name = name;
			Unit = unit;
		}

		public string Name { get; private set; }
		public Units Unit { get; private set; }
	}

	internal class CompositeFieldDefinition : FieldDefinition, ICompositeFieldDefinition
	{
		public CompositeFieldDefinition( string name, Units unit, IList<ICommonFieldDefinition> fields )
			: base( name, unit )
		{
			TypeDefinition = new TypeDefinition( name, fields );
		}

		public ITypeDefinition TypeDefinition { get; private set; }

		public IEnumerable<ICommonFieldDefinition> AllFields
		{
			get { return TypeDefinition.AllFields; }
		}
	}
}
