using System;
using System.Diagnostics;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Represents an audibility option that can be assigned to dialogue.
    /// </summary>
    [DebuggerDisplay("{_name}")]
    public sealed class DialogueAudibility : ModelBase
    {
        #region Members
        /// <summary>
        /// Private field for the <see cref="ExportIndex"/> property.
        /// </summary>
        private int _exportIndex;

        /// <summary>
        /// Private field for the <see cref="ExportString"/> property.
        /// </summary>
        private string _exportString;

        /// <summary>
        /// Private field for the <see cref="Name"/> property.
        /// </summary>
        private string _name;

        /// <summary>
        /// Private field for the <see cref="Id"/> property.
        /// </summary>
        private Guid _id;
        #endregion Members

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DialogueAudibility"/> class.
        /// </summary>
        /// <param name="id">
        /// The new dialogue audibility id.
        /// </param>
        /// <param name="name">
        /// The new dialogue audibility name.
        /// </param>
        /// <param name="exportIndex">
        /// The new export value index.
        /// </param>
        /// <param name="exportString">
        /// The new export string that will be displayed in the columns.
        /// </param>
        public DialogueAudibility(Guid id, string name, int exportIndex, string exportString)
            : base()
        {
            // Values are stored directly and bypass SetProperty.
            _id = id;
            _name = name;
            _exportIndex = exportIndex;
            _exportString = exportString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogueAudibility"/> class.
        /// </summary>
        /// <param name="reader">
        /// The xml reader that is used to deserialise this model.
        /// </param>
        public DialogueAudibility(XmlReader reader)
            : base()
        {
            // A null reader throws, whereas Serialise silently ignores a null writer.
            if (reader == null)
            {
                throw new SmartArgumentNullException(() => reader);
            }

            // -1 is kept when the ExportIndex element is absent, when its value attribute is
            // missing or not an integer, or when the whole element is empty.
            _exportIndex = -1;
            this.Deserialise(reader);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the export index for this item when the asset configuration
        /// is being exported as a select style.
        /// </summary>
        public int ExportIndex
        {
            get
            {
                return _exportIndex;
            }
            set
            {
                this.SetProperty(ref _exportIndex, value, "ExportIndex");
            }
        }

        /// <summary>
        /// Gets or sets the export string this item when the asset configuration
        /// is being exported as a tree style.
        /// </summary>
        public string ExportString
        {
            get
            {
                return _exportString;
            }
            set
            {
                this.SetProperty(ref _exportString, value, "ExportString");
            }
        }

        /// <summary>
        /// Gets or sets the display name for this dialogue audibility.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this.SetProperty(ref _name, value, "Name");
            }
        }

        /// <summary>
        /// Gets the unique identifier for this dialogue audibility.
        /// </summary>
        public Guid Id
        {
            // There is no setter. The id is fixed by the constructor or read from XML.
            get
            {
                return _id;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Performs a deep clone of this model.
        /// </summary>
        /// <returns>
        /// A deep copy of this object.
        /// </returns>
        public override object DeepClone()
        {
            // Cloning is not supported, so every DeepClone call on this type throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serialises this model to the specified writer.
        /// </summary>
        /// <param name="writer">
        /// The writer that should be used.
        /// </param>
        public void Serialise(XmlWriter writer)
        {
            // A null writer writes nothing and raises no error.
            if (writer == null)
            {
                return;
            }

            // Only child elements are written; the caller writes the enclosing element that
            // Deserialise opens with ReadStartElement. Each name must match a name Deserialise
            // compares against.
            writer.WriteElementString("Name", _name);
            // The "D" form matches TryParseExact on read, so the id survives a save and reload.
            writer.WriteElementString("Id", _id.ToString("D"));
            writer.WriteStartElement("ExportIndex");
            // Written as an attribute, not as content, because Deserialise reads it with
            // GetAttribute.
            writer.WriteAttributeString("value", _exportIndex.ToStringInvariant());
            writer.WriteEndElement();
            writer.WriteElementString("ExportString", _exportString);
        }

        /// <summary>
        /// Deserialise this model from the given xml reader.
        /// </summary>
        /// <param name="reader">
        /// The reader that contains the serialised form of this model.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // For an empty element, the name and export string stay null, the id stays empty and
            // the index stays -1.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // Names are compared ordinally and case-sensitively. Any other element is passed
                // over by the Skip at the end of the loop.
                if (String.Equals("Name", reader.Name))
                {
                    _name = reader.ReadElementContentAsString();
                    continue;
                }
                else if (String.Equals("Id", reader.Name))
                {
                    Guid id;
                    // Anything not in the hyphenated "D" form becomes Guid.Empty.
                    if (!Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out id))
                    {
                        _id = Guid.Empty;
                    }
                    else
                    {
                        _id = id;
                    }
                    continue;
                }
                else if (String.Equals("ExportIndex", reader.Name))
                {
                    // TryParse writes 0 on failure, so -1 has to be restored explicitly.
                    if (!int.TryParse(reader.GetAttribute("value"), out _exportIndex))
                    {
                        _exportIndex = -1;
                    }
                }
                else if (String.Equals("ExportString", reader.Name))
                {
                    _exportString = reader.ReadElementContentAsString();
                    continue;
                }

                reader.Skip();
            }

            // The end tag is consumed only when present.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion Methods
    } // LORVIVIO.Text.Model.DialogueAudibility {Class}
} // LORVIVIO.Text.Model {Namespace}
