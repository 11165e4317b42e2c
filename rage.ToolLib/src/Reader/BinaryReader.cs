using System;
using System.IO;
using System.Text;

namespace rage.ToolLib.Reader
{
    /// <summary>
    /// Reads values from a stream in big- or little-endian byte order, whatever the machine's
    /// order. BinReader is the underlying reader; it decodes one byte per char, so PeekChar only
    /// returns -1 at the end of the stream.
    /// </summary>
    public class BinaryReader
    {
        private readonly bool m_bigEndian;

        public BinaryReader(Stream stream, bool bigEndian)
        {
            BinReader = new System.IO.BinaryReader(stream, Encoding.GetEncoding("iso-8859-1"));
            m_bigEndian = bigEndian;
        }

        public System.IO.BinaryReader BinReader { get; private set; }

        public byte ReadByte()
        {
            return BinReader.ReadByte();
        }

        /// <summary>
        /// Reads count bytes and returns them in the machine's order, reversed when bigEndian
        /// differs from it. Throws EndOfStreamException when fewer bytes remain.
        /// </summary>
        public byte[] ReadBytes(int count, bool bigEndian)
        {
            var bytes = BinReader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        public uint ReadUInt()
        {
            return BitConverter.ToUInt32(ReadBytes(4, m_bigEndian), 0);
        }
    }
}
