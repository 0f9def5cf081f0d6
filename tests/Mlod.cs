/*
 * Builds test models and reads back the exported results. Lod holds one level of detail, and its
 * Selection, Property and Frame calls append tag blocks in call order, which is the order Write
 * emits them. Write lays the LODs out with a little-endian BinaryWriter and saves the file. The
 * readers decode big-endian LightWave output: Chunks splits a file, Chunk picks one chunk by id
 * and type, and PolygonTags and Tags decode PTAG and TAGS bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace p3dm2lxo.Tests
{
    /// <summary>
    /// One level of detail for a test model: points, faces as point indices with a texture each,
    /// and the tag blocks that follow them.
    /// </summary>
    class Lod
    {
        public float Resolution;
        public float[][] Points;
        public int[][] Faces;
        public string[] Textures;
        /// <summary>
        /// Number of normals Write emits, each (0, 1, 0); zero writes none.
        /// </summary>
        public int Normals = 1;
        public List<KeyValuePair<string, byte[]>> Tags = new List<KeyValuePair<string, byte[]>>();

        /// <summary>
        /// Callers pass one byte per point and then one per face, and the counts are expected to
        /// match Points and Faces.
        /// </summary>
        public Lod Selection(string name, byte[] points, byte[] faces) {
            byte[] data = new byte[points.Length + faces.Length];
            points.CopyTo(data, 0);
            faces.CopyTo(data, points.Length);
            Tags.Add(new KeyValuePair<string, byte[]>(name, data));
            return this;
        }

        /// <summary>
        /// A 128-byte block with the ASCII name at offset 0 and the value at offset 64; the
        /// remaining bytes stay zero.
        /// </summary>
        public Lod Property(string name, string value) {
            byte[] data = new byte[128];
            Encoding.ASCII.GetBytes(name).CopyTo(data, 0);
            Encoding.ASCII.GetBytes(value).CopyTo(data, 64);
            Tags.Add(new KeyValuePair<string, byte[]>("#Property#", data));
            return this;
        }

        /// <summary>
        /// A frame is its time followed by every point with x shifted by that time, so Points must
        /// be set first; at time 0.5, point (1, 0, 0) becomes (1.5, 0, 0).
        /// </summary>
        public Lod Frame(float time) {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            w.Write(time);
            foreach (float[] p in Points) {
                w.Write(p[0] + time); w.Write(p[1]); w.Write(p[2]);
            }
            Tags.Add(new KeyValuePair<string, byte[]>("#Animation#", data.ToArray()));
            return this;
        }
    }

    /// <summary>
    /// Writes an MLOD file in the layout that frmMain.ProcessStream reads, and reads the chunks of
    /// an exported LightWave object back.
    /// </summary>
    static class Mlod
    {
        public static string Write(string folder, string name, string lodTag, params Lod[] lods) {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("MLOD"));
            // Version 257, then the LOD count whose top byte FormTests overwrites at offset 11.
            w.Write(257);
            w.Write(lods.Length);
            foreach (Lod lod in lods) {
                // The tag must be four ASCII characters, or every later offset shifts.
                w.Write(Encoding.ASCII.GetBytes(lodTag));
                w.Write(0x1C); w.Write(0);
                // Point, normal and face counts, followed by a zero.
                w.Write(lod.Points.Length); w.Write(lod.Normals); w.Write(lod.Faces.Length); w.Write(0);
                foreach (float[] p in lod.Points) {
                    // Each point is x, y and z plus a zero float.
                    w.Write(p[0]); w.Write(p[1]); w.Write(p[2]); w.Write(0f);
                }
                for (int n = 0; n < lod.Normals; n++) {
                    w.Write(0f); w.Write(1f); w.Write(0f);
                }
                for (int f = 0; f < lod.Faces.Length; f++) {
                    w.Write(lod.Faces[f].Length);
                    // Always four corner slots of point index, zero, u = 0.25 times the slot and v
                    // = 0.5; unused slots use point 0.
                    for (int v = 0; v < 4; v++) {
                        w.Write(v < lod.Faces[f].Length ? lod.Faces[f][v] : 0);
                        w.Write(0); w.Write(0.25f * v); w.Write(0.5f);
                    }
                    w.Write(0);
                    // The texture name carries its own terminator plus one extra zero byte.
                    w.Write(Encoding.ASCII.GetBytes(lod.Textures[f] + "\0\0"));
                }
                w.Write(Encoding.ASCII.GetBytes("TAGG"));
                foreach (KeyValuePair<string, byte[]> tag in lod.Tags) {
                    // Each tag is a 1 byte, the NUL-terminated name, a 4-byte length and the data.
                    w.Write((byte)1);
                    w.Write(Encoding.ASCII.GetBytes(tag.Key + "\0"));
                    w.Write(tag.Value.Length);
                    w.Write(tag.Value);
                }
                // #EndOfFile# with length 0 closes the tag list, and the LOD's resolution follows
                // it.
                w.Write((byte)1);
                w.Write(Encoding.ASCII.GetBytes("#EndOfFile#\0"));
                w.Write(0);
                w.Write(lod.Resolution);
            }
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        public static uint UInt32(byte[] b, int at) {
            // Big-endian: bytes 00 00 00 30 give 48.
            return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
        }

        public static int UInt16(byte[] b, int at) {
            return b[at] << 8 | b[at + 1];
        }

        public static float Single(byte[] b, int at) {
            // Reverses the big-endian bytes before BitConverter, which reads in the machine's
            // order.
            return BitConverter.ToSingle(new byte[] { b[at + 3], b[at + 2], b[at + 1], b[at] }, 0);
        }

        /// <summary>
        /// The chunks after the FORM header in file order, each as its id and its body.
        /// </summary>
        public static List<KeyValuePair<string, byte[]>> Chunks(byte[] lwo) {
            List<KeyValuePair<string, byte[]>> chunks = new List<KeyValuePair<string, byte[]>>();
            // Starts at 12, past FORM, its size and LWO2; each chunk is a 4-byte id, a big-endian
            // size and the body.
            for (int at = 12; at < lwo.Length; ) {
                int size = (int)UInt32(lwo, at + 4);
                byte[] body = new byte[size];
                Array.Copy(lwo, at + 8, body, 0, size);
                chunks.Add(new KeyValuePair<string, byte[]>(Encoding.ASCII.GetString(lwo, at, 4), body));
                // Odd bodies carry one pad byte, so size 5 advances 8 + 5 + 1 = 14.
                at += 8 + size + (size & 1);
            }
            return chunks;
        }

        public static byte[] Chunk(List<KeyValuePair<string, byte[]>> chunks, string id, string type) {
            // A null type matches any body; with no match, List.Find returns a default pair whose
            // Value is null.
            return chunks.Find(c => c.Key == id && (type == null || Encoding.ASCII.GetString(c.Value, 0, 4) == type)).Value;
        }

        /// <summary>
        /// The (face, tag) pairs of a PTAG chunk of the given type, flattened in file order.
        /// </summary>
        public static int[] PolygonTags(List<KeyValuePair<string, byte[]>> chunks, string type) {
            byte[] ptag = Chunk(chunks, "PTAG", type);
            // Skips the 4-byte type; the rest is 2-byte face and tag indices that alternate.
            int[] values = new int[(ptag.Length - 4) / 2];
            for (int i = 0; i < values.Length; i++) {
                values[i] = UInt16(ptag, 4 + 2 * i);
            }
            return values;
        }

        /// <summary>
        /// The zero-terminated strings of a TAGS chunk, with their padding dropped.
        /// </summary>
        public static string[] Tags(byte[] tags) {
            List<string> names = new List<string>();
            for (int at = 0; at < tags.Length; ) {
                int end = Array.IndexOf<byte>(tags, 0, at);
                names.Add(Encoding.ASCII.GetString(tags, at, end - at));
                // Each string plus its terminator is padded to an even length: "Default" takes 8
                // bytes, while data\a.paa takes 11 plus one pad byte, 12.
                at = end + 1 + ((end + 1 - at) & 1);
            }
            return names.ToArray();
        }
    }
}
