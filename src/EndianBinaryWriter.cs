/*
 * Defines the byte-order choice and a BinaryWriter that, in BigEndian mode, swaps the bytes of
 * 16-bit, 32-bit and float values before the base little-endian writer emits them. The default
 * LittleEndian mode and all other types write unchanged.
 */
using System;
using System.Text;
using System.IO;

namespace p3dm2lxo
{
    public enum EndianMode
    {
        LittleEndian,
        BigEndian
    }

    public class EndianBinaryWriter : BinaryWriter
    {
        /// <summary>
        /// Starts as LittleEndian, the enum's zero value, until EndianMode is set.
        /// </summary>
        private EndianMode _endianMode;

        public EndianBinaryWriter(Stream stream, Encoding encoding) : base(stream, encoding) { }
        public EndianBinaryWriter(Stream stream) : base(stream) { }
        public EndianBinaryWriter() : base() { }

        public EndianMode EndianMode
        {
            get { return _endianMode; }
            set { _endianMode = value; }
        }

        public override void Write(Int16 value)
        {
            if (EndianMode == EndianMode.LittleEndian)
                base.Write(value);
            else
            {
                // The cast keeps the low 16 bits, so 0x1234 becomes 0x3412, which the base writer
                // emits as 0x12, 0x34. The mask drops sign bits from the arithmetic shift.
                base.Write((short)(((value >> 8) & 0xFF) | (value << 8)));
            }
        }

        public override void Write(UInt16 value)
        {
            if (EndianMode == EndianMode.LittleEndian)
                base.Write(value);
            else
            {
                byte[] b = BitConverter.GetBytes(value);
                byte[] nb = new byte[] { b[1], b[0] };
                base.Write(nb);
            }
        }

        public override void Write(Int32 value)
        {
            if (EndianMode == EndianMode.LittleEndian)
                base.Write(value);
            else
            {
                // Each mask isolates one moved byte, and the first is needed because shifting a
                // negative value right fills with ones.
                base.Write((Int32)(((value >> 24) & 0xFF) | ((value << 8) & 0x00FF0000) |
                                    ((value >> 8) & 0x0000FF00) | (value << 24)));
            }
        }

        public override void Write(UInt32 value)
        {
            if (EndianMode == EndianMode.LittleEndian)
                base.Write(value);
            else
            {
                // Unsigned right shifts fill with zeros, so the top byte needs no mask.
                base.Write((UInt32)((value >> 24) | ((value << 8) & 0x00FF0000) |
                                    ((value >> 8) & 0x0000FF00) | (value << 24)));
            }
        }

        public override void Write(float value)
        {
            if (EndianMode == EndianMode.LittleEndian)
                base.Write(value);
            else
            {
                byte[] b = BitConverter.GetBytes(value);
                // Emits the four bytes in the reverse of BitConverter's order, as a raw array.
                byte[] nb = new byte[] { b[3], b[2], b[1], b[0] };
                base.Write(nb);
            }
        }
    }
}
