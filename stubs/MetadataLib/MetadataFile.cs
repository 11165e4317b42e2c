// Stand-in for MetadataLib.MetadataFile (maker's metadata library, not available): reads the .dat
// that the MetadataCompiler stand-in (stubs/MetadataCompiler/Program.cs) writes, in this layout:
//
//   Every integer is unsigned 32 bits, big-endian when compiled for a big-endian platform, else
//   little-endian.
//     u32 version       version attribute of the type definitions (schema) compiled with
//     u32 objectCount
//     objectCount times:
//       u32 nameLength, then the object's name in ASCII (nameLength bytes)
//       u32 dataSize,   then the object's data (dataSize bytes)
//   An object's data: u32 index of its TypeDefinition among the schema's TypeDefinition elements
//   (document order, from 0), u32 0 (reserved), then its fields in the order its TypeDefinition
//   lists them, each value aligned to its own size from the start of the data (zero padding):
//   u8 1 byte, u32 4, hash 4 (rage.ToolLib Hash key of the text, 0 when empty). A field with
//   repeat="true" is a u32 count, then one value per element of that name. A field missing from
//   the object is 0.
//   Schema: <TypeDefinitions version="N"><TypeDefinition name="T"><Field name="F" type="u8"
//   [repeat="true"]/>...</TypeDefinition>...</TypeDefinitions>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace MetadataLib
{
    public class MetadataFile
    {
        public MetadataFile(string datPath, bool bigEndian, string schemaPath)
        {
            var schema = XDocument.Load(schemaPath).Root;
            var typeNames = schema.Descendants("TypeDefinition").Select(t => (string)t.Attribute("name")).ToList();
            uint schemaVersion = uint.Parse((string)schema.Attribute("version") ?? "0");

            var objects = new List<MetadataObject>();
            var lookup = new Dictionary<string, MetadataObject>();
            using (var stream = File.OpenRead(datPath))
            {
                var reader = new BinaryReader(stream, bigEndian);
                uint version = reader.ReadUInt();
                if (version != schemaVersion)
                {
                    throw new Exception(string.Format("Metadata file {0} has version {1}, schema {2} has version {3}",
                        datPath, version, schemaPath, schemaVersion));
                }

                uint count = reader.ReadUInt();
                for (uint i = 0; i < count; i++)
                {
                    var name = Encoding.ASCII.GetString(ReadBlock(reader));
                    var data = ReadBlock(reader);
                    uint typeIndex = new BinaryReader(new MemoryStream(data), bigEndian).ReadUInt();
                    if (typeIndex >= typeNames.Count)
                    {
                        throw new Exception("Object " + name + " has unknown type index " + typeIndex);
                    }

                    var obj = new MetadataObject { Name = name, TypeName = typeNames[(int)typeIndex], Data = data };
                    objects.Add(obj);
                    lookup[name] = obj;
                }
            }

            Objects = objects;
            ObjectLookup = lookup;
        }

        public IList<MetadataObject> Objects { get; private set; }

        public IDictionary<string, MetadataObject> ObjectLookup { get; private set; }

        /// <summary>
        /// A u32 length, then that many bytes as they are stored.
        /// </summary>
        private static byte[] ReadBlock(BinaryReader reader)
        {
            return reader.ReadBytes((int)reader.ReadUInt(), !BitConverter.IsLittleEndian);
        }
    }
}
