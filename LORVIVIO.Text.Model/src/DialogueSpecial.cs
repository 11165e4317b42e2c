using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// The data container for all information regarding special subtitle animation types as
    /// defined in the text mission editor configuration file.
    /// </summary>
    [DebuggerDisplay("{_name}")]
    public sealed class DialogueSpecial : ModelBase
    {
        #region Fields
        /// <summary>
        /// Overrides for the animation options set on a CSV file level to do with whether a line
        /// should play a headset animation or not.
        /// </summary>
        private DialogueSpecialFlags _flags;

        /// <summary>
        /// A unique identifier for this type. No type object can have the same id.
        /// </summary>
        private Guid _id;

        /// <summary>
        /// A simple string holding the name of this special subtitle type.
        /// </summary>
        private string _name;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="DialogueSpecial"/> class.
        /// </summary>
        /// <param name="id">
        /// A unique id to assign to the new special subtitle type.
        /// </param>
        /// <param name="name">
        /// The name of the new special subtitle type.
        /// </param>
        public DialogueSpecial(Guid id, string name)
        {
            // Flags start at zero for an instance built this way.
            _id = id;
            _name = name;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogueSpecial"/> class.
        /// </summary>
        /// <param name="reader">
        /// A xml reader to deserialise a special subtitle type from.
        /// </param>
        public DialogueSpecial(XmlReader reader)
        {
            // A null reader throws here, whereas Serialise silently ignores a null writer.
            if (reader == null)
            {
                throw new SmartArgumentNullException(() => reader);
            }

            // The reader must be at the wrapping element. Deserialise consumes it through its end
            // tag.
            Deserialise(reader);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the flags for overriding the default headset animations
        /// </summary>
        public DialogueSpecialFlags Flags
        {
            get { return _flags; }
            set { SetProperty(ref _flags, value); }
        }

        /// <summary>
        /// Gets the unique identifier for this special subtitle type.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the flags property specifies that the special
        /// animation type should play a headset animation.
        /// </summary>
        public bool HasHeadsetFlag
        {
            // True only when every bit of Headset is set in _flags.
            get { return _flags.HasFlag(DialogueSpecialFlags.Headset); }
            set
            {
                // Only the Headset bit changes. Other flags are kept.
                if (value)
                {
                    Flags = _flags | DialogueSpecialFlags.Headset;
                }
                else
                {
                    Flags = _flags & ~DialogueSpecialFlags.Headset;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the flags property specifies that the special
        /// animation type should play a pad speaker animation.
        /// </summary>
        public bool HasPadSpeakerFlag
        {
            // True only when every bit of PadSpeaker is set in _flags.
            get { return _flags.HasFlag(DialogueSpecialFlags.PadSpeaker); }
            set
            {
                // Only the PadSpeaker bit changes. Other flags are kept.
                if (value)
                {
                    Flags = _flags | DialogueSpecialFlags.PadSpeaker;
                }
                else
                {
                    Flags = _flags & ~DialogueSpecialFlags.PadSpeaker;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of this special subtitle type.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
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
        /// Serialises this special subtitle type object to the specified xml writer.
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

            // Flags are written as member names joined by "|". For example, with Headset and
            // PadSpeaker both set the text holds both names, in the order Enum.GetValues returns
            // them.
            List<string> parts = new List<string>();

            foreach (DialogueSpecialFlags flag in Enum.GetValues(typeof(DialogueSpecialFlags)))
            {
                // A member is written when all of its bits are set, so combined members and any
                // zero-valued member also match.
                if ((_flags & flag) == flag)
                {
                    parts.Add(flag.ToString());
                }
            }

            // With no matching member the Flags element is omitted, and reading back leaves the
            // flags at zero.
            if (parts.Count > 0)
            {
                writer.WriteElementString("Flags", String.Join("|", parts));
            }
        }

        /// <summary>
        /// Deserialises the data for this special subtitle type object from the specified xml
        /// reader.
        /// </summary>
        /// <param name="reader">
        /// The xml reader to deserialise data from.
        /// </param>
        private void Deserialise(XmlReader reader)
        {
            // A self-closing element leaves Name null, Id as Guid.Empty and the flags at zero.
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
                else if (string.Equals("Flags", reader.Name))
                {
                    // Empty pieces from "||" or a trailing "|" are dropped.
                    string[] parts = reader.ReadElementContentAsString().Split(
                        new[] { '|' },
                        StringSplitOptions.RemoveEmptyEntries);

                    foreach (string part in parts)
                    {
                        DialogueSpecialFlags flag;
                        // This overload is case-sensitive and also accepts numeric text. Names it
                        // cannot parse are ignored rather than failing the load.
                        if (Enum.TryParse(part, out flag))
                        {
                            // Bits are ORed in, so repeated names or several Flags elements only
                            // add bits and never clear any.
                            _flags |= flag;
                        }
                    }
                    continue;
                }

                // Runs for the elements not read above. It passes over an unmatched element
                // whole, so unknown children are ignored.
                reader.Skip();
            }

            // Consumes the wrapping end tag, leaving the caller's reader after this special type.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }
        #endregion
    }
}
