/*
 * Builds an episode description from an XML node: it takes the name attribute and seeds the
 * allowed references with that name and "Base". Each MetadataFile child gets its {EpisodeName}
 * placeholders filled in before it is parsed. Reference entries under References add further
 * allowed names.
 */
using System.Collections.Generic;
using System.Xml;

namespace rage
{
    public class audEpisode
    {
        public string Name;
        public List<audMetadataFile> MetadataFiles;
        public List<string> AllowedReferences;

        public audEpisode(XmlNode node)
        {
            if (node.Attributes != null && node.Attributes["name"] != null)
                Name = node.Attributes["name"].Value;

            // Without a name attribute, Name stays null and null is added here.
            AllowedReferences = new List<string>(){Name,"Base"};

            MetadataFiles = new List<audMetadataFile>();

            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "MetadataFile":
                        // This rewrites the caller's XML node in place, and it must run first so
                        // audMetadataFile reads the substituted text.
                        childNode.InnerXml = childNode.InnerXml.Replace("{EpisodeName}", Name);
                        MetadataFiles.Add(new audMetadataFile(childNode,Name));
                        break;
                    case "References":
                        foreach (XmlNode referenceNode in childNode.ChildNodes)
                        {
                            if (referenceNode.Name == "Reference")
                                AllowedReferences.Add(referenceNode.InnerText);
                        }
                        break;
                }
            }
        }
    }
}
