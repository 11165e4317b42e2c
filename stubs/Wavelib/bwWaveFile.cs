// Stand-in for Wavelib.bwWaveFile (maker's wave file library, not available): reads the format
// chunk of a RIFF/WAVE file. Only the members the callers use are here.
using System.IO;
using System.Text;

namespace Wavelib
{
    public class bwWaveFile
    {
        public bwWaveFormat Format { get; private set; }

        /// <summary>
        /// Reads the RIFF header and the "fmt " chunk; throws when the file is not a wave file.
        /// </summary>
        public bwWaveFile(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (ReadId(reader) != "RIFF")
                {
                    throw new InvalidDataException(path + " is not a RIFF file");
                }
                reader.ReadUInt32();
                if (ReadId(reader) != "WAVE")
                {
                    throw new InvalidDataException(path + " is not a WAVE file");
                }

                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string chunkId = ReadId(reader);
                    uint chunkSize = reader.ReadUInt32();
                    long chunkEnd = reader.BaseStream.Position + chunkSize + (chunkSize & 1);
                    if (chunkId == "fmt ")
                    {
                        Format = new bwWaveFormat(reader, chunkSize);
                        return;
                    }
                    reader.BaseStream.Position = chunkEnd;
                }
            }
            throw new InvalidDataException(path + " has no fmt chunk");
        }

        private static string ReadId(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }

    /// <summary>
    /// The wave format. SignificantBitsPerSample is the extensible format's valid bits when given,
    /// otherwise the container's bits per sample.
    /// </summary>
    public class bwWaveFormat
    {
        public ushort NumChannels { get; private set; }
        public ushort SignificantBitsPerSample { get; private set; }

        internal bwWaveFormat(BinaryReader reader, uint chunkSize)
        {
            ushort formatTag = reader.ReadUInt16();
            NumChannels = reader.ReadUInt16();
            // Sample rate, byte rate and block align.
            reader.ReadBytes(10);
            SignificantBitsPerSample = reader.ReadUInt16();
            if (formatTag == 0xFFFE && chunkSize >= 20 && reader.ReadUInt16() >= 2)
            {
                ushort validBits = reader.ReadUInt16();
                if (validBits != 0)
                {
                    SignificantBitsPerSample = validBits;
                }
            }
        }
    }
}
