/*
 * Unit tests for three ToolLib pieces: option parsing in CommandLineConfiguration subclasses, the
 * byte-order-aware BinaryReader, and Hash keys.
 */
using System.ComponentModel;
using System.IO;
using rage.ToolLib;
using rage.ToolLib.CmdLine;
using Xunit;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace Tests.rageToolLib
{
    public class CommandLineConfigurationTests
    {
        /// <summary>
        /// Each public string property becomes an option named after it, and its Description text
        /// appears in the usage.
        /// </summary>
        private class Args : CommandLineConfiguration
        {
            [Description("Perforce username")]
            public string P4UserName { get; set; }

            [Description("Perforce Port")]
            public string P4Port { get; set; }

            [Description("Perforce Client")]
            public string P4Client { get; set; }

            public Args(string[] args)
                : base(args)
            { }
        }

        [Fact]
        public void FillsGivenOptionsByName_LeavesOthersNull()
        {
            // Option names match properties without regard to case: -p4username fills P4UserName.
            var args = new Args(new[] { "-P4Port", "/tmp/depot", "-p4username", "me" });
            Assert.Equal("/tmp/depot", args.P4Port);
            Assert.Equal("me", args.P4UserName);
            Assert.Null(args.P4Client);
        }

        /// <summary>
        /// An unknown option, an option with no value and a bare word all fail the same way, and in
        /// each case Usage lists all three options.
        /// </summary>
        [Theory]
        [InlineData("-P4Host", "x")]
        [InlineData("-P4Port")]
        [InlineData("stray")]
        public void BadCommandLine_ThrowsWithUsageOfEveryOption(params string[] commandLine)
        {
            var e = Assert.Throws<CommandLineConfiguration.ParameterException>(() => new Args(commandLine));
            foreach (var option in new[] { "-P4UserName", "-P4Port", "-P4Client", "Perforce username" })
            {
                Assert.Contains(option, e.Usage);
            }
        }
    }

    public class BinaryReaderTests
    {
        [Theory]
        [InlineData(true, 0x01020304u)]
        [InlineData(false, 0x04030201u)]
        public void ReadsInGivenByteOrder_UntilPeekCharEnds(bool bigEndian, uint expected)
        {
            // Eleven bytes: a uint, one byte, two bytes, then four more that the loop below must
            // consume.
            var reader = new BinaryReader(new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 0xF0, 0x9F, 0x98, 0x80 }), bigEndian);
            Assert.Equal(expected, reader.ReadUInt());
            Assert.Equal(5, reader.ReadByte());
            // ReadBytes reverses the two bytes when asked for big-endian order.
            Assert.Equal(bigEndian ? new byte[] { 7, 6 } : new byte[] { 6, 7 }, reader.ReadBytes(2, bigEndian));
            // Read on the way WaveSlotDataGenerator reads slots, over bytes that are no valid text.
            var slots = 0;
            // After seven bytes four remain, so one ReadUInt empties the stream and PeekChar then
            // gives -1; the count must not depend on those bytes decoding as characters.
            while (reader.BinReader.PeekChar() != -1)
            {
                reader.ReadUInt();
                slots++;
            }
            Assert.Equal(1, slots);
        }
    }

    public class HashTests
    {
        [Fact]
        public void KeyIsStableAndTellsSeparatorsApart()
        {
            // Keys ignore case but not the separator, and a "0" value is not treated as empty; the
            // last check pins a fixed key value.
            Assert.Equal(new Hash { Value = "PACK\\Bank" }.Key, new Hash { Value = "pack\\bank" }.Key);
            Assert.NotEqual(new Hash { Value = "pack\\bank" }.Key, new Hash { Value = "pack/bank" }.Key);
            Assert.NotEqual(new Hash { Value = "0" }.Key, new Hash { Value = "" }.Key);
            Assert.Equal(1849449579U, new Hash { Value = "0" }.Key);
        }
    }
}
