/*
 * Describes a bug template kept as XML and loads it either from a file or from an XmlNode. Both
 * loaders deserialize with XmlSerializer, whose root element must be named BugTemplate. They then
 * apply the same normalisation, so callers get non-null CC and tag arrays and an estimate that is
 * either 0 or at least 1.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WaveImportLib
{
    [Serializable]
    public class BugTemplate
    {
        [XmlElement("Owner")]
        public string Owner { get; set; }
        [XmlElement("QaOwner")]
        public string QaOwner { get; set; }
        [XmlElement("Reviewer")]
        public string Reviewer { get; set; }
        /// <summary>
        /// Each tag is its own repeated Tag element with no wrapping element; CCUser works the same
        /// way.
        /// </summary>
        [XmlElement("Tag")]
        public string[] Tags { get; set; }
        [XmlElement("Summary")]
        public string Summary { get; set; }
        [XmlElement("Description")]
        public string Description { get; set; }
        [XmlElement("MissionId")]
        public string MissionId { get; set; }
        [XmlElement("CCUser")]
        public string[] CcList { get; set; }
        [XmlElement("BugPriority")]
        public string BugPriority { get; set; }
        [XmlElement("EstimatedTime")]
        public float EstimatedTime { get; set; }
        [XmlElement("Workflow")]
        public string Workflow { get; set; }
		[XmlElement("State")]
		public string State { get; set; }

        public static BugTemplate Deserialize(string templateFile)
        {
            BugTemplate bugTemplate = new BugTemplate();

            // A missing file throws instead of returning an empty template.
            if (File.Exists(templateFile))
            {
                using (Stream templateFileStream = File.Open(templateFile, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(bugTemplate.GetType());
                    bugTemplate = (BugTemplate)xmlSerializer.Deserialize(templateFileStream);
                }
            }
            else
            {
                throw new Exception("Bug template not found.");
            }

            if (bugTemplate.CcList == null)
            {
                bugTemplate.CcList = new string[0];
            }

            if (bugTemplate.Tags == null)
            {
                bugTemplate.Tags = new string[0];
            }

            // Example: an estimate of 0.5 becomes 0, while 1.5 stays as it is.
            if (bugTemplate.EstimatedTime < 1)
            {
                bugTemplate.EstimatedTime = 0;
            }

            return bugTemplate;
        }

        public static BugTemplate Deserialize(XmlNode node)
        {
            BugTemplate bugTemplate = new BugTemplate();

            using (Stream nodeStream = new MemoryStream())
            {
                // The node's outer XML is written into a memory stream, which is rewound to
                // position 0 so the serializer reads from the start rather than from the end of
                // the written text.
                StreamWriter streamWriter = new StreamWriter(nodeStream);
                streamWriter.Write(node.OuterXml);
                streamWriter.Flush();
                nodeStream.Position = 0;

                XmlSerializer xmlSerializer = new XmlSerializer(bugTemplate.GetType());
                bugTemplate = (BugTemplate)xmlSerializer.Deserialize(nodeStream);
            }

            if (bugTemplate.CcList == null)
            {
                bugTemplate.CcList = new string[0];
            }

            if (bugTemplate.Tags == null)
            {
                bugTemplate.Tags = new string[0];
            }

            if (bugTemplate.EstimatedTime < 1)
            {
                bugTemplate.EstimatedTime = 0;
            }

            return bugTemplate;
        }
    }
}
