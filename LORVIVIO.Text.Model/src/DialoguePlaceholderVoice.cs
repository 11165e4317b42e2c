using System;
using System.Diagnostics;
using System.Xml;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// The data container for all information regarding placeholder voices as defined in the
    /// text mission editor configuration file.
    /// </summary>
    [DebuggerDisplay("{_name}")]
    public sealed class DialoguePlaceholderVoice : ModelBase
    {
        #region Fields
        /// <summary>
        /// A simple string holding the name of the voice placeholder.
        /// </summary>
        private string _name;

        /// <summary>
        /// A unique identifier for this voice placeholder. No voice object can have the same id.
        /// </summary>
        private Guid _id;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="DialoguePlaceholderVoice"/> class.
        /// </summary>
        /// <param name="id">
        /// A unique id to assign to the new voice object.
        /// </param>
        /// <param name="name">
        /// The name of the new voice object.
        /// </param>
        public DialoguePlaceholderVoice(Guid id, string name)
        {
            _id = id;
            _name = name;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DialoguePlaceholderVoice"/> class.
        /// </summary>
        /// <param name="reader">
        /// A xml reader to deserialise a voice placeholder from.
        /// </param>
        public DialoguePlaceholderVoice(XmlReader reader)
        {
            // A null reader throws here, whereas Serialise silently ignores a null writer.
            if (reader == null)
            {
                throw new SmartArgumentNullException(() => reader);
            }

            // The reader must be at this voice's wrapping element. Deserialise consumes it through
            // its end tag.
            Deserialise(reader);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of this voice object.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Gets the unique identifier of this voice object.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Throws a <see cref="NotSupportedException"/> type exception. This object can not be
        /// cloned.
        /// </summary>
        /// <returns>
        /// Nothing. This method does not return anything.
        /// </returns>
        public override object DeepClone()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serialises this placeholder voice object to the specified xml writer.
        /// </summary>
        /// <param name="writer">
        /// The xml writer to serialise data to.
        /// </param>
        public void Serialise(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            // Only the child elements are written. The caller writes the enclosing element that
            // Deserialise expects, and these names must match the ones Deserialise compares
            // against.
            writer.WriteElementString("Name", _name);
            // "D" gives 32 hex digits in 8-4-4-4-12 hyphenated groups, which is the only form
            // TryParseExact accepts when reading back.
            writer.WriteElementString("Id", _id.ToString("D"));
        }

        /// <summary>
        /// Deserialises the data for this voice object from the specified xml reader.
        /// </summary>
        /// <param name="reader">
        /// The xml reader to deserialise data from.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element leaves Name null and Id as Guid.Empty.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            // Children may come in any order. The loop stops at the wrapping end tag or at the end
            // of input.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (string.Equals("Name", reader.Name))
                {
                    _name = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("Id", reader.Name))
                {
                    Guid id;
                    // Text not in the "D" form, such as braces or no hyphens, leaves Id as
                    // Guid.Empty rather than throwing.
                    if (Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out id))
                    {
                        _id = id;
                    }
                    else
                    {
                        _id = Guid.Empty;
                    }
                    continue;
                }

                // Runs for the elements not read above. It passes over an unmatched element
                // whole, so unknown children are ignored.
                reader.Skip();
            }

            // Consumes the wrapping end tag, leaving the caller's reader after this voice.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion
    }
}
