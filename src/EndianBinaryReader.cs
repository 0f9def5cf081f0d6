/*
 * Works like BinaryReader, except that in BigEndian mode ReadInt16 reads the high byte first; all
 * other reads stay little-endian.
 */
using System;
using System.Text;
using System.IO;

namespace p3dm2lxo
{
    public class EndianBinaryReader : BinaryReader
    {
        private EndianMode _endianMode;

        public EndianBinaryReader(Stream stream, Encoding encoding) : base(stream, encoding) { }
        public EndianBinaryReader(Stream stream) : base(stream) { }

        public EndianMode EndianMode
        {
            get { return _endianMode; }
            set { _endianMode = value; }
        }

        public override Int16 ReadInt16()
        {
            if (EndianMode == EndianMode.LittleEndian)
                return base.ReadInt16();

            Int16 b1 = base.ReadByte();
            Int16 b2 = base.ReadByte();
            // The bytes 0x12, 0x34 give 0x1234, and a high first byte wraps negative, so 0xFF,
            // 0xFE gives -2.
            return (Int16)((b1 << 8) + b2);
        }
    }
}
