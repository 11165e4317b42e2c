// Stand-in for the maker's metadata compiler (not available). Started as WaveslotReport starts it:
//   MetadataCompiler.exe -project <settings, relative to -workingpath> -metadata <type> -platform <tag>
//     -workingpath <folder> [-logformat XML] [-cl N] [-runtimemode dev]   (the last three are
//   accepted and not used: the log is always XML and the caller has already synced the files.)
// From the project settings (rage.audProjectSettings): the MetadataType whose Type is -metadata
// gives the type definitions (its first ObjectDefinition with a DefinitionsFile) and every MetadataFile
// of that Type is compiled: all *.xml under its DataPath (files in ordinal order, each root's child
// elements are objects: element name = type name, "name" attribute = object name, child elements =
// field values) go to <BuildOutput of the platform>/<OutputFile><version of the type definitions>.
// DataPath and DefinitionsFile are relative to the settings' SoundXml path; SoundXml and BuildOutput
// to -workingpath when not rooted. The byte order is the platform's (BigEndian).
// Prints an XML log ending in <Summary><Exceptions>N</Exceptions><Errors>N</Errors></Summary>;
// exit code 1 when either is not 0. An object with an unknown type or an unreadable value is an
// error and is left out.
//
// The .dat layout it writes, and the type definitions (schema) it reads, are stated at the top of
// stubs/MetadataLib/MetadataFile.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;
using rage;
using rage.ToolLib;

namespace MetadataCompiler
{
    public class Program
    {
        private static int errors;
        private static int exceptions;

        public static int Main(string[] args)
        {
            Console.WriteLine("<Log>");
            try
            {
                var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    options[args[i].TrimStart('-')] = args[i + 1];
                }
                Compile(Option(options, "project"), Option(options, "metadata"), Option(options, "platform"), Option(options, "workingpath"));
            }
            catch (Exception ex)
            {
                exceptions++;
                Log("Exception", ex.Message);
            }
            Console.WriteLine("<Summary><Exceptions>{0}</Exceptions><Errors>{1}</Errors></Summary>", exceptions, errors);
            Console.WriteLine("</Log>");
            return exceptions == 0 && errors == 0 ? 0 : 1;
        }

        private static string Option(IDictionary<string, string> options, string name)
        {
            string value;
            if (!options.TryGetValue(name, out value))
            {
                throw new Exception("Missing option -" + name);
            }
            return value;
        }

        private static void Log(string kind, string message)
        {
            Console.WriteLine("<{0}>{1}</{0}>", kind, SecurityElement.Escape(message));
        }

        private static string Resolve(string root, string path)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(path) ? path : Path.Combine(root.Replace('\\', Path.DirectorySeparatorChar), path);
        }

        private static void Compile(string project, string metadata, string platform, string workingPath)
        {
            var settings = new audProjectSettings(Resolve(workingPath, project));
            if (!settings.SetCurrentPlatformByTag(platform))
            {
                throw new Exception("Unknown platform: " + platform);
            }

            var type = settings.GetMetadataTypes().FirstOrDefault(t => string.Equals(t.Type, metadata, StringComparison.OrdinalIgnoreCase));
            var definitions = type == null ? null : type.ObjectDefinitions.FirstOrDefault(d => !string.IsNullOrEmpty(d.DefinitionsFile));
            if (definitions == null)
            {
                throw new Exception("No type definitions for metadata type " + metadata);
            }

            var soundXml = Resolve(workingPath, settings.GetSoundXmlPath());
            var schema = XDocument.Load(Resolve(soundXml, definitions.DefinitionsFile)).Root;
            var version = (string)schema.Attribute("version") ?? "0";
            var types = schema.Descendants("TypeDefinition").ToList();
            bool bigEndian = settings.IsBigEndian();

            foreach (var file in settings.GetMetadataSettings().Where(f => string.Equals(f.Type, metadata, StringComparison.OrdinalIgnoreCase)))
            {
                var objects = new List<KeyValuePair<string, byte[]>>();
                foreach (var xmlPath in Directory.GetFiles(Resolve(soundXml, file.DataPath), "*.xml", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
                {
                    foreach (var element in XDocument.Load(xmlPath).Root.Elements())
                    {
                        var name = (string)element.Attribute("name");
                        int typeIndex = types.FindIndex(t => (string)t.Attribute("name") == element.Name.LocalName);
                        if (name == null || typeIndex < 0)
                        {
                            errors++;
                            Log("Error", string.Format("{0}: object {1} has no name or an unknown type {2}", xmlPath, name, element.Name.LocalName));
                            continue;
                        }

                        try
                        {
                            objects.Add(new KeyValuePair<string, byte[]>(name, CompileObject(element, types[typeIndex], (uint)typeIndex, bigEndian)));
                        }
                        catch (Exception ex)
                        {
                            errors++;
                            Log("Error", string.Format("{0}: object {1}: {2}", xmlPath, name, ex.Message));
                        }
                    }
                }

                var outputPath = Resolve(Resolve(workingPath, settings.GetBuildOutputPath()), file.OutputFile) + version;
                Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
                using (var stream = File.Create(outputPath))
                {
                    Write(stream, uint.Parse(version, CultureInfo.InvariantCulture), 4, bigEndian);
                    Write(stream, (uint)objects.Count, 4, bigEndian);
                    foreach (var obj in objects)
                    {
                        var name = Encoding.ASCII.GetBytes(obj.Key);
                        Write(stream, (uint)name.Length, 4, bigEndian);
                        stream.Write(name, 0, name.Length);
                        Write(stream, (uint)obj.Value.Length, 4, bigEndian);
                        stream.Write(obj.Value, 0, obj.Value.Length);
                    }
                }
                Log("Info", string.Format("Wrote {0} objects to {1}", objects.Count, outputPath));
            }
        }

        private static byte[] CompileObject(XElement element, XElement type, uint typeIndex, bool bigEndian)
        {
            var data = new MemoryStream();
            Write(data, typeIndex, 4, bigEndian);
            Write(data, 0, 4, bigEndian);
            foreach (var field in type.Elements("Field"))
            {
                var fieldName = (string)field.Attribute("name");
                var fieldType = (string)field.Attribute("type");
                int size = fieldType == "u8" ? 1 : 4;
                var values = element.Elements(fieldName).Select(e => e.Value.Trim()).ToList();
                if ((string)field.Attribute("repeat") == "true")
                {
                    Write(data, (uint)values.Count, 4, bigEndian);
                }
                else
                {
                    values = new List<string> { values.FirstOrDefault() ?? string.Empty };
                }

                foreach (var value in values)
                {
                    while (data.Length % size != 0)
                    {
                        data.WriteByte(0);
                    }
                    Write(data, ToBits(value, fieldType), size, bigEndian);
                }
            }
            return data.ToArray();
        }

        private static uint ToBits(string value, string fieldType)
        {
            if (value.Length == 0)
            {
                return 0;
            }
            return fieldType == "hash" ? new Hash { Value = value }.Key : uint.Parse(value, CultureInfo.InvariantCulture);
        }

        private static void Write(Stream stream, uint value, int size, bool bigEndian)
        {
            for (int i = 0; i < size; i++)
            {
                int shift = 8 * (bigEndian ? size - 1 - i : i);
                stream.WriteByte((byte)(value >> shift));
            }
        }
    }
}
