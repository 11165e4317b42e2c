/*
 * Reads and writes one wave entry as an XML element. Deserialize checks and parses the attributes
 * that describe the source and built audio, and Serialize writes back whichever values are set.
 * The GenericList base loads child elements, such as Tag entries, as list items. A wave whose name
 * ends in .MID, in any letter case, counts as MIDI and may omit the audio format attributes. A
 * wave with a child Tag named DoNotBuild skips every check beyond its name.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;


namespace GalvoTra
{
    public class Wave : TaggableGenericList<WaveElement>, BankElement
    {
        public string name { get; private set; }
        public uint nameHash { get; private set; }
        public int sourceSize { get; private set; }
        /// <summary>
        /// Nullable values stay null when their attribute is absent and no default applies, and
        /// Serialize then leaves them out.
        /// </summary>
        public uint? sourceSampleRate { get; private set; }
        public uint? bitDepth { get; private set; }
        public uint? numChannels { get; private set; }
        public uint? builtSampleRate { get; private set; }
        public double? integratedLoudness { get; private set; }
        public double? loudnessRange { get; private set; }
        public string builtName { get; private set; }
        public uint? builtSize { get; private set; }
        public bool isMidi { get; private set; }

        /// <summary>
        /// Each presence check comes before its Parse because Attribute returns null for a missing
        /// attribute, and reading Value on that would throw.
        /// </summary>
        protected override void Deserialize(XElement node)
        {
            if (node.Attribute("name") == null)
            {
                throw new Exception("Wave element must have a name");
            }
            name = node.Attribute("name").Value;
            // For example, "Theme.mid" gives true and "Theme.wav" gives false.
            isMidi = name.ToUpper().EndsWith(".MID");

            // The DoNotBuild match is case-sensitive. When the tag is present, every property
            // other than name and isMidi keeps its default, so Serialize later writes nameHash and
            // sourceSize as 0.
            if (!node.Elements("Tag").Any(tag => tag.Attribute("name")?.Value == "DoNotBuild"))
            {
                if (node.Attribute("nameHash") == null)
                {
                    throw new Exception("Wave element must have a nameHash (" + name + ")");
                }
                else if (node.Attribute("nameHash") != null)
                {
                    // uint.Parse throws on text that is not a whole number from 0 to 4294967295.
                    nameHash = uint.Parse(node.Attribute("nameHash").Value);
                }

                if (node.Attribute("sourceSize") == null)
                {
                    throw new Exception("Wave element must have a sourceSize (" + name + ")");
                }
                else if (node.Attribute("sourceSize") != null)
                {
                    sourceSize = int.Parse(node.Attribute("sourceSize").Value);
                }

                // not required for midi files
                if (!isMidi && node.Attribute("sourceSampleRate") == null)
                {
                    throw new Exception("Wave element must have a sourceSampleRate (" + name + ")");
                }
                else if (node.Attribute("sourceSampleRate") != null)
                {
                    sourceSampleRate = uint.Parse(node.Attribute("sourceSampleRate").Value);
                }

                // Non-MIDI waves without bitDepth default to 16, while MIDI waves without it stay
                // null and the attribute is not written back.
                if (!isMidi && node.Attribute("bitDepth") == null)
                {
                    bitDepth = 16;
                }
                else if (node.Attribute("bitDepth") != null)
                {
                    bitDepth = uint.Parse(node.Attribute("bitDepth").Value);
                }

                // Same pattern: a missing channel count means 1 for non-MIDI waves.
                if (!isMidi && node.Attribute("numChannels") == null)
                {
                    numChannels = 1;
                }
                else if (node.Attribute("numChannels") != null)
                {
                    numChannels = uint.Parse(node.Attribute("numChannels").Value);
                }

                if (!isMidi && node.Attribute("builtSampleRate") == null)
                {
                    throw new Exception("Wave element must have a builtSampleRate (" + name + ")");
                }
                else if (node.Attribute("builtSampleRate") != null)
                {
                    builtSampleRate = uint.Parse(node.Attribute("builtSampleRate").Value);
                }

                if (node.Attribute("integratedLoudness") != null)
                {
                    // Parsed here, and written by Serialize, with the current culture's number
                    // format.
                    integratedLoudness = double.Parse(node.Attribute("integratedLoudness").Value);
                }

                if (node.Attribute("loudnessRange") != null)
                {
                    loudnessRange = double.Parse(node.Attribute("loudnessRange").Value);
                }

                // builtName is required even for MIDI waves, while builtSize is optional.
                if (node.Attribute("builtName") == null)
                {
                    throw new Exception("Wave element must have a builtName (" + name + ")");
                }
                else if (node.Attribute("builtName") != null)
                {
                    builtName = node.Attribute("builtName").Value;
                }

                if (node.Attribute("builtSize") != null)
                {
                    builtSize = uint.Parse(node.Attribute("builtSize").Value);
                }
            }
        }
        protected override void Serialize(XmlWriter writer)
        {
            // nameHash, sourceSize and builtName are written unconditionally, even for DoNotBuild
            // waves where they were never read.
            writer.WriteAttributeString("name", name);
            writer.WriteAttributeString("nameHash", nameHash.ToString());
            writer.WriteAttributeString("sourceSize", sourceSize.ToString());
            if (sourceSampleRate != null)
            {
                writer.WriteAttributeString("sourceSampleRate", sourceSampleRate.ToString());
            }
            if (bitDepth != null)
            {
                writer.WriteAttributeString("bitDepth", bitDepth.ToString());
            }
            if (numChannels != null)
            {
                writer.WriteAttributeString("numChannels", numChannels.ToString());
            }
            if (builtSampleRate != null)
            {
                writer.WriteAttributeString("builtSampleRate", builtSampleRate.ToString());
            }
            if (integratedLoudness != null)
            {
                writer.WriteAttributeString("integratedLoudness", integratedLoudness.ToString());
            }
            if (loudnessRange != null)
            {
                writer.WriteAttributeString("loudnessRange", loudnessRange.ToString());
            }
            writer.WriteAttributeString("builtName", builtName);
            if (builtSize != null)
            {
                writer.WriteAttributeString("builtSize", builtSize.ToString());
            }
        }
    }
}
