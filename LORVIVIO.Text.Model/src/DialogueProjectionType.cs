using System;
using System.Diagnostics;
using System.Xml;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// The data container for all information regarding the projection types as defined in the
    /// text mission editor configuration file.
    /// </summary>
    [DebuggerDisplay("{_name}")]
    public sealed class DialogueProjectionType : ModelBase
    {
        #region Fields
        /// <summary>
        /// The identifier that identifies the default audio type when there is no subtitle
        /// override specified.
        /// </summary>
        private Guid _defaultAudioType;

        /// <summary>
        /// The export string for this projection type.
        /// </summary>
        private string _exportString;

        /// <summary>
        /// A simple string holding the name of this projection type.
        /// </summary>
        private string _name;

        /// <summary>
        /// A unique identifier for this type. No type object can have the same id.
        /// </summary>
        private Guid _id;

        /// <summary>
        /// The post fix that is added to the end of the subtitle type depending on what the
        /// default audio type for the projection type is specified.
        /// </summary>
        private string _subtitlePostfix;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="DialogueProjectionType"/> class.
        /// </summary>
        /// <param name="reader">
        /// A xml reader to deserialise a projection type from.
        /// </param>
        public DialogueProjectionType(XmlReader reader)
        {
            // A null reader throws here, whereas Serialise silently ignores a null writer.
            if (reader == null)
            {
                throw new SmartArgumentNullException(() => reader);
            }

            // This is the only constructor, so every instance is read from XML. The reader must be
            // at the wrapping element, and Deserialise consumes it through its end tag.
            Deserialise(reader);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the unique audio type identifier to use when no subtitle override is
        /// specified.
        /// </summary>
        public Guid DefaultAudioType
        {
            get { return _defaultAudioType; }
            set { SetProperty(ref _defaultAudioType, value); }
        }

        /// <summary>
        /// Gets or sets the value of the export string.
        /// </summary>
        public string ExportString
        {
            get { return _exportString; }
            set { SetProperty(ref _exportString, value); }
        }

        /// <summary>
        /// Gets the unique identifier of this type.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets or sets the name of this projection type.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Gets or sets the value of the subtitle post fix.
        /// </summary>
        public string SubtitlePostfix
        {
            get { return _subtitlePostfix; }
            set { SetProperty(ref _subtitlePostfix, value); }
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
        /// Serialises this projection type object to the specified xml writer.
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

            // Only the child elements are written. The caller writes the enclosing element, and
            // these names must match the ones Deserialise compares against.
            writer.WriteElementString("Name", _name);
            writer.WriteElementString("Id", _id.ToString("D"));
            writer.WriteElementString("ExportString", _exportString);
            // DefaultAudioType uses the same "D" form as Id so that it parses again with
            // TryParseExact.
            writer.WriteElementString("DefaultAudioType", _defaultAudioType.ToString("D"));
            writer.WriteElementString("SubtitlePostfix", _subtitlePostfix);
        }

        /// <summary>
        /// Deserialises the data for this projection type object from the specified xml reader.
        /// </summary>
        /// <param name="reader">
        /// The xml reader to deserialise data from.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element leaves every string null and both Guids as Guid.Empty.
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
                    // Text not in the hyphenated "D" form leaves Id as Guid.Empty rather than
                    // throwing.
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
                else if (string.Equals("ExportString", reader.Name))
                {
                    _exportString = reader.ReadElementContentAsString();
                    continue;
                }
                else if (string.Equals("DefaultAudioType", reader.Name))
                {
                    Guid id;
                    // A malformed value, like an absent element, leaves DefaultAudioType as
                    // Guid.Empty.
                    if (Guid.TryParseExact(reader.ReadElementContentAsString(), "D", out id))
                    {
                        _defaultAudioType = id;
                    }
                    else
                    {
                        _defaultAudioType = Guid.Empty;
                    }
                    continue;
                }
                else if (string.Equals("SubtitlePostfix", reader.Name))
                {
                    _subtitlePostfix = reader.ReadElementContentAsString();
                    continue;
                }

                // Runs for the elements not read above. It passes over an unmatched element
                // whole, so unknown children are ignored.
                reader.Skip();
            }

            // Consumes the wrapping end tag, leaving the caller's reader after this projection
            // type.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion
    }
}
