/*
 * Turns a binary wave-slot list from a metadata file into an XML document of Slot elements. The
 * constructor checks the paths and loads MetadataFile. Run then works in a fixed order, because
 * each step fills state the next one reads. LoadWaveBanks maps hashed pack\bank paths from the
 * pack-list XML into Banks. Next comes the WAVESLOTSLIST object, and LoadWaveSlotObjects indexes
 * every Slot object by its name hash. Last, GenerateResult walks the hashes in the list and calls
 * WriteObjectToFile for each one. Failures are appended to error and printed, and each step
 * returns false or null.
 */
using MetadataLib;
using rage.ToolLib;
using rage.ToolLib.Reader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using WaveSlotDataLib.Enums;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace WaveSlotDataLib
{
    public class WaveSlotDataGenerator
    {
        /// <summary>
        /// Hash of the string "0". WriteObjectToFile treats it, like a raw 0, as meaning the slot
        /// has no static bank.
        /// </summary>
        private readonly uint zeroHash;
        /// <summary>
        /// Gathers failure messages from every step and is never cleared. It is read only when
        /// GenerateResult fails and Run throws.
        /// </summary>
        private StringBuilder error = new StringBuilder();

        public string PackListPathLocal { get; private set; }
        public string SchemaPathLocal { get; private set; }

        public string InputPath { get; private set; }
        public string OutputPath { get; private set; }
        public bool BigEndian { get; private set; }
        /// <summary>
        /// Keyed by the Hash key of "pack\bank", which is the form a slot's staticBankHash is
        /// matched against.
        /// </summary>
        public IDictionary<uint, string> Banks { get; private set; }

        public MetadataFile MetadataFile { get; private set; }
        /// <summary>
        /// Keyed by the Hash key of each Slot object's name, which matches the 4-byte entries in
        /// the wave-slots list.
        /// </summary>
        public IDictionary<uint, MetadataObject> WaveSlotObjects { get; private set; }
        public MetadataObject WaveSlotsObject { get; private set; }

        /// <summary>
        /// Checks arguments in order: input, schema and pack list must be non-empty, then they must
        /// exist. The first failing check throws. outputPath may stay null, and then Run does not
        /// save.
        /// </summary>
        public WaveSlotDataGenerator(string schemaPathLocal, string packListPathLocal, bool bigEndian, string inputPath, string outputPath = null)
        {
            if (string.IsNullOrEmpty(inputPath))
            {
                throw new Exception("inputPath is not set");
            }

            if (string.IsNullOrEmpty(schemaPathLocal))
            {
                throw new Exception("schemaPathLocal is not set");
            }

            if (string.IsNullOrEmpty(packListPathLocal))
            {
                throw new Exception("packListPathLocal is not set");
            }

            if (!File.Exists(inputPath))
            {
                throw new Exception("Failed to find file: " + inputPath);
            }

            if (!File.Exists(schemaPathLocal))
            {
                throw new Exception("Failed to find file: " + schemaPathLocal);
            }

            if (!File.Exists(packListPathLocal))
            {
                throw new Exception("Failed to find file: " + packListPathLocal);
            }

            InputPath = inputPath;
            SchemaPathLocal = schemaPathLocal;
            PackListPathLocal = packListPathLocal;
            OutputPath = outputPath;
            BigEndian = bigEndian;

            // Parses the input metadata straight away, so a bad input file fails here rather than
            // in Run.
            MetadataFile = new MetadataFile(InputPath, BigEndian, SchemaPathLocal);
            zeroHash = new Hash { Value = "0" }.Key;
        }

        public XDocument Run()
        {
            // gather the wave slot objects
            if (!LoadWaveBanks(PackListPathLocal))
            {
                string msg = "Failed to load wave bank data";
                error.AppendLine(msg);
                Console.WriteLine(msg);
                return null;
            }

            // The out variable is a local that shadows the property. The assignment below is what
            // makes it visible to GenerateResult.
            if (!MetadataFile.ObjectLookup.TryGetValue("WAVESLOTSLIST", out MetadataObject WaveSlotsObject))
            {
                string msg = "Failed to find WaveSlots object in metadata file";
                error.AppendLine(msg);
                Console.WriteLine(msg);
                return null;
            }
            this.WaveSlotsObject = WaveSlotsObject;

            if (!LoadWaveSlotObjects())
            {
                string msg = "Failed to load wave slot objects";
                error.AppendLine(msg);
                Console.WriteLine(msg);
                return null;
            }

            var document = GenerateResult();
            // Unlike the load failures above, which return null, a generation failure throws and
            // carries every accumulated message.
            if (document == null) throw new Exception("Couldn't generate result: " + error?.ToString());

            if(!string.IsNullOrEmpty(OutputPath))
            {
                 document.Save(OutputPath);
            }

            return document;
        }

        private bool LoadWaveBanks(string packListPath)
        {
            // Recreated before any check, so a failed load leaves Banks empty, or only partly
            // filled if a later pack fails.
            Banks = new Dictionary<uint, string>();

            if (!File.Exists(packListPath))
            {
                string msg = "Failed to find pack list file: " + packListPath;
                error.AppendLine(msg);
                Console.WriteLine(msg);
                return false;
            }

            string packListDir = new FileInfo(packListPath).Directory.FullName;

            var doc = XDocument.Load(packListPath);
            foreach (var fileElem in doc.Descendants("PackFile"))
            {
                // Pack file entries are resolved relative to the folder holding the pack list, not
                // the working directory.
                var packFilePath = Path.Combine(packListDir, fileElem.Value);
                if(!File.Exists(packFilePath))
                {
                    string msg = "Failed to find pack file: " + packFilePath;
                    error.AppendLine(msg);
                    Console.WriteLine(msg);
                    return false;
                }

                var packDoc = XDocument.Load(packFilePath);
                foreach (var packElem in packDoc.Descendants("Pack"))
                {
                    var packName = packElem.Attribute("name");
                    if(packName == null)
                    {
                        string msg = "Failed to find pack name attribute";
                        error.AppendLine(msg);
                        Console.WriteLine(msg);
                        return false;
                    }
                    var packNameValue = packName.Value;
                    foreach (var bankElem in packElem.Descendants("Bank"))
                    {
                        var bankName = bankElem.Attribute("name");
                        if (bankName == null)
                        {
                            string msg = "Failed to find bank name attribute";
                            error.AppendLine(msg);
                            Console.WriteLine(msg);
                            return false;
                        }
                        var bankNameValue = bankName.Value;

                        // For example, pack "P" and bank "B" give "P\B". The hash of that exact
                        // string must equal a slot's staticBankHash.
                        var bankPath = packNameValue + "\\" + bankNameValue;
                        var bankHash = new Hash { Value = bankPath };
                        // If two banks hash to the same key, the later one replaces the earlier
                        // without a message.
                        Banks[bankHash.Key] = bankPath;
                    }

                }
            }

            return true;
        }

        private bool LoadWaveSlotObjects()
        {
            WaveSlotObjects = new Dictionary<uint, MetadataObject>();
            foreach (var obj in MetadataFile.Objects)
            {
                // Only objects of type Slot are indexed, and a duplicate name hash keeps the last
                // object.
                if (obj.TypeName == "Slot")
                {
                    var hash = new Hash { Value = obj.Name };
                    WaveSlotObjects[hash.Key] = obj;
                }
            }

            return true;
        }

        private XDocument GenerateResult()
        {
            // create the document
            XDocument doc = new XDocument();
            XElement rootElem = new XElement("WaveSlots");
            doc.Add(rootElem);

            // read the wave slots object
            var ms = new MemoryStream(WaveSlotsObject.Data);
            // Layout: three 4-byte header values, the second being the slot count, then one 4-byte
            // slot-name hash per slot.
            var reader = new BinaryReader(ms, BigEndian);
            // read unknowns
            var u1 = reader.ReadUInt();
            var numSlots = reader.ReadUInt();
            var u2 = reader.ReadUInt();

            // foreach slot ...
            while (reader.BinReader.PeekChar() != -1)
            {
                // read the hash
                var hash = reader.ReadUInt();

                // find the object
                if (!WaveSlotObjects.TryGetValue(hash, out MetadataObject obj))
                {
                    string msg = "Failed to find object with hash: " + hash;
                    error.AppendLine(msg);
                    Console.WriteLine(msg);
                    return null;
                }

                // write object to file
                if (!WriteObjectToFile(obj, rootElem))
                {
                    string msg = "Failed to write object to file: " + obj.Name;
                    error.AppendLine(msg);
                    Console.WriteLine(msg);
                    return null;
                }
            }

            return doc;
        }

        private bool WriteObjectToFile(MetadataObject obj, XElement rootElem)
        {
            // Record layout, 32 bytes in all: header at 0, unknown at 4, loadType byte at 8,
            // padding at 9 to 11, maxHeaderSize at 12, size at 16, staticBankHash at 20,
            // maxMetadataSize at 24 and maxDataSize at 28.
            var ms = new MemoryStream(obj.Data);
            var reader = new BinaryReader(ms, BigEndian);

            // read all the data
            var header = reader.ReadUInt();
            var u1 = reader.ReadUInt();
            var loadType = reader.ReadByte();
            // Skips the three bytes after loadType so the following reads stay 4-byte aligned.
            reader.ReadBytes(3, BigEndian); // read 3 bytes unknown data
            var maxHeaderSize = reader.ReadUInt();
            var size = reader.ReadUInt();
            var staticBankHash = reader.ReadUInt();
            var maxMetadataSize = reader.ReadUInt();
            var maxDataSize = reader.ReadUInt();

            // Child elements are written in a different order from the binary fields: Name,
            // LoadType, the three Max sizes, Size, then an optional StaticBank.
            XElement slotRoot = new XElement("Slot");
            rootElem.Add(slotRoot);

            // for each property ...
            {
                var elem = new XElement("Name");
                slotRoot.Add(elem);
                elem.SetAttributeValue("content", "ascii");
                elem.Value = obj.Name;
            }

            {
                var elem = new XElement("LoadType");
                slotRoot.Add(elem);
                elem.SetAttributeValue("content", "ascii");
                // A value of 1 gives "WAVE". A value outside 0 to 2 has no name, so Enum.ToString
                // writes the number itself.
                elem.Value = ((SlotLoadType)loadType).ToString();
            }

            {
                var elem = new XElement("MaxHeaderSize");
                slotRoot.Add(elem);
                elem.SetAttributeValue("value", maxHeaderSize);
            }

            {
                var elem = new XElement("MaxMetadataSize");
                slotRoot.Add(elem);
                elem.SetAttributeValue("value", maxMetadataSize);
            }

            {
                var elem = new XElement("MaxDataSize");
                slotRoot.Add(elem);
                elem.SetAttributeValue("value", maxDataSize);
            }

            {
                var elem = new XElement("Size");
                slotRoot.Add(elem);
                elem.SetAttributeValue("value", size);
            }

            // StaticBank is written only for a real hash. Both 0 and the hash of "0" leave the
            // element out.
            if (staticBankHash != 0 && staticBankHash != zeroHash)
            {
                try
                {
                    // A slot that names a bank missing from the pack lists makes
                    // WriteObjectToFile, and so the whole generation, fail.
                    if (!Banks.TryGetValue(staticBankHash, out string staticBankPath))
                    {
                        string msg = "Failed to find static bank path for hash: " + staticBankHash;
                        error.AppendLine(msg);
                        Console.WriteLine(msg);
                        return false;
                    }

                    var elem = new XElement("StaticBank");
                    slotRoot.Add(elem);
                    elem.SetAttributeValue("content", "ascii");
                    elem.Value = staticBankPath;
                }
                catch (Exception)
                {
                    // An exception here reports failure without adding its own message to error.
                    return false;
                }
            }

            return true;
        }
    }
}
