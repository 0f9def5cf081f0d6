/*
 * Checks the byte order of EndianBinaryWriter and EndianBinaryReader by writing values into a
 * memory stream and comparing the exact bytes, then reading them back in the same mode.
 */
using System;
using System.IO;
using Xunit;

namespace p3dm2lxo.Tests
{
    public class EndianTests
    {
        /// <summary>
        /// Runs one write against a fresh in-memory writer set to the given mode and returns all it
        /// produced, so each assertion compares only its own bytes.
        /// </summary>
        static byte[] Written(EndianMode mode, Action<EndianBinaryWriter> write) {
            MemoryStream ms = new MemoryStream();
            EndianBinaryWriter w = new EndianBinaryWriter(ms);
            w.EndianMode = mode;
            write(w);
            return ms.ToArray();
        }

        [Fact]
        public void BigEndianWritesTheMostSignificantByteFirst() {
            Assert.Equal(new byte[] { 0x12, 0x34 }, Written(EndianMode.BigEndian, w => w.Write((Int16)0x1234)));
            Assert.Equal(new byte[] { 0xFF, 0xFE }, Written(EndianMode.BigEndian, w => w.Write((Int16)(-2))));
            Assert.Equal(new byte[] { 0xAB, 0xCD }, Written(EndianMode.BigEndian, w => w.Write((UInt16)0xABCD)));
            Assert.Equal(new byte[] { 0x81, 0x22, 0x33, 0x44 }, Written(EndianMode.BigEndian, w => w.Write(unchecked((Int32)0x81223344))));
            Assert.Equal(new byte[] { 0xF1, 0x22, 0x33, 0x44 }, Written(EndianMode.BigEndian, w => w.Write((UInt32)0xF1223344)));
            // 1f is 0x3F800000 in IEEE 754 single precision, so big-endian order puts 0x3F first.
            Assert.Equal(new byte[] { 0x3F, 0x80, 0x00, 0x00 }, Written(EndianMode.BigEndian, w => w.Write(1f)));
        }

        [Fact]
        public void ANewWriterIsLittleEndian() {
            Assert.Equal(EndianMode.LittleEndian, new EndianBinaryWriter(new MemoryStream()).EndianMode);
            // The second check takes its mode from a writer built without a stream, so both
            // constructors are expected to start little-endian, with 0x11223344 written low byte
            // first.
            Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, Written(new EndianBinaryWriter().EndianMode, w => w.Write(0x11223344)));
        }

        [Fact]
        public void ReaderReadsBackWhatTheWriterWroteInEitherMode() {
            foreach (EndianMode mode in new EndianMode[] { EndianMode.LittleEndian, EndianMode.BigEndian }) {
                EndianBinaryReader r = new EndianBinaryReader(new MemoryStream(Written(mode, w => { w.Write((Int16)0x1234); w.Write((Int16)(-2)); })));
                r.EndianMode = mode;
                Assert.Equal(0x1234, r.ReadInt16());
                Assert.Equal(-2, r.ReadInt16());
            }
            // With no mode set, the reader takes 0x12, 0x34 as little-endian, giving 0x3412.
            Assert.Equal(0x3412, new EndianBinaryReader(new MemoryStream(new byte[] { 0x12, 0x34 })).ReadInt16());
        }
    }
}
