// Stand-in for MetadataLib.MetadataObject (maker's metadata library, not available): one object
// read from a compiled metadata .dat; the file layout is stated in MetadataFile.cs.
namespace MetadataLib
{
    public class MetadataObject
    {
        public string Name { get; set; }

        /// <summary>
        /// Name of the object's TypeDefinition in the schema the file was read with.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// The object's compiled data: its header (type index, reserved word) then its fields.
        /// </summary>
        public byte[] Data { get; set; }

        public uint Size
        {
            get { return Data == null ? 0 : (uint)Data.Length; }
        }
    }
}
