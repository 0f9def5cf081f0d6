/*
 * Converts a P3DM model, loaded whole into memory, into export files for the levels of detail
 * (LODs) the user picks. Opening a file runs a fixed chain over the shared ms/br stream:
 * ReadHeader leaves the reader just past the 12-byte header, CheckP3DM peeks at the next tag,
 * QuickScanForP3DM finds each LOD by its signature and reads each LOD's trailing resolution,
 * PopulateListBox lists the LODs, and ProcessStream parses them all into LODs. Processing then
 * runs PreProcessSections and PreProcessComponents on each selected LOD to group its faces by
 * texture and by named selection. ExportModo then writes an LWO2 chunk file, plus an .mdd file
 * when animation frames exist. The other writers emit OBJ/MTL or a plain-text layout from the same
 * LOD data.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;

namespace p3dm2lxo
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Holds the whole opened file. Every reading step goes through br on this stream and
        /// depends on Position being exactly where the previous step left it.
        /// </summary>
        public MemoryStream ms;
        /// <summary>
        /// Reader over ms. Each open closes it and replaces it along with ms, so a reader is never
        /// left on a stale stream.
        /// </summary>
        public BinaryReader br;
        /// <summary>
        /// Maps exact resolution values to LOD type labels. It is built once, on the first valid
        /// open, and reused for later files. Lookup needs bit-exact float equality: a LOD whose
        /// resolution reads as 1000f gets "View Gunner", but 1000.5f has no entry and is shown only
        /// as a number.
        /// </summary>
        public Dictionary<float, string> dResolutions;
        /// <summary>
        /// Reset to false at the start of each open and set to true only by CheckP3DM.
        /// </summary>
        private bool bIsP3DM;
        /// <summary>
        /// Filled by ReadHeader. Only LODCount is used later: it sizes LODs and bounds the loops in
        /// PopulateListBox and ProcessStream.
        /// </summary>
        private structP3DHeader Header;
        /// <summary>
        /// One entry per LOD in file order. Entry i is also item i of lbResolutions, and
        /// btnProcess_Click relies on that to map list selections back to LODs.
        /// </summary>
        private structLOD[] LODs;

        /// <summary>
        /// The first 12 bytes of the file: four characters, then two 32-bit integers.
        /// </summary>
        private struct structP3DHeader {
            public string Type;
            public int Version;
            public int LODCount;
        }

        /// <summary>
        /// Per-point and per-face flags from a #Lock# section. Offset is the stream position of the
        /// section's name.
        /// </summary>
        private struct structLocked {
            public long Offset;
            public bool[] Points;
            public bool[] Faces;
        }
		
        /// <summary>
        /// One float per point from a #Mass# section, in point order. Offset is where the section's
        /// name starts.
        /// </summary>
        private struct structMass {
            public long Offset;
            public float[] PointMass;
		}

        /// <summary>
        /// Per-point and per-face flags from a #Selected# section. The two counts are totalled
        /// while the flags are read, so they always equal the number of true entries.
        /// </summary>
        private struct structSelected {
            public long Offset;
			public int NoOfSelectedPoints;
			public int NoOfSelectedFaces;
			public bool[] Points;
			public bool[] Faces;
		}
		
		/// <summary>
		/// Pair of point indices. The parser never fills it, because #SharpEdges# sections are
		/// skipped by their byte count.
		/// </summary>
		private struct structEdge {
			public int Point1;
			public int Point2;
		}
		
        /// <summary>
        /// A source point. components and weights are parallel lists filled by
        /// PreProcessComponents: weights[k] is the raw byte that the component at index
        /// components[k] stores for this point.
        /// </summary>
        private struct structPoint {
			public float x;
			public float y;
			public float z;
			public int[] components;
			public byte[] weights;
			public int PointEnvelope;
		}

        /// <summary>
        /// Three floats plus a byte. Used for normals, animation frame points and the positions and
        /// normals resolved onto each face vertex.
        /// </summary>
        private struct structXYZ {
            public float x;
            public float y;
            public float z;
            public byte weight;
        }

        /// <summary>
        /// One UV set. UVFaces runs parallel to the LOD's Faces, and each entry holds exactly as
        /// many UV pairs as that face has vertices.
        /// </summary>
        private struct structUVSet {
            public long Offset;
            public int UVSetNo;
            public structUVFace[] UVFaces;
        }

        private struct structUVFace {
            public int NoOfUVPoints;
            public structUVPoint[] UVPoints;
        }

        private struct structUVSetUV {
            public int UVSetNo;
            public float u;
            public float v;
        }

        private struct structUVPoint {
            public float u;
            public float v;
        }
		
		private struct structUV {
			public float u;
			public float v;
		}

        /// <summary>
        /// One corner of a face. PositionIndex and NormalIndex start as indices into the LOD's
        /// Points and Normals, and PositionXYZ and NormalXYZ hold the values those indices pointed
        /// at when read. UV is the pair stored inline in the face record. The OBJ writers overwrite
        /// PositionIndex with their own running output counter.
        /// </summary>
        private struct structVertex
        {
            public structXYZ PositionXYZ;
            public structXYZ NormalXYZ;
            public structUV UV;
            public int PositionIndex;
            public int NormalIndex;
            public int VerticesIndex;
            public int UVIndex;
        }
		
		/// <summary>
		/// Section and Group are indices into the LOD's Sections/Textures and GroupNames, set by
		/// the preprocessors. Components lists, in component order, the index of each named
		/// selection that contains the face.
		/// </summary>
		private struct structFace
		{
			public int NoOfVertices;
            public structVertex [] Vertices;
			public string Texture;
			public string Material;
            public int Section;
            public int[] Components;
            public int Group;

            /// <summary>
            /// The argument is ignored. It only selects this constructor, which gives four vertex
            /// slots, one component slot and empty strings instead of the all-default field values.
            /// </summary>
            public structFace(int Dummy) {
				NoOfVertices = default(int);
                Vertices = new structVertex[4];
				Texture = "";
				Material = "";
                Section = default(int);
                Components = new int[1];
                Group = default(int);
			}
		};
		
		/// <summary>
		/// A name/value pair from a #Property# section. On disk each part occupies a fixed 64-byte
		/// field.
		/// </summary>
		private struct structProperty
		{
			public long Offset;
			public string Name;
			public string Value;
		}

        /// <summary>
        /// One animation frame: its time and one position per point of the LOD.
        /// </summary>
        private struct structFrame {
            public float FrameTime;
            public structXYZ[] Points;
        }

        /// <summary>
        /// FrameTimes[i] and Frames[i] describe the same frame. Both arrays grow together, by one
        /// entry for each #Animation# section.
        /// </summary>
        private struct structAnimations {
            public float[] FrameTimes;
            public structFrame[] Frames;
        }

        /// <summary>
        /// A named selection, read from any tagged section whose name isn't one of the known ones.
        /// Points and Faces hold one byte per point or face, and a nonzero byte means membership.
        /// For points the byte is also turned into a weight by (256 - b) / 255. NoOfPoints and
        /// NoOfFaces count the nonzero bytes.
        /// </summary>
        private struct structComponent
		{
			public long Offset;
			public string Name;
			public byte[] Points;
			public byte[] Faces;
            public int NoOfPoints;
            public int NoOfFaces;
            public int TAGS_Index;
		}

        /// <summary>
        /// The indices of the faces that share one texture string, built by PreProcessSections.
        /// TAGS_Index is the tag number ExportModo assigns to that texture.
        /// </summary>
        private struct structSection {
            public string Texture;
            public int[] Faces;
            public int TAGS_Index;
        }
		
		/// <summary>
		/// Name and counts for a face group. Group membership itself is kept as an index in each
		/// face and a string in structLOD.GroupNames.
		/// </summary>
		private struct structGroup
		{
			public string Name;
			public int NoOfFaces;
			public int NoOfPoints;
		}

        /// <summary>
        /// Everything parsed for one LOD. Textures and Sections are kept the same length and
        /// index-aligned. NoOf3PointFaces counts faces with three vertices and NoOf4PointFaces
        /// counts every other face. Sections, Textures and GroupNames stay null until the
        /// preprocessors run.
        /// </summary>
        private struct structLOD
        {
            public float Resolution;
            public string ResolutionType;
            public long Offset;
            public structPoint[] Points;
            public structXYZ[] Normals;
			public structFace[] Faces;
			public structSelected Selected;
			public structProperty[] Properties;
			public structMass Mass;
			public structEdge[] Edges;
			public structLocked Locked;
			public int NoOf3PointFaces;
			public int NoOf4PointFaces;
			public structComponent[] Components;
            public structUVSet[] UVSets;
            public structSection[] Sections;
            public string[] Textures;
			public string[] Materials;
			public string[] GroupNames;
			public int[] GroupNameFaceCounts;
			public string [] PointEnvelopes;
			public structAnimations Animations;
        }

        /// <summary>
        /// The opened file. Its name and folder determine the path of every output file.
        /// </summary>
        private FileInfo fi;

        /// <summary>
        /// The title is the product attribute followed by " v" and the four-part assembly version.
        /// </summary>
        public frmMain() {
            InitializeComponent();

            this.Text = AssemblyProduct + string.Format(" v{0}", AssemblyVersion);
        }

        #region Events
        /// <summary>
        /// Each stage here depends on the one before it. The header must be read before the check,
        /// the dictionary must exist before the scan looks up types, the scan must create LODs
        /// before the list is filled, and ProcessStream starts from the position the scan restores.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e) {
            toolStripStatusLabel.Text = "";
            bIsP3DM = false;

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "p3d files (*.p3d)|*.p3d|All files (*.*)|*.*";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = false;

            // Cancelling the dialog leaves the previous file's stream, LODs and list untouched.
            if (ofd.ShowDialog() == DialogResult.OK) {
                lbResolutions.Items.Clear();
                this.Text = AssemblyProduct + string.Format(" v{0}", AssemblyVersion);
                fi = new FileInfo(ofd.FileName);
                // Loads the whole file so that later steps can seek freely. Any earlier reader and
                // stream are closed first.
                ReadP3DtoMemory(fi.FullName, fi.Length);
                ReadHeader();
                // CheckP3DM reads the four characters right after the 12-byte header, which is the
                // tag of the first LOD. It then restores the position, so the scan searches from
                // there.
                if (CheckP3DM()) {
                    // The dictionary survives between opens, so it is only built on the first
                    // valid file.
                    if (dResolutions == null) {
                        DictionarySetups();
                    }
                    // Also validates Header.LODCount and creates a fresh LODs array, which drops
                    // all data from any earlier file.
                    QuickScanForP3DM(fi);

                    this.Text = AssemblyProduct + string.Format(" v{0}", AssemblyVersion) + " - " + fi.Name;

                    // Setting the first item as selected raises SelectedIndexChanged, which
                    // enables btnProcess.
                    PopulateListBox();

                    // Parses every LOD now. Processing later only reads the LODs array and never
                    // reads the stream again.
                    ProcessStream();
                }
                else {
                    // The list was already cleared, so nothing stays selectable for a file that
                    // fails the check.
                    toolStripStatusLabel.Text = fi.Name + " - NOT a P3DM mlod!";
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Exports each selected LOD. SelectedIndices come back in ascending order and equal LOD
        /// indices, because PopulateListBox adds one item per LOD in order.
        /// </summary>
        private void btnProcess_Click(object sender, EventArgs e) {
			for( int i = 0; i < lbResolutions.SelectedIndices.Count; i++ ){
                // A LOD read with zero faces has Faces null. It is skipped, since both
                // preprocessors and the writer index Faces.
                if ( LODs[lbResolutions.SelectedIndices[i]].Faces != null )
                {
                    // Sections must be built first: ExportModo reads Sections and Textures, and
                    // PreProcessComponents builds the group names ExportModo tags faces with.
                    PreProcessSections(lbResolutions.SelectedIndices[i]);
                    PreProcessComponents(lbResolutions.SelectedIndices[i]);
					ExportModo(lbResolutions.SelectedIndices[i]);
                }
            }

            // PreProcessComponents appends to per-face and per-point lists without checking for
            // entries already there. Clearing the list means another export needs the file opened
            // again, and opening rebuilds LODs from scratch.
            lbResolutions.Items.Clear();
            this.Text = AssemblyProduct + string.Format(" v{0}", AssemblyVersion);
            btnProcess.Enabled = false;
        }

        /// <summary>
        /// Keeps btnProcess usable only while at least one LOD is selected.
        /// </summary>
        private void lbResolutions_SelectedIndexChanged(object sender, EventArgs e) {
			if( lbResolutions.SelectedIndices.Count > 0 ){
				btnProcess.Enabled = true;
			}else{
				btnProcess.Enabled = false;
			}
        }
        #endregion

        #region Procedures
        /// <summary>
        /// Records where each LOD starts and reads its resolution without parsing it. The
        /// resolution is the last four bytes before the next LOD's signature, or the last four
        /// bytes of the file for the final LOD. The stream position is restored afterwards so
        /// ProcessStream can start from the same place.
        /// </summary>
        private void QuickScanForP3DM(FileInfo pFI) {
            // A count larger than the file's byte length can't be valid, and the check stops a
            // huge array from being allocated out of a corrupt header.
            if (Header.LODCount < 0 || Header.LODCount > ms.Length) {
                throw new InvalidDataException("Invalid LOD count in " + pFI.Name);
            }
            LODs = new structLOD[Header.LODCount];
            long pos = ms.Position;
            long[] offsets = null;

            // A byte-by-byte search for 0x50 0x33 0x44 0x4D, the ASCII spelling of the P3DM tag
            // that CheckP3DM tests. When a byte doesn't match, the search resumes at the next
            // unread byte.
            do {
                if (ms.Position < ms.Length) {
                    byte b = br.ReadByte();
                    if (b == 0x50) {
                        b = br.ReadByte();
                        if (b == 0x33) {
                            b = br.ReadByte();
                            if (b == 0x44) {
                                b = br.ReadByte();
                                if (b == 0x4D) {
                                    if (offsets != null) {
                                        int length = offsets.GetLength(0);
                                        Array.Resize<long>(ref offsets, length + 1);
                                        // The four signature bytes have just been read, so
                                        // Position - 4 is where the signature begins.
                                        offsets[length] = ms.Position - 4;
                                    }
                                    else {
                                        offsets = new long[1];
                                        offsets[0] = ms.Position - 4;
                                    }
                                }
                            }
                        }
                    }
                }

            } while (ms.Position < ms.Length);

			// Going back to the first LOD means the reads below are the only reads outside the
			// scan.
			ms.Position = pos;
			
			string resType;

            // Worked example: signatures at 12 and 5000 in a 9000-byte file. LOD 0's resolution is
            // read at 4996, just before the second signature, and LOD 1's at 8996, the file's last
            // four bytes.
            for (int i = 0; i < offsets.GetLength(0); i++) {
                if (i + 1 != offsets.GetLength(0)) {
                    ms.Position = offsets[i + 1] - 4;
                }
                else {
                    ms.Position = ms.Length - 4;
                }

                LODs[i].Offset = offsets[i];
				LODs[i].Resolution = br.ReadSingle();
                // When the resolution has no dictionary entry, ResolutionType stays null and the
                // LOD is labelled by its number everywhere.
                if ( dResolutions.TryGetValue(LODs[i].Resolution,out resType) )
                {
                    LODs[i].ResolutionType = resType;
                }
            }

            // Leaves the stream at the start of the first LOD, which is where ProcessStream
            // expects it.
            ms.Position = pos;
        }

        /// <summary>
        /// Replaces the shared stream with a new one holding the file's full contents, rewound to
        /// offset 0. The reader is closed before the stream it reads.
        /// </summary>
        private void ReadP3DtoMemory(String pFilename, long pFilesize) {
            if (br != null) {
                br.Close();
            }
            if (ms != null) {
                ms.Close();
            }

            // The size comes from FileInfo.Length, the same count of bytes that File.ReadAllBytes
            // returns.
            ms = new MemoryStream((int)pFilesize);
            ms.Write(File.ReadAllBytes(pFilename), 0, (int)pFilesize);
            ms.Seek(0, SeekOrigin.Begin);
            br = new BinaryReader(ms);
        }

        /// <summary>
        /// Reads four characters and two 32-bit integers, 12 bytes in all, and leaves the stream at
        /// the first LOD.
        /// </summary>
        private void ReadHeader() {
            Header = default(structP3DHeader);
            Header.Type = new StringBuilder().Append(br.ReadChars(4)).ToString();
            Header.Version = br.ReadInt32();
            Header.LODCount = br.ReadInt32();
        }

        /// <summary>
        /// Peeks four characters and puts Position back, so the tag is read again as part of the
        /// first LOD. Returns true only when they spell "P3DM".
        /// </summary>
        private bool CheckP3DM() {
            long pos = ms.Position;
            string type = new StringBuilder().Append(br.ReadChars(4)).ToString();
            ms.Position = pos;

            if (type == "P3DM") {
                bIsP3DM = true;
            }

            return bIsP3DM;
        }

        /// <summary>
        /// Keys are compared exactly, so each key must be the float value the file stores. Adding a
        /// key that is already present throws, which is why the table is built only once.
        /// </summary>
        private void DictionarySetups() {
            dResolutions = new Dictionary<float, string>();
            dResolutions.Add(1000f, "View Gunner");
            dResolutions.Add(1100f, "View Pilot");
            dResolutions.Add(1200f, "View Cargo");
            dResolutions.Add(10000f, "Stencil Shadow");
            dResolutions.Add(10010f, "Stencil Shadow 2");
            dResolutions.Add(11000f, "Shadow Volume");
            dResolutions.Add(11010f, "Shadow Volume 2");
            dResolutions.Add(1e13f, "Geometry");
            dResolutions.Add(1e15f, "Memory");
            dResolutions.Add(2e15f, "Land Contact");
            dResolutions.Add(3e15f, "Roadway");
            dResolutions.Add(4e15f, "Paths");
            dResolutions.Add(5e15f, "HitPoints");
            dResolutions.Add(6e15f, "View Geometry");
            dResolutions.Add(7e15f, "Fire Geometry");
            dResolutions.Add(8e15f, "View Cargo Geometry");
            dResolutions.Add(9e15f, "View Cargo Fire Geometry");
            dResolutions.Add(1e16f, "View Commander");
            dResolutions.Add(1.1e16f, "View Commander Geometry");
            dResolutions.Add(1.2e16f, "View Commander Fire Geometry");
            dResolutions.Add(1.3e16f, "View Pilot Geometry");
            dResolutions.Add(1.4e16f, "View Pilot Fire Geometry");
            dResolutions.Add(1.5e16f, "View Gunner Geometry");
            dResolutions.Add(1.6e16f, "View Gunner Fire Geometry");
        }

        /// <summary>
        /// Reads a zero-terminated string and always consumes the terminator. An empty string, a
        /// lone zero, returns null rather than "", so callers substitute "Default" or "".
        /// </summary>
        private string ReadAsciiz() {
            StringBuilder sb = new StringBuilder();

            int peek = br.PeekChar();
            char c;

            // At the end of the stream PeekChar returns -1, not 0, so this branch is taken and
            // ReadChar throws.
            if (peek != 0) {
                c = br.ReadChar();
                do {
                    sb.Append(c);
                    c = br.ReadChar();
                } while (Convert.ToInt32(c) != 0);
                return sb.ToString();
            }
            else {
                // Consumes the lone terminator so the stream moves on to the next field.
                c = br.ReadChar();
                return null;
            }
        }

        /// <summary>
        /// Adds one item per LOD in LOD order. A known type is shown with the resolution in
        /// exponent form, so 1e13 with "Geometry" becomes "1.00E+013 - Geometry". An unknown
        /// resolution is shown with one decimal, so 1.5 becomes "1.5".
        /// </summary>
        private void PopulateListBox() {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < Header.LODCount; i++) {
				// The builder is reused, so it is emptied before each item.
				sb.Remove(0, sb.Length);
				if ( LODs[i].ResolutionType != null ){
					sb.AppendFormat("{0:E2} - {1}", LODs[i].Resolution, LODs[i].ResolutionType);
				}else{
					sb.AppendFormat("{0:F1}", LODs[i].Resolution);
				}
				lbResolutions.Items.Add(sb.ToString());
            }

            // Selecting the first LOD by default enables processing at once.
            lbResolutions.SelectedIndex = 0;
        }

        /// <summary>
        /// Parses LOD after LOD, starting at the first LOD's tag. Each LOD is a header, points,
        /// normals and faces, then named sections up to #EndOfFile#, then its four-byte resolution.
        /// The loop ends after Header.LODCount LODs, so LODs must already have that length.
        /// </summary>
        private void ProcessStream() {
			int z = 0;					// z = LOD number - init at 0.

            do
            {
                //MIPMAP HEADER
				string t = new StringBuilder().Append(br.ReadChars(4)).ToString();
				// The version and reserved values, like the tag, are read only to advance the
				// stream.
				int version = br.ReadInt32();
				int reserved1 = br.ReadInt32();

				int noOfPoints = br.ReadInt32();
				int noOfNormals = br.ReadInt32();
				int noOfFaces = br.ReadInt32();
				int endHeader = br.ReadInt32();

				// Checks counts against a lower bound of bytes before allocating: 16 per point, 12
				// per normal and 64 per face. For example, 100 points, 50 normals and 20 faces
				// need at least 1600 + 600 + 1280 = 3480 bytes left. The long casts keep large
				// counts from overflowing int.
				long remaining = ms.Length - ms.Position;
				if (noOfPoints < 0 || noOfNormals < 0 || noOfFaces < 0 ||
					(long)noOfPoints * 16 + (long)noOfNormals * 12 + (long)noOfFaces * 64 > remaining) {
					throw new InvalidDataException("Invalid point, normal or face count in LOD " + z);
				}

				// Points always gets an array, possibly empty. Normals and Faces stay null when
				// their count is zero, and later code tests for that.
				LODs[z].Points = new structPoint[noOfPoints];
				if (noOfNormals != 0) {
					LODs[z].Normals = new structXYZ[noOfNormals];
				}

				if (noOfFaces != 0) {
					LODs[z].Faces = new structFace[noOfFaces];
                    int i;
                    for (i = 0; i < noOfFaces; i++) {
                        // Every face gets four vertex slots whatever its vertex count, so slot 3
                        // can be read even on a triangle.
                        LODs[z].Faces[i].Vertices = new structVertex[4];
                    }
				}

				// Each point takes 16 bytes: x, y and z, then a fourth 4-byte value that is read
				// and dropped.
				int x = 0;
                while (x < noOfPoints)
                {
					LODs[z].Points[x].x = br.ReadSingle();
					LODs[z].Points[x].y = br.ReadSingle();
					LODs[z].Points[x].z = br.ReadSingle();
					x++;
					br.ReadSingle();
                }

                // A do-while is safe here because the enclosing test guarantees at least one
                // normal.
                if (noOfNormals != 0) {
                    x = 0;
                    do {
						LODs[z].Normals[x].x = br.ReadSingle();
						LODs[z].Normals[x].y = br.ReadSingle();
						LODs[z].Normals[x].z = br.ReadSingle();
						x++;
                    } while (x < noOfNormals);
                }

                if (noOfFaces != 0) {
                    x = 0;
                    int noOfVertices;
                    int position1, normal1;
                    float u = 0f, v = 0f;
                    do {
                        // The count has to fit the four slots allocated above. Counts of 0 to 4
                        // pass, and anything else stops the load with an exception.
                        noOfVertices = br.ReadInt32();
						if (noOfVertices < 0 || noOfVertices > LODs[z].Faces[x].Vertices.Length) {
							throw new InvalidDataException("Invalid vertex count in face " + x + " of LOD " + z);
						}
						LODs[z].Faces[x].NoOfVertices = noOfVertices;
                        // Only a count of exactly 3 counts as a triangle. Every other count,
                        // including 4, goes to NoOf4PointFaces.
                        if (noOfVertices == 3) {
							LODs[z].NoOf3PointFaces++;
                        }
                        else {
							LODs[z].NoOf4PointFaces++;
                        }

                        // Each stored vertex takes 16 bytes: point index, normal index, u and v.
                        for (int i = 0; i < noOfVertices; i++) {
                            position1 = br.ReadInt32();
                            normal1 = br.ReadInt32();
                            u = br.ReadSingle();
                            v = br.ReadSingle();

							LODs[z].Faces[x].Vertices[i].PositionIndex = position1;
							LODs[z].Faces[x].Vertices[i].NormalIndex = normal1;
							LODs[z].Faces[x].Vertices[i].UV.u = u;
							LODs[z].Faces[x].Vertices[i].UV.v = v;
							// An out-of-range point index keeps its raw value but leaves the
							// resolved position at zero.
							if( position1 >= 0 & position1 <= LODs[z].Points.GetUpperBound(0) ){
								LODs[z].Faces[x].Vertices[i].PositionXYZ.x = LODs[z].Points[position1].x;
								LODs[z].Faces[x].Vertices[i].PositionXYZ.y = LODs[z].Points[position1].y;
								LODs[z].Faces[x].Vertices[i].PositionXYZ.z = LODs[z].Points[position1].z;
							}
							// Normals is null when the LOD has no normals, so that is tested
							// before the range check.
							if( LODs[z].Normals != null && normal1 >= 0 & normal1 <= LODs[z].Normals.GetUpperBound(0) ){
								LODs[z].Faces[x].Vertices[i].NormalXYZ.x = LODs[z].Normals[normal1].x;
								LODs[z].Faces[x].Vertices[i].NormalXYZ.y = LODs[z].Normals[normal1].y;
								LODs[z].Faces[x].Vertices[i].NormalXYZ.z = LODs[z].Normals[normal1].z;
							}
							
                        }

                        // A triangle still uses four 16-byte vertex slots on disk. The unused
                        // fourth slot is skipped, so every face's vertex block is 64 bytes.
                        if (noOfVertices == 3) {
                            br.ReadInt32();
                            br.ReadInt32();
                            br.ReadInt32();
                            br.ReadInt32();
                        }

						// Four bytes follow the vertex block and are skipped. Then come the
						// texture and material strings.
						br.ReadBytes(4);
                        string tex = ReadAsciiz();
                        string mat = ReadAsciiz();

						// A face with an empty texture or material string is stored as "Default".
						// PreProcessSections then puts all such faces in one "Default" section.
						if ( tex == null )
						{
							tex = "Default";
						}
						if ( mat == null )
						{
							mat = "Default";
						}

						LODs[z].Faces[x].Texture = tex;
						LODs[z].Faces[x].Material = mat;
						x++;
                    } while (x < noOfFaces);
                }
                string name;

                // Five characters are read past before the first section name. The loop below then
                // expects a name to come next.
                string Tag = new string(br.ReadChars(5));

                int noofbytes;
                float frameTime;
                int noOfUVPoints;
                int UVSetNo;
                int n;
				int len;
                int frame;
                // Reads named sections until #EndOfFile#. Each known section is a name, a 32-bit
                // byte count and a payload, followed by one more byte that each case consumes. Any
                // other name is parsed as a named selection.
                do
                {
                    // Saved before the name is read, so the section Offset fields point at the
                    // section's name.
                    long startPos = ms.Position;

                    name = ReadAsciiz();
                    switch (name)
                    {
                        // The count after #EndOfFile# is consumed. The continue jumps to the loop
                        // test, which ends the section loop.
                        case "#EndOfFile#":
                            {
								br.ReadInt32();
                                continue;
                            }
                        case "#Selected#":
                            {
                                // Each #Selected# section replaces the flag arrays, but its counts
                                // keep adding to the LOD's totals.
                                LODs[z].Selected.Offset = startPos;
								LODs[z].Selected.Points = new bool[noOfPoints];
								LODs[z].Selected.Faces = new bool[noOfFaces];
                                noofbytes = br.ReadInt32();
                                for (x = 0; x < noOfPoints; x++)
                                {
                                    bool flag = br.ReadBoolean();
									LODs[z].Selected.Points[x] = flag;
									if( flag == true ){
										LODs[z].Selected.NoOfSelectedPoints++;
									}
                                }
                                for (x = 0; x < noOfFaces; x++)
                                {
									bool faceFlag = br.ReadBoolean();
									LODs[z].Selected.Faces[x] = faceFlag;
									if( faceFlag == true ){
										LODs[z].Selected.NoOfSelectedFaces++;
									}
                                }
                                // The extra byte after the payload, read the same way by each
                                // section case.
                                br.ReadByte();
                                continue;
                            }
                        // Skipped entirely, using the payload length the section declares.
                        case "#SharpEdges#": {
                                noofbytes = br.ReadInt32();
                                br.ReadBytes(noofbytes);
                                br.ReadByte();

                                continue;
                            }
                        // One float per point. The payload's size comes from the point count, not
                        // from noofbytes.
                        case "#Mass#": {
                                LODs[z].Mass.Offset = startPos;
								LODs[z].Mass.PointMass = new float[noOfPoints];
								noofbytes = br.ReadInt32();
                                for (x = 0; x < noOfPoints; x++)
                                {
									LODs[z].Mass.PointMass[x] = br.ReadSingle();
                                }
                                br.ReadByte();

                                continue;
                            }
                        // Name and value are each stored in a 64-byte field. ReadAsciiz consumes
                        // the text and its terminator, and the seek skips the rest. For example,
                        // the name "class" uses 6 bytes, so the seek moves 58 more.
                        case "#Property#": {
								if( LODs[z].Properties == null )
								{
									LODs[z].Properties = new structProperty[1];
                                    LODs[z].Properties[0].Offset = startPos;
									noofbytes = br.ReadInt32();
                                    LODs[z].Properties[0].Name = ReadAsciiz() ?? "";
                                    // Lengths are in characters, and the seek assumes one byte per
                                    // character. A null string was already replaced by "", so an
                                    // empty field consumes 1 byte and seeks 63.
                                    ms.Seek(63 - LODs[z].Properties[0].Name.Length, SeekOrigin.Current);
                                    LODs[z].Properties[0].Value = ReadAsciiz() ?? "";
                                    ms.Seek(63 - LODs[z].Properties[0].Value.Length, SeekOrigin.Current);
								}else{
									n = LODs[z].Properties.GetLength(0);
									Array.Resize<structProperty>(ref LODs[z].Properties, n + 1);
									LODs[z].Properties[n].Offset = startPos;
									noofbytes = br.ReadInt32();
									LODs[z].Properties[n].Name = ReadAsciiz() ?? "";
									ms.Seek(63 - LODs[z].Properties[n].Name.Length, SeekOrigin.Current);
									LODs[z].Properties[n].Value = ReadAsciiz() ?? "";
									ms.Seek(63 - LODs[z].Properties[n].Value.Length, SeekOrigin.Current);
								}
								br.ReadByte();

                                continue;
                            }
                        // Here startPos is reset to just after the name, so UVSet offsets point at
                        // the byte count rather than at the name as other sections do.
                        case "#UVSet#": {
                                startPos = ms.Position;
                                noofbytes = br.ReadInt32();
                                UVSetNo = br.ReadInt32();
                                n = 0;

                                if (LODs[z].UVSets == null) {
                                    LODs[z].UVSets = new structUVSet[1];
                                }
                                else {
                                    n = LODs[z].UVSets.GetLength(0);
                                    Array.Resize<structUVSet>(ref LODs[z].UVSets, n + 1);
                                }

                                LODs[z].UVSets[n].Offset = startPos;
                                LODs[z].UVSets[n].UVSetNo = UVSetNo;
                                LODs[z].UVSets[n].UVFaces = new structUVFace[noOfFaces];

                                for (x = 0; x < noOfFaces; x++) {
                                    // Each face's UV count is its vertex count from the face
                                    // records above, so faces must be parsed before any #UVSet#.
                                    noOfUVPoints = LODs[z].Faces[x].NoOfVertices;
                                    LODs[z].UVSets[n].UVFaces[x].NoOfUVPoints = noOfUVPoints;
                                    LODs[z].UVSets[n].UVFaces[x].UVPoints = new structUVPoint[noOfUVPoints];

                                    for (int i = 0; i < noOfUVPoints; i++) {
                                        LODs[z].UVSets[n].UVFaces[x].UVPoints[i].u = br.ReadSingle();
                                        LODs[z].UVSets[n].UVFaces[x].UVPoints[i].v = br.ReadSingle();
                                    }
                                }

								br.ReadByte();

                                continue;
                            }
                        // Same layout as #Selected#: one flag per point, one per face, then the
                        // extra byte. Counts aren't kept here.
                        case "#Lock#":
                            {
								LODs[z].Locked.Offset = startPos;
								LODs[z].Locked.Points = new bool[noOfPoints];
								LODs[z].Locked.Faces = new bool[noOfFaces];
								noofbytes = br.ReadInt32();
                                for (x = 0; x < noOfPoints; x++)
                                {
									LODs[z].Locked.Points[x] = br.ReadBoolean();
                                }
                                for (x = 0; x < noOfFaces; x++)
                                {
									LODs[z].Locked.Faces[x] = br.ReadBoolean();
                                }
                                br.ReadByte();
                                continue;
                            }
                        // Each occurrence appends one frame, so frame order is the order of the
                        // sections in the file.
                        case "#Animation#":
                            {
                                if (LODs[z].Animations.Frames != null)
                                {
                                    frame = LODs[z].Animations.Frames.GetLength(0);
                                    Array.Resize<structFrame>(ref LODs[z].Animations.Frames, frame + 1);
                                    Array.Resize<float>(ref LODs[z].Animations.FrameTimes, frame + 1);
                                }
                                else
                                {
									LODs[z].Animations.Frames = new structFrame[1];
									LODs[z].Animations.FrameTimes = new float[1];
                                    frame = 0;
                                }

                                noofbytes = br.ReadInt32();
                                frameTime = br.ReadSingle();
                                LODs[z].Animations.FrameTimes[frame] = frameTime;
                                LODs[z].Animations.Frames[frame].FrameTime = frameTime;
								// A frame always holds one position per point of the LOD.
								LODs[z].Animations.Frames[frame].Points = new structXYZ[noOfPoints];
								for (x = 0; x < noOfPoints; x++){
									LODs[z].Animations.Frames[frame].Points[x].x = br.ReadSingle();
									LODs[z].Animations.Frames[frame].Points[x].y = br.ReadSingle();
									LODs[z].Animations.Frames[frame].Points[x].z = br.ReadSingle();
								}
                                br.ReadByte();
                                continue;
                            }
                        // Any unrecognised name becomes a component: one byte per point, then one
                        // per face. The nonzero bytes are counted as they are read.
                        default:
							noofbytes = br.ReadInt32();
							// The two branches do the same thing. The first creates the array, and
							// the second grows it by one and fills the new last entry.
							if( LODs[z].Components == null )
                            {		// If no Component Data exists for this resolution
								LODs[z].Components = new structComponent[1];
								LODs[z].Components[0].Points = new byte[noOfPoints];
								LODs[z].Components[0].Faces = new byte[noOfFaces];
								LODs[z].Components[0].Offset = startPos;
								LODs[z].Components[0].Name = name;
								
								for (x = 0; x < noOfPoints; x++){
									LODs[z].Components[0].Points[x] = br.ReadByte();
									if( LODs[z].Components[0].Points[x] != 0x00 ){
										LODs[z].Components[0].NoOfPoints++;
									}
								}
								for (x = 0; x < noOfFaces; x++){
									LODs[z].Components[0].Faces[x] = br.ReadByte();
									if( LODs[z].Components[0].Faces[x] != 0x00 ){
										LODs[z].Components[0].NoOfFaces++;
									}
								}
                            }else{      // If this is not the first Component Data found for this resolution
								len = LODs[z].Components.GetLength(0);
								Array.Resize<structComponent>(ref LODs[z].Components, len + 1);
								LODs[z].Components[len].Offset = startPos;
								LODs[z].Components[len].Name = name;
								LODs[z].Components[len].Points = new byte[noOfPoints];
								LODs[z].Components[len].Faces = new byte[noOfFaces];
								
								for (x = 0; x < noOfPoints; x++){
									LODs[z].Components[len].Points[x] = br.ReadByte();
									if( LODs[z].Components[len].Points[x] != 0x00 ){
										LODs[z].Components[len].NoOfPoints++;
									}
								}
								for (x = 0; x < noOfFaces; x++){
									LODs[z].Components[len].Faces[x] = br.ReadByte();
									if( LODs[z].Components[len].Faces[x] != 0x00 ){
										LODs[z].Components[len].NoOfFaces++;
									}
								}
							}
							// The extra byte after a component payload, as in the other sections.
							br.ReadByte();
							
                            continue;
                    }
                } while (name != "#EndOfFile#");

                // The same float QuickScanForP3DM already read. Consuming it leaves the stream at
                // the next LOD's tag.
                br.ReadSingle();    //LOD resolution

				// The outer loop reads exactly Header.LODCount LODs and then stops.
				z++;
            } while (z < Header.LODCount);
		}


		/// <summary>
		/// Groups faces by texture string in order of first appearance. Faces[i].Section is the
		/// index shared by Textures and Sections. Worked example: faces with textures A, B, A give
		/// Textures [A, B], Sections[0].Faces [0, 2], Sections[1].Faces [1], and face sections 0,
		/// 1, 0.
		/// </summary>
		private void PreProcessSections(int lodno)
		{
			int faceCount = LODs[lodno].Faces.GetLength(0);
			int found = -1;
			int found2 = -1;

			for( int i = 0; i < faceCount; i++ ){
				// The first face seeds both arrays. The lookup below then finds it at index 0 and
				// records the face there.
				if( LODs[lodno].Sections == null ){
					LODs[lodno].Sections = new structSection[1];
					LODs[lodno].Textures = new string[1];
					LODs[lodno].Textures[0] = LODs[lodno].Faces[i].Texture;
					LODs[lodno].Sections[0].Texture = LODs[lodno].Faces[i].Texture;
				}
				// Exact, case-sensitive string match, so textures that differ only in letter case
				// become separate sections.
				found = Array.IndexOf<string>(LODs[lodno].Textures, LODs[lodno].Faces[i].Texture);
				if( found != -1 ){
                    LODs[lodno].Faces[i].Section = found;
					// The membership test keeps a face from being listed twice if the same LOD is
					// grouped again.
					if (LODs[lodno].Sections[found].Faces != null) {
						found2 = Array.IndexOf<int>(LODs[lodno].Sections[found].Faces, i);
						if( found2 == -1 ){		// If not found
							int len = LODs[lodno].Sections[found].Faces.GetLength(0);
							Array.Resize<int>(ref LODs[lodno].Sections[found].Faces, len + 1);
							LODs[lodno].Sections[found].Faces[len] = i;
						}
					}else{
						LODs[lodno].Sections[found].Faces = new int[1];
						LODs[lodno].Sections[found].Faces[0] = i;
					}
				}else{
					// A new texture grows Textures and Sections together, which keeps them
					// index-aligned.
					int len = LODs[lodno].Textures.GetLength(0);
					Array.Resize<string>(ref LODs[lodno].Textures, len + 1);
                    Array.Resize<structSection>(ref LODs[lodno].Sections, len + 1);
					LODs[lodno].Textures[len] = LODs[lodno].Faces[i].Texture;
					LODs[lodno].Sections[len].Texture = LODs[lodno].Faces[i].Texture;
                    LODs[lodno].Faces[i].Section = len;
					LODs[lodno].Sections[len].Faces = new int[1];
					LODs[lodno].Sections[len].Faces[0] = i;
				}
			}
		}

		/// <summary>
		/// Does nothing when the LOD has no components, leaving GroupNames null and every face's
		/// Group at 0. Otherwise it records the components of each face, names a group after each
		/// distinct combination, and gives each point its components and weight bytes.
		/// </summary>
		private void PreProcessComponents(int lodno)
		{
			if ( LODs[lodno].Components != null ){
				int componentCount = LODs[lodno].Components.GetLength(0);
				int faceCount = LODs[lodno].Faces.GetLength(0);

				if( LODs[lodno].Components == null ){
					LODs[lodno].Components = new structComponent[1];
					LODs[lodno].Components[0].Name = "Default";
					LODs[lodno].Components[0].Faces = new byte[LODs[lodno].Faces.GetLength(0)];
					for( int i = 0; i < LODs[lodno].Faces.GetLength(0); i++ ){
						LODs[lodno].Components[0].Faces[i] = 0x01;
					}
				}else{
					// Only a face byte of exactly 1 counts as membership here. Components are
					// appended in component order, which fixes the order of the names in each
					// group name.
					for( int i = 0; i < componentCount; i++ ){
						for( int j = 0; j < faceCount; j++ ){
							if( LODs[lodno].Components[i].Faces[j] == 1 ){
								if( LODs[lodno].Faces[j].Components != null ){
									int count = LODs[lodno].Faces[j].Components.GetLength(0);
									Array.Resize<int>(ref LODs[lodno].Faces[j].Components,count+1);
									LODs[lodno].Faces[j].Components[count] = i;
								}else{
									LODs[lodno].Faces[j].Components = new int [1];
									LODs[lodno].Faces[j].Components[0] = i;
								}
							}
						}
					}
				}
				int found;
				int k;
				// A group's name joins the face's component names with commas, in component order.
				// A face in "body" and "door" gets "body,door", and a face in no component gets
				// "Default". Identical names share one GroupNames entry, and Faces[i].Group is its
				// index.
				for( int i = 0; i < faceCount; i++ ){
                    StringBuilder sb = new StringBuilder();
                    if (LODs[lodno].Faces[i].Components != null) {
						string groupCompName;
						k = LODs[lodno].Faces[i].Components.GetLength(0);
						for (int j = 0; j < k; j++) {
							int compRef = LODs[lodno].Faces[i].Components[j];
							groupCompName = LODs[lodno].Components[compRef].Name;
							if (j + 1 >= k) {
                                sb.Append(groupCompName);
							}else{
                                sb.Append(groupCompName + ",");
							}
						}
                    }
                    else {
						sb.Append("Default");
					}

					// New names are appended, so group indices follow the order in which faces
					// first show each combination.
					if( LODs[lodno].GroupNames != null ){
						found = Array.IndexOf<string>(LODs[lodno].GroupNames, sb.ToString());
						if( found != -1 ){
							LODs[lodno].Faces[i].Group = found;
						}else{
							k = LODs[lodno].GroupNames.GetLength(0);
							Array.Resize<string>(ref LODs[lodno].GroupNames, k+1);
							LODs[lodno].GroupNames[k] = sb.ToString();
							LODs[lodno].Faces[i].Group = k;
						}
					}else{
						LODs[lodno].GroupNames = new string [1];
                        LODs[lodno].GroupNames[0] = sb.ToString();
                        LODs[lodno].Faces[i].Group = 0;
					}
				}

                // Every nonzero point byte adds the component index and the raw byte to the
                // point's parallel lists, in component order.
                int noOfPoints = LODs[lodno].Points.GetLength(0);

                for (int i = 0; i < componentCount; i++) {
                    for (int j = 0; j < noOfPoints; j++) {
                        byte weight = LODs[lodno].Components[i].Points[j];
                        if (weight != 0) {
                            if (LODs[lodno].Points[j].components != null) {
                                int length = LODs[lodno].Points[j].components.GetLength(0);
                                Array.Resize<int>(ref LODs[lodno].Points[j].components, length + 1);
                                Array.Resize<byte>(ref LODs[lodno].Points[j].weights, length + 1);
                                LODs[lodno].Points[j].components[length] = i;
                                LODs[lodno].Points[j].weights[length] = weight;
                            }
                            else {
                                LODs[lodno].Points[j].components = new int[1];
                                LODs[lodno].Points[j].weights = new byte[1];

                                LODs[lodno].Points[j].components[0] = i;
                                LODs[lodno].Points[j].weights[0] = weight;
                            }
                        }
                    }
                }
			}
		}

        private void PreProcessUVs(int lodno)
        { 
        
        }

		/// <summary>
		/// Writes an OBJ with one shared vertex per source point and the normals as stored, with
		/// faces referencing them 1-based. The file sits next to the source and is named from its
		/// name minus four characters, a LOD label and "-simple".
		/// </summary>
		private void ExportSimple(int lodno)
		{
			// Drops the last four characters of the file name, so "tank.p3d" becomes "tank".
			string filenameBase = fi.Name.Substring(0, fi.Name.Length - 4);
			float resolution = LODs[lodno].Resolution;
			if (LODs[lodno].ResolutionType != null) {
                filenameBase = filenameBase + "-" + LODs[lodno].ResolutionType;
            }
            else {
				// Unnamed resolutions above 12000 are written in exponent form and others with one
				// decimal: 20000 becomes "2.00E+004" and 1.5 becomes "1.5". The same rule is used
				// in every writer.
				if ( resolution > 12000.00f )
				{
					filenameBase = filenameBase + "-" + resolution.ToString("E2");
				}else{
					filenameBase = filenameBase + "-" + resolution.ToString("F1");
				}
			}

            string obj = fi.DirectoryName + "\\" + filenameBase + "-simple.obj";
            string mtl = fi.DirectoryName + "\\" + filenameBase + "-simple.mtl";

            using (StreamWriter s = File.CreateText(obj))
            {
				s.WriteLine("#p3dm2lxo" + string.Format(" v{0}", AssemblyVersion) + " by Pellenor.");
				s.WriteLine();

                //Verticies
                int pointCount = LODs[lodno].Points.GetLength(0);
				for (int i = 0; i < pointCount; i++)
                {
					// Only x is negated, mirroring the model. Normals below are written unchanged.
					float x = LODs[lodno].Points[i].x * -1f;
					float y = LODs[lodno].Points[i].y;
					float z = LODs[lodno].Points[i].z;
					s.WriteLine("v {0} {1} {2}", x, y, z);
				}
				s.WriteLine();
				
                //Normals
                if (LODs[lodno].Normals != null) {
                    int normalcount = LODs[lodno].Normals.GetLength(0);
                    for (int i = 0; i < normalcount; i++)
                    {
						float x = LODs[lodno].Normals[i].x;
						float y = LODs[lodno].Normals[i].y;
						float z = LODs[lodno].Normals[i].z;
						s.WriteLine("vn {0} {1} {2}", x, y, z);
					}
                }
                s.WriteLine();
                                
				int faceNoOfPoints;
				int positionIndex, normalIndex;
				int faceCount = LODs[lodno].Faces.GetLength(0);

                // OBJ indices start at 1, so the stored 0-based indices get 1 added. "p//n" gives
                // a position and a normal with no texture coordinate.
                for (int i = 0; i < faceCount; i++)
                {
					faceNoOfPoints = LODs[lodno].Faces[i].NoOfVertices;
					s.Write("f ");
					for (int j = 0; j < faceNoOfPoints; j++)
					{
						positionIndex = LODs[lodno].Faces[i].Vertices[j].PositionIndex + 1;
						normalIndex = LODs[lodno].Faces[i].Vertices[j].NormalIndex + 1;
						if (j == faceNoOfPoints - 1) {
                            s.Write("{0}//{1}", positionIndex, normalIndex);
						}
						else {
                            s.Write("{0}//{1} ", positionIndex, normalIndex);
						}
					}
					s.WriteLine();
				}
            }
		}

        /// <summary>
        /// Writes an MTL with one material per texture and an OBJ that repeats a vertex for every
        /// face corner. Faces are written grouped first by texture section and then by component
        /// group. PreProcessSections and PreProcessComponents must have run, and the LOD must have
        /// at least one UV set.
        /// </summary>
        private void Export(int lodno)
		{
			string filenameBase = fi.Name.Substring(0, fi.Name.Length - 4);
			float resolution = LODs[lodno].Resolution;
			if (LODs[lodno].ResolutionType != null) {
                filenameBase = filenameBase + "-" + LODs[lodno].ResolutionType;
            }
            else {
				if ( resolution > 12000.00f )
				{
					filenameBase = filenameBase + "-" + resolution.ToString("E2");
				}else{
					filenameBase = filenameBase + "-" + resolution.ToString("F1");
				}
			}

            string obj = fi.DirectoryName + "\\" + filenameBase + ".obj";
            string mtl = fi.DirectoryName + "\\" + filenameBase + ".mtl";

            // Each material is named after its texture string and uses that string as its diffuse
            // map. A null entry becomes a plain "Default" material.
            using (StreamWriter s = File.CreateText(mtl))
            {
                if (LODs[lodno].Textures != null) {
					for( int i = 0; i < LODs[lodno].Textures.GetLength(0); i++ ){
						if( LODs[lodno].Textures[i] != null ){
							s.WriteLine("#p3dm2lxo" + string.Format(" v{0}", AssemblyVersion) + " by Pellenor.");
							s.WriteLine("newmtl " + LODs[lodno].Textures[i]);
							s.WriteLine("Ka 0 0 0");
							s.WriteLine("Kd 1 1 1");
							s.WriteLine("Ks 0 0 0");
							s.WriteLine("d 1");
							s.WriteLine("illum 1");
							s.WriteLine("map_Kd " + LODs[lodno].Textures[i]);
							s.WriteLine();
						}else{
							s.WriteLine("newmtl Default");
							s.WriteLine("Ka 0 0 0");
							s.WriteLine("Kd 1 1 1");
							s.WriteLine("Ks 0 0 0");
							s.WriteLine("d 1");
							s.WriteLine("illum 1");
							s.WriteLine();
						}
                    }
                }else{
					s.WriteLine("newmtl Default");
					s.WriteLine("Ka 0 0 0");
					s.WriteLine("Kd 1 1 1");
					s.WriteLine("Ks 0 0 0");
					s.WriteLine("d 1");
					s.WriteLine("illum 1");
					s.WriteLine();
				}
            }
			
			int pointCount = LODs[lodno].Points.GetLength(0);
			
			using (StreamWriter s = File.CreateText(obj))
            {
				s.WriteLine("#p3dm2lxo" + string.Format(" v{0}", AssemblyVersion) + " by Pellenor.");
				s.WriteLine();
				// References the material file by the full path built above, not by a name
				// relative to the OBJ.
				s.WriteLine("mtllib " + mtl);
				s.WriteLine();
                int point = 0;
				
				//Verticies
				int faceCount = LODs[lodno].Faces.GetLength(0);
                float x, y, z;
				
                // Writes one vertex per face corner. It also rewrites each PositionIndex to that
                // running 0-based counter, so afterwards PositionIndex no longer refers to Points.
                for (int i = 0; i < faceCount; i++)
                {
                    int faceNoOfPoints = LODs[lodno].Faces[i].NoOfVertices;

                    for (int j = 0; j < faceNoOfPoints; j++)
                    {
						x = LODs[lodno].Faces[i].Vertices[j].PositionXYZ.x * -1f;
						y = LODs[lodno].Faces[i].Vertices[j].PositionXYZ.y;
						z = LODs[lodno].Faces[i].Vertices[j].PositionXYZ.z;
						LODs[lodno].Faces[i].Vertices[j].PositionIndex = point++;
						s.WriteLine("v {0} {1} {2}", x, y, z);
					}
				}
				s.WriteLine();
                
                //UVs
                int UVFaceCount = LODs[lodno].UVSets[0].UVFaces.GetLength(0);
                int UV = 0;
                // Takes UVs from the first UV set only, one per face corner in the same face order
                // as the vertices above.
                for (int i = 0; i < UVFaceCount; i++) {
					int noOfUVs = LODs[lodno].UVSets[0].UVFaces[i].NoOfUVPoints;

                    for (int j = 0; j < noOfUVs; j++)
                    {
						float tu = LODs[lodno].UVSets[0].UVFaces[i].UVPoints[j].u;
						// Flips v, so 0.25 becomes 0.75.
						float tv = 1f - LODs[lodno].UVSets[0].UVFaces[i].UVPoints[j].v;
						// Because vertices and UVs are both counted once per face corner in the
						// same order, each UVIndex ends up equal to the new PositionIndex.
						LODs[lodno].Faces[i].Vertices[j].UVIndex = UV++;
						s.WriteLine("vt {0} {1}", tu, tv);
					}
				}
				s.WriteLine();

				//Normals
				faceCount = LODs[lodno].Faces.GetLength(0);
                float nx, ny, nz;
				
                // One normal line per face corner, from the values resolved when the faces were
                // read.
                for (int i = 0; i < faceCount; i++)
                {
                    int faceNoOfPoints = LODs[lodno].Faces[i].NoOfVertices;

                    for (int j = 0; j < faceNoOfPoints; j++)
                    {
						nx = LODs[lodno].Faces[i].Vertices[j].NormalXYZ.x;
						ny = LODs[lodno].Faces[i].Vertices[j].NormalXYZ.y;
						nz = LODs[lodno].Faces[i].Vertices[j].NormalXYZ.z;
						s.WriteLine("vn {0} {1} {2}", nx, ny, nz);
					}
				}
                s.WriteLine();              

                //faces

                int texturecount = LODs[lodno].Textures.GetLength(0);
                // One usemtl block per section. Sections and Textures have the same length, so i
                // indexes both.
                for (int i = 0; i < texturecount; i++) {
					s.WriteLine("usemtl " + LODs[lodno].Sections[i].Texture);
					s.WriteLine();
					
					//groupname go here
					int[] gps = null;
					// Collects the distinct groups used by this section's faces, in order of first
					// appearance.
					for( int j = 0; j < LODs[lodno].Sections[i].Faces.GetLength(0);j++ ){
						int faceno_s = LODs[lodno].Sections[i].Faces[j];
						int gpsref = LODs[lodno].Faces[faceno_s].Group;
						if( gps != null ){
							int gpsexists = Array.IndexOf<int>(gps, gpsref);
							if( gpsexists == -1 ){
								int len = gps.GetLength(0);
								Array.Resize<int>(ref gps, len+1);
								gps[len] = gpsref;
							}
						}else{
							gps = new int[1];
							gps[0] = gpsref;
						}

					}

					// Each group heading is followed only by this section's faces that belong to
					// the group.
					for( int j = 0; j < gps.GetLength(0); j++ ){
						int gpsno = gps[j];
						string gpsName = LODs[lodno].GroupNames[gpsno];
						string[] nameParts = gpsName.Split(',');
						gpsName = "";
						foreach( string bit in nameParts ){
							// Each component name has its spaces turned into underscores, and the
							// names are joined with spaces. "left door,body" becomes "g left_door
							// body " with a trailing space.
							gpsName = gpsName + bit.Replace(' ','_') + " ";
						}
						s.WriteLine("g " + gpsName);
						s.WriteLine();
						
						//faces
						for ( int p = 0;p < LODs[lodno].Sections[i].Faces.GetLength(0);p++ ){
							int faceno = LODs[lodno].Sections[i].Faces[p];
							int gpsref2 = LODs[lodno].Faces[faceno].Group;
							if( gpsref2 == gpsno ){
								// A count of exactly 3 writes three corners. Any other count
								// writes four, reading slot 3, which always exists.
								if( LODs[lodno].Faces[faceno].NoOfVertices == 3 ){
									//triangles
									int p1 = LODs[lodno].Faces[faceno].Vertices[0].PositionIndex + 1;
									int p2 = LODs[lodno].Faces[faceno].Vertices[1].PositionIndex + 1;
									int p3 = LODs[lodno].Faces[faceno].Vertices[2].PositionIndex + 1;

									int u1 = LODs[lodno].Faces[faceno].Vertices[0].UVIndex;
									int u2 = LODs[lodno].Faces[faceno].Vertices[1].UVIndex;
									int u3 = LODs[lodno].Faces[faceno].Vertices[2].UVIndex;

									int n1 = LODs[lodno].Faces[faceno].Vertices[0].NormalIndex + 1;
									int n2 = LODs[lodno].Faces[faceno].Vertices[1].NormalIndex + 1;
									int n3 = LODs[lodno].Faces[faceno].Vertices[2].NormalIndex + 1;
									// The position index also fills the texture slot. That is the
									// matching UV line, because UVIndex + 1 equals PositionIndex +
									// 1 after the renumbering above.
									s.WriteLine("f {0}/{1}/{2} {3}/{4}/{5} {6}/{7}/{8}" , p1, p1, n1
																						, p2, p2, n2
																						, p3, p3, n3
                                    );
								}else{
									//n_gons
									int p1 = LODs[lodno].Faces[faceno].Vertices[0].PositionIndex + 1;
									int p2 = LODs[lodno].Faces[faceno].Vertices[1].PositionIndex + 1;
									int p3 = LODs[lodno].Faces[faceno].Vertices[2].PositionIndex + 1;
									int p4 = LODs[lodno].Faces[faceno].Vertices[3].PositionIndex + 1;

									int u1 = LODs[lodno].Faces[faceno].Vertices[0].UVIndex;
									int u2 = LODs[lodno].Faces[faceno].Vertices[1].UVIndex;
									int u3 = LODs[lodno].Faces[faceno].Vertices[2].UVIndex;
									int u4 = LODs[lodno].Faces[faceno].Vertices[3].UVIndex;

									int n1 = LODs[lodno].Faces[faceno].Vertices[0].NormalIndex + 1;
									int n2 = LODs[lodno].Faces[faceno].Vertices[1].NormalIndex + 1;
									int n3 = LODs[lodno].Faces[faceno].Vertices[2].NormalIndex + 1;
									int n4 = LODs[lodno].Faces[faceno].Vertices[3].NormalIndex + 1;
									s.WriteLine("f {0}/{1}/{2} {3}/{4}/{5} {6}/{7}/{8} {9}/{10}/{11}"	, p1, p1, n1
																										, p2, p2, n2
																										, p3, p3, n3
																										, p4, p4, n4
                                    );
								}
							}
						}
					}
				}
			}
			
		}

		/// <summary>
		/// Writes the same MTL and unwelded vertices, UVs and normals as Export, but arranges faces
		/// by component instead of by section. Each component that has faces gets its own g
		/// heading, with usemtl blocks for its textures inside. Faces can appear under more than
		/// one component.
		/// </summary>
		private void ExportComponentized(int lodno)
		{
			string filenameBase = fi.Name.Substring(0, fi.Name.Length - 4);
			float resolution = LODs[lodno].Resolution;
			if (LODs[lodno].ResolutionType != null) {
                filenameBase = filenameBase + "-" + LODs[lodno].ResolutionType;
            }
            else {
				if ( resolution > 12000.00f )
				{
					filenameBase = filenameBase + "-" + resolution.ToString("E2");
				}else{
					filenameBase = filenameBase + "-" + resolution.ToString("F1");
				}
			}

            // The "-Componentized" suffix keeps these files apart from the ones Export writes.
            string obj = fi.DirectoryName + "\\" + filenameBase + "-Componentized.obj";
            string mtl = fi.DirectoryName + "\\" + filenameBase + "-Componentized.mtl";

            using (StreamWriter s = File.CreateText(mtl))
            {
                if (LODs[lodno].Textures != null) {
					for( int i = 0; i < LODs[lodno].Textures.GetLength(0); i++ ){
						if( LODs[lodno].Textures[i] != null ){
							s.WriteLine("#p3dm2lxo" + string.Format(" v{0}", AssemblyVersion) + " by Pellenor.");
							s.WriteLine("newmtl " + LODs[lodno].Textures[i]);
							s.WriteLine("Ka 0 0 0");
							s.WriteLine("Kd 1 1 1");
							s.WriteLine("Ks 0 0 0");
							s.WriteLine("d 1");
							s.WriteLine("illum 1");
							s.WriteLine("map_Kd " + LODs[lodno].Textures[i]);
							s.WriteLine();
						}else{
							s.WriteLine("newmtl Default");
							s.WriteLine("Ka 0 0 0");
							s.WriteLine("Kd 1 1 1");
							s.WriteLine("Ks 0 0 0");
							s.WriteLine("d 1");
							s.WriteLine("illum 1");
							s.WriteLine();
						}
                    }
                }else{
					s.WriteLine("newmtl Default");
					s.WriteLine("Ka 0 0 0");
					s.WriteLine("Kd 1 1 1");
					s.WriteLine("Ks 0 0 0");
					s.WriteLine("d 1");
					s.WriteLine("illum 1");
					s.WriteLine();
				}
            }
			
			int pointCount = LODs[lodno].Points.GetLength(0);
			
			// This OBJ has no comment header line and starts straight with mtllib.
			using (StreamWriter s = File.CreateText(obj))
            {
				s.WriteLine("mtllib " + mtl);
				s.WriteLine();
                
                // Needs at least one UV set. Only UVSets[0] is written.
                int UVFaceCount = LODs[lodno].UVSets[0].UVFaces.GetLength(0);
                int UV = 0;

				//Verticies
				int faceCount = LODs[lodno].Faces.GetLength(0);
                int point = 0;
                float x, y, z;
				for (int i = 0; i < faceCount; i++)
                {
                    int faceNoOfPoints = LODs[lodno].Faces[i].NoOfVertices;

                    for (int j = 0; j < faceNoOfPoints; j++)
                    {
						x = LODs[lodno].Faces[i].Vertices[j].PositionXYZ.x * -1f;
						y = LODs[lodno].Faces[i].Vertices[j].PositionXYZ.y;
						z = LODs[lodno].Faces[i].Vertices[j].PositionXYZ.z;
						// Same renumbering as Export: after this loop PositionIndex counts output
						// vertices rather than source points.
						LODs[lodno].Faces[i].Vertices[j].PositionIndex = point++;
						s.WriteLine("v {0} {1} {2}", x, y, z);
					}
				}
				s.WriteLine();
                
				//UVs
                int noOfUVs;
                for (int i = 0; i < UVFaceCount; i++) {
					noOfUVs = LODs[lodno].UVSets[0].UVFaces[i].NoOfUVPoints;

                    for (int j = 0; j < noOfUVs; j++)
                    {
						float tu = LODs[lodno].UVSets[0].UVFaces[i].UVPoints[j].u;
						float tv = 1f - LODs[lodno].UVSets[0].UVFaces[i].UVPoints[j].v;
						// As in Export, UVIndex ends up equal to the renumbered PositionIndex.
						LODs[lodno].Faces[i].Vertices[j].UVIndex = UV++;
						s.WriteLine("vt {0} {1}", tu, tv);
					}
				}
				s.WriteLine();

				//Normals
				faceCount = LODs[lodno].Faces.GetLength(0);
                float nx, ny, nz;
				
                for (int i = 0; i < faceCount; i++)
                {
                    int faceNoOfPoints = LODs[lodno].Faces[i].NoOfVertices;

                    for (int j = 0; j < faceNoOfPoints; j++)
                    {
                        // A scale of 1 leaves the normals unchanged.
                        float scale = 1f;
						nx = LODs[lodno].Faces[i].Vertices[j].NormalXYZ.x  * scale;
						ny = LODs[lodno].Faces[i].Vertices[j].NormalXYZ.y  * scale;
						nz = LODs[lodno].Faces[i].Vertices[j].NormalXYZ.z  * scale;
						s.WriteLine("vn {0} {1} {2}", nx, ny, nz);
					}
				}
                s.WriteLine();              

                //faces
                int componentCount;
                int componentFaceCount;
                // Without components no faces are written, only vertices, UVs and normals.
                if (LODs[lodno].Components != null) {
                    componentCount = LODs[lodno].Components.GetLength(0);
                    for (int i = 0; i < componentCount; i++) {

                        //check if component has faces
                        if (LODs[lodno].Components[i].NoOfFaces > 0) {
                        //write component to file
                            componentFaceCount = LODs[lodno].Faces.GetLength(0);
							// Sections must exist, so PreProcessSections has to run before this
							// writer.
							int texturecount = LODs[lodno].Sections.GetLength(0);

                            // Spaces become underscores, so a name like "left door" becomes
                            // "left_door" and stays one group name token.
                            string compName = LODs[lodno].Components[i].Name;
                            compName = compName.Replace(' ', '_');
                            s.WriteLine("g " + compName);

							//groupname go here
							int[] gps = null;
							// Collects the distinct sections used by this component's faces,
							// counting a face only when its byte is exactly 1.
							for( int j = 0; j < componentFaceCount; j++ ){
								if( LODs[lodno].Components[i].Faces[j] == 0x01 ){
									int gpsno2 = LODs[lodno].Faces[j].Section;
									if( gps != null ){
										int gpsexists = Array.IndexOf<int>(gps, gpsno2);
										if( gpsexists == -1 ){
											int len = gps.GetLength(0);
											Array.Resize<int>(ref gps, len+1);
											gps[len] = gpsno2;
										}
									}else{
										gps = new int[1];
										gps[0] = gpsno2;
									}
								}
							}
							
							int gpscount = gps.GetLength(0);
							// One usemtl block per section the component uses, each followed by
							// that component's faces in the section.
							for (int j = 0; j < gpscount; j++) {
								string gpsName = LODs[lodno].Sections[gps[j]].Texture;
								s.WriteLine("usemtl " + gpsName);
	                            for (int k = 0; k < componentFaceCount; k++) {
									if( LODs[lodno].Components[i].Faces[k] == 0x01 )
									{
										int gpsref2 = LODs[lodno].Faces[k].Section;
										if( gpsref2 == gps[j] ){
											if( LODs[lodno].Faces[k].NoOfVertices == 3 ){
												//triangles
												int p1 = LODs[lodno].Faces[k].Vertices[0].PositionIndex + 1;
												int p2 = LODs[lodno].Faces[k].Vertices[1].PositionIndex + 1;
												int p3 = LODs[lodno].Faces[k].Vertices[2].PositionIndex + 1;

												int u1 = LODs[lodno].Faces[k].Vertices[0].UVIndex;
												int u2 = LODs[lodno].Faces[k].Vertices[1].UVIndex;
												int u3 = LODs[lodno].Faces[k].Vertices[2].UVIndex;

												int n1 = LODs[lodno].Faces[k].Vertices[0].NormalIndex + 1;
												int n2 = LODs[lodno].Faces[k].Vertices[1].NormalIndex + 1;
												int n3 = LODs[lodno].Faces[k].Vertices[2].NormalIndex + 1;
												// As in Export, the position index fills the texture
												// slot, which matches the renumbered UV order.
												s.WriteLine("f {0}/{1}/{2} {3}/{4}/{5} {6}/{7}/{8}" , p1, p1, n1
																									, p2, p2, n2
																									, p3, p3, n3
												);
											}else{
												//n_gons
												int p1 = LODs[lodno].Faces[k].Vertices[0].PositionIndex + 1;
												int p2 = LODs[lodno].Faces[k].Vertices[1].PositionIndex + 1;
												int p3 = LODs[lodno].Faces[k].Vertices[2].PositionIndex + 1;
												int p4 = LODs[lodno].Faces[k].Vertices[3].PositionIndex + 1;
												
												int u1 = LODs[lodno].Faces[k].Vertices[0].UVIndex;
												int u2 = LODs[lodno].Faces[k].Vertices[1].UVIndex;
												int u3 = LODs[lodno].Faces[k].Vertices[2].UVIndex;
												int u4 = LODs[lodno].Faces[k].Vertices[3].UVIndex;
												
												int n1 = LODs[lodno].Faces[k].Vertices[0].NormalIndex + 1;
												int n2 = LODs[lodno].Faces[k].Vertices[1].NormalIndex + 1;
												int n3 = LODs[lodno].Faces[k].Vertices[2].NormalIndex + 1;
												int n4 = LODs[lodno].Faces[k].Vertices[3].NormalIndex + 1;
												s.WriteLine("f {0}/{1}/{2} {3}/{4}/{5} {6}/{7}/{8} {9}/{10}/{11}", p1, p1, n1
																													, p2, p2, n2
																													, p3, p3, n3
																													, p4, p4, n4
												);
											}
										}
									}
								}
							}
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Writes a plain-text description of the LOD. It starts with ":" count lines and quoted
		/// texture strings, then one line per point with x negated. Each face line has 1-based
		/// point indices and is followed by normal and UV lines. Then come component blocks listing
		/// member points with weights and member faces, all 1-based. Components and Sections must
		/// both be non-null.
		/// </summary>
		private void ExportPellenor(int lodno)       
		{
			string filenameBase = fi.Name.Substring(0, fi.Name.Length - 4);
			float resolution = LODs[lodno].Resolution;
			if (LODs[lodno].ResolutionType != null) {
                filenameBase = filenameBase + "-" + LODs[lodno].ResolutionType;
            }
            else {
				if ( resolution > 12000.00f )
				{
					filenameBase = filenameBase + "-" + resolution.ToString("E2");
				}else{
					filenameBase = filenameBase + "-" + resolution.ToString("F1");
				}
			}

            string obj = fi.DirectoryName + "\\" + filenameBase + ".pellenor";
            
			using (StreamWriter s = File.CreateText(obj))
            {
                int point;
                int face;
                int component;
                int textures;
                int no_points = LODs[lodno].Points.GetLength(0);
                int no_faces = LODs[lodno].Faces.GetLength(0);
                // Throws if the LOD has no components, since Components is null then.
                int no_components = LODs[lodno].Components.GetLength(0);
                int no_textures = LODs[lodno].Sections.GetLength(0);
                
                // The four counts come first, so a reader knows the size of each list that
                // follows.
                s.WriteLine(":points={0}", no_points);
                s.WriteLine(":faces={0}", no_faces);
                s.WriteLine(":components={0}", no_components);
                s.WriteLine(":textures={0}", no_textures);

                //Referenced Textures
                for (textures = 0; textures < no_textures; textures++) {
                    // Written in section order, so a face's 1-based texture number points into
                    // this list.
                    string texture = LODs[lodno].Textures[textures];
                    s.WriteLine("\"{0}\"", texture);
                }
                
                //Verticies
                float x, y, z;          //For Points then Face Vertices
				// Points keep their source order, so the 1-based indices in face lines refer to
				// these lines.
				for (point = 0; point < no_points; point++){
                    x = (LODs[lodno].Points[point].x * -1.0f);
                    y = LODs[lodno].Points[point].y;
                    z = LODs[lodno].Points[point].z;

                    s.WriteLine("{0} {1} {2}",  x, y, z);
                }

                //Faces
                int noOfVertices;
                int v1, v2, v3, v4;
                float nx1, ny1, nz1, nx2, ny2, nz2, nx3, ny3, nz3, nx4, ny4, nz4;
                float tu1, tv1, tu2, tv2, tu3, tv3, tu4, tv4;
                int texLoc;
                int noComponentVertices, noComponentFaces;
                byte p;
                int pointComp;
                float pointWeight;
                
                // Each face line gives its vertex count and then its 1-based point indices. The
                // normal and UV lines that follow come from values resolved and stored when the
                // file was read.
                for ( face = 0; face < no_faces; face++ ){
                    noOfVertices = LODs[lodno].Faces[face].NoOfVertices;
                    s.Write(":face={0} ", noOfVertices);
                    // All four slots are read up front. That is in bounds because every face has
                    // four vertex slots, and a triangle's unused slot 3 simply isn't written.
                    v1 = LODs[lodno].Faces[face].Vertices[0].PositionIndex + 1;
                    v2 = LODs[lodno].Faces[face].Vertices[1].PositionIndex + 1;
                    v3 = LODs[lodno].Faces[face].Vertices[2].PositionIndex + 1;
                    v4 = LODs[lodno].Faces[face].Vertices[3].PositionIndex + 1;
                    if( noOfVertices == 3 ){        //Triangles
                        nx1 = LODs[lodno].Faces[face].Vertices[0].NormalXYZ.x;
						ny1 = LODs[lodno].Faces[face].Vertices[0].NormalXYZ.y;
						nz1 = LODs[lodno].Faces[face].Vertices[0].NormalXYZ.z;
						nx2 = LODs[lodno].Faces[face].Vertices[1].NormalXYZ.x;
						ny2 = LODs[lodno].Faces[face].Vertices[1].NormalXYZ.y;
						nz2 = LODs[lodno].Faces[face].Vertices[1].NormalXYZ.z;
						nx3 = LODs[lodno].Faces[face].Vertices[2].NormalXYZ.x;
						ny3 = LODs[lodno].Faces[face].Vertices[2].NormalXYZ.y;
						nz3 = LODs[lodno].Faces[face].Vertices[2].NormalXYZ.z;
                        tu1 = LODs[lodno].Faces[face].Vertices[0].UV.u;
                        tv1 = LODs[lodno].Faces[face].Vertices[0].UV.v;
                        tu2 = LODs[lodno].Faces[face].Vertices[1].UV.u;
                        tv2 = LODs[lodno].Faces[face].Vertices[1].UV.v;
                        tu3 = LODs[lodno].Faces[face].Vertices[2].UV.u;
                        tv3 = LODs[lodno].Faces[face].Vertices[2].UV.v;
                        s.WriteLine("{0} {1} {2}"  , v1, v2, v3
                                                    );
                        s.Write(":normals {0} {1} {2} " , nx1, ny1, nz1
                                                        );
                        s.Write("{0} {1} {2} " , nx2, ny2, nz2
                                                        );
                        s.WriteLine("{0} {1} {2}" , nx3, ny3, nz3
                                                        );
                        s.Write(":uvs {0} {1} "     , tu1, tv1
                                                    );
                        s.Write("{0} {1} "    , tu2, tv2
                                                    );
                        s.WriteLine("{0} {1}"    , tu3, tv3
                                                    );

                        // 1-based index into the texture list written above.
                        texLoc = LODs[lodno].Faces[face].Section + 1;
						s.WriteLine(":texture {0}", texLoc);                        
                    }else{                          //Quads
                        nx1 = LODs[lodno].Faces[face].Vertices[0].NormalXYZ.x;
						ny1 = LODs[lodno].Faces[face].Vertices[0].NormalXYZ.y;
						nz1 = LODs[lodno].Faces[face].Vertices[0].NormalXYZ.z;
						nx2 = LODs[lodno].Faces[face].Vertices[1].NormalXYZ.x;
						ny2 = LODs[lodno].Faces[face].Vertices[1].NormalXYZ.y;
						nz2 = LODs[lodno].Faces[face].Vertices[1].NormalXYZ.z;
						nx3 = LODs[lodno].Faces[face].Vertices[2].NormalXYZ.x;
						ny3 = LODs[lodno].Faces[face].Vertices[2].NormalXYZ.y;
						nz3 = LODs[lodno].Faces[face].Vertices[2].NormalXYZ.z;
                        nx4 = LODs[lodno].Faces[face].Vertices[3].NormalXYZ.x;
						ny4 = LODs[lodno].Faces[face].Vertices[3].NormalXYZ.y;
						nz4 = LODs[lodno].Faces[face].Vertices[3].NormalXYZ.z;
                        tu1 = LODs[lodno].Faces[face].Vertices[0].UV.u;
                        tv1 = LODs[lodno].Faces[face].Vertices[0].UV.v;
                        tu2 = LODs[lodno].Faces[face].Vertices[1].UV.u;
                        tv2 = LODs[lodno].Faces[face].Vertices[1].UV.v;
                        tu3 = LODs[lodno].Faces[face].Vertices[2].UV.u;
                        tv3 = LODs[lodno].Faces[face].Vertices[2].UV.v;
                        tu4 = LODs[lodno].Faces[face].Vertices[3].UV.u;
                        tv4 = LODs[lodno].Faces[face].Vertices[3].UV.v;
                        s.WriteLine("{0} {1} {2} {3}" , v1, v2, v3, v4
                                                        );
                        s.Write(":normals {0} {1} {2} " , nx1, ny1, nz1
                                                        );
                        s.Write("{0} {1} {2} " , nx2, ny2, nz2
                                                        );
                        s.Write("{0} {1} {2} " , nx3, ny3, nz3
                                                        );
                        s.WriteLine("{0} {1} {2}" , nx4, ny4, nz4
                                                        );
                        s.Write(":uvs {0} {1} "     , tu1, tv1
                                                    );
                        s.Write("{0} {1} "    , tu2, tv2
                                                    );
                        s.Write("{0} {1} "    , tu3, tv3
                                                    );
                        s.WriteLine("{0} {1}"    , tu4, tv4
                                                    );
                    }
                }
                
                //Component Setup
				for( component = 0; component < no_components; component++ ){
                    // For a name containing "proxy:", only the part after the last backslash is
                    // kept, minus its last four characters. For example, "proxy:x\crate.001"
                    // becomes "crate". Without a backslash, the whole name minus its last four
                    // characters is kept, prefix included.
                    string componentTitle = LODs[lodno].Components[component].Name;
                    if (componentTitle.IndexOf("proxy:") != -1) {
						int start = componentTitle.LastIndexOf("\\") + 1;
                        int end = componentTitle.Length;
                        componentTitle = componentTitle.Substring(start, end - (start + 4));
                    }

                    noComponentVertices = LODs[lodno].Components[component].NoOfPoints;
                    noComponentFaces = LODs[lodno].Components[component].NoOfFaces;

                    // The header gives the name and the member counts, so a reader knows how many
                    // point lines and face lines follow.
                    s.WriteLine(":component=\"{0}\" {1} {2}", componentTitle, noComponentVertices, noComponentFaces);
                    
                    //Points
					for( point = 0; point < no_points; point++ ){
                        p = LODs[lodno].Components[component].Points[point];
						if( p != 0x00 ){
							pointComp = point + 1;
							// Converts the stored byte to a weight: 1 gives 255 / 255 = 1.0, and
							// 255 gives 1 / 255, about 0.0039.
							pointWeight = ( 256f - LODs[lodno].Components[component].Points[point] ) / 255f;
							s.WriteLine("{0} {1}", pointComp, pointWeight);
						}
                    }

                    //Faces
					for( face = 0; face < no_faces; face++ ){
						// Any nonzero face byte counts as membership here, unlike the exact-1 test
						// used in grouping.
						if( LODs[lodno].Components[component].Faces[face] != 0x00 ){
							int faceComp = face + 1;
							s.WriteLine("{0}", faceComp);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Writes the LOD as an LWO2 chunk file named after the source and LOD label, plus an .mdd
		/// file when animation frames exist. Each chunk is written with a zero size, then its body,
		/// then the size is patched in by seeking back. TAGS fixes the tag numbers that the PTAG
		/// and SURF chunks later refer to. Requires PreProcessSections to have run whenever the LOD
		/// has textures.
		/// </summary>
		private void ExportModo(int lodno)
		{
			string filenameBase = fi.Name.Substring(0, fi.Name.Length - 4);
			string resolutionLabel;

			float resolution = LODs[lodno].Resolution;
			if (LODs[lodno].ResolutionType != null) {
                resolutionLabel = LODs[lodno].ResolutionType;
            }
            else {
				if ( resolution > 12000.00f )
				{
					resolutionLabel = resolution.ToString("E2");
				}else{
					resolutionLabel = resolution.ToString("F1");
				}
			}
			
			// "tank.p3d" at a LOD labelled "Geometry" gives "tank-Geometry".
			string lxoName = filenameBase + "-" + resolutionLabel;
			
			string lxo = fi.DirectoryName + "\\" + lxoName + ".lxo";
			string lwo = fi.DirectoryName + "\\" + lxoName + ".lwo";
			string mdd = fi.DirectoryName + "\\" + lxoName + ".mdd";
			
			// LWO
			
			using (FileStream fs = new FileStream(lwo, FileMode.Create))
			{
				EndianBinaryWriter s = new EndianBinaryWriter(fs);
				// Every number in the chunk file is written big-endian.
				s.EndianMode = EndianMode.BigEndian;
				long pos = 0;
				long pos2 = 0;
				int count, j, vertcount, k, remainder;
				UInt32 chunkLength;
				string str;
				float faceU, faceV;
				byte weight;
				
				// Each count stays 0 when its array is null, so the chunk loops below write
				// nothing for it.
				int complen = 0;
				int texlen = 0;
				int pntlen = 0;
				int normlen = 0;
				int facelen = 0;
				int grouplen = 0;
				if( LODs[lodno].Components != null ){
					complen = LODs[lodno].Components.GetLength(0);
				}
				if( LODs[lodno].Textures != null ){
					texlen = LODs[lodno].Textures.GetLength(0);
				}
				if( LODs[lodno].Points != null ){
					pntlen = LODs[lodno].Points.GetLength(0);
				}
				if( LODs[lodno].Normals != null ){
					normlen = LODs[lodno].Normals.GetLength(0);
				}
				if( LODs[lodno].Faces != null ){
					facelen = LODs[lodno].Faces.GetLength(0);
				}
				if( LODs[lodno].GroupNames != null ){
					grouplen = LODs[lodno].GroupNames.GetLength(0);
				}

				//header
				s.Write("FORM".ToCharArray());
                // Placeholder for the FORM size, filled in at the end once the whole file length
                // is known.
                s.Write(0);
                s.Write("LWO2".ToCharArray());
				
				//tags
                s.Write("TAGS".ToCharArray());
                // pos marks the size field. Every chunk follows this pattern: remember the
                // position, write a zero size, write the body, then overwrite the size.
                pos = fs.Position;
                s.Write(0);
                // The two "Default" tags take tag numbers 0 and 1, so counting starts at 2 for the
                // tags that follow.
                s.Write("Default\0".ToCharArray());
                s.Write("Default\0".ToCharArray());
				j = 0x02;

				//groups 
				for( int i = 0; i < grouplen; i++ ){
					// Group tags come next, numbered from 2 in GroupNames order, which the PICK
					// tag chunk depends on. Commas become semicolons.
					str = LODs[lodno].GroupNames[i] + "\0";
					str = str.Replace(',',';');
					// Each string plus its terminator is padded to an even length: "Default\0" (8)
					// stays as it is, and "body\0" (5) gets a second zero.
					Math.DivRem(str.Length, 2, out remainder);
					if (remainder != 0) {
						str = str + "\0";
					}
					s.Write(str.ToCharArray());	
					j++;
				}
				//textures
				for( int i = 0; i < texlen; i++ ){
					// Texture tags follow the group tags. With 3 groups and 2 textures, the groups
					// take 2 to 4 and the textures 5 and 6, and each section keeps its number for
					// the surface tag chunk.
					LODs[lodno].Sections[i].TAGS_Index = j;
					str = LODs[lodno].Textures[i] + "\0";
					
					Math.DivRem(str.Length, 2, out remainder);
					if( remainder != 0){
						str = str + "\0";
					}
					s.Write(str.ToCharArray());						
					j++;
				}
				
				//Tags End
				pos2 = fs.Position;
				// The size counts the bytes after the four-byte size field. A body running from
				// pos + 4 to pos2 = pos + 40 gives 36.
				chunkLength = (UInt32)(pos2 - (pos + 0x04));
				fs.Position = pos;
				s.Write( chunkLength );
                fs.Position = pos2;

				
                //LAYR
                s.Write("LAYR".ToCharArray());
                // A single layer, numbered 0, with zero flags, a zero pivot and the LOD label as
                // its name.
                pos = fs.Position;
                s.Write(0);
                s.Write((UInt16)0);
                s.Write((UInt16)0);
                s.Write(0f);
                s.Write(0f);
                s.Write(0f);
				str = resolutionLabel + "\0";
                Math.DivRem(str.Length, 2, out remainder);
                if (remainder != 0) {
                    str = str + "\0";
                }
                s.Write(str.ToCharArray());
                pos2 = fs.Position;
                chunkLength = (UInt32)(pos2 - (pos + 0x04));
                fs.Position = pos;
				s.Write( chunkLength );
                fs.Position = pos2;

                //write Verticies
                s.Write("PNTS".ToCharArray());
                // Points are written with their stored coordinates, without the x negation the OBJ
                // writers apply.
                pos = fs.Position;
                s.Write(0);
                for (count = 0; count < pntlen; count++)
                {
					s.Write(LODs[lodno].Points[count].x);
					s.Write(LODs[lodno].Points[count].y);
					s.Write(LODs[lodno].Points[count].z);
                }
                pos2 = fs.Position;
                chunkLength = (UInt32)(pos2 - (pos + 0x04));
                fs.Position = pos;
				s.Write( chunkLength );
				fs.Position = pos2;

                //MAP VMPA
                s.Write("VMPA".ToCharArray());
                s.Write(0x08);
                s.Write(0x01);
                s.Write(0x06);

                //NORM
                s.Write("VMAP".ToCharArray());
                // Normals map of dimension 3, keyed by point index. See the note inside the loop.
                pos = fs.Position;
                s.Write(0);

                s.Write("NORM".ToCharArray());
                s.Write((UInt16)3);
                // "vert_normals" plus two zeros is 14 characters, an even length.
                s.Write("vert_normals\0\0".ToCharArray());

                for (count = 0; count < facelen; count++)
                {
					vertcount = LODs[lodno].Faces[count].NoOfVertices;

					for (j = 0; j < vertcount; j++){
						// Normals are indexed apart from points, so each face vertex keys the
						// normal it refers to by its own point index, as the UV map below does. A
						// vertex whose normal index is out of range has no normal and is left out.
						k = LODs[lodno].Faces[count].Vertices[j].NormalIndex;
						if( k >= 0 & k < normlen ){
							s.Write((UInt16)LODs[lodno].Faces[count].Vertices[j].PositionIndex);
							s.Write(LODs[lodno].Normals[k].x);
							s.Write(LODs[lodno].Normals[k].y);
							s.Write(LODs[lodno].Normals[k].z);
						}
					}
                }
                pos2 = fs.Position;
                chunkLength = (UInt32)(pos2 - (pos + 0x04));
                fs.Position = pos;
				s.Write( chunkLength );
                fs.Position = pos2;

				//Point selection sets
				if( LODs[lodno].Components != null ){
					// One PICK map per component that has member points, listing the index of each
					// point whose byte is nonzero.
					for (count = 0; count < complen; count++)
					{
						if( LODs[lodno].Components[count].NoOfPoints != 0 ){
							s.Write("VMPA".ToCharArray());
							s.Write(0x08);
							s.Write(0x01);
							s.Write(0x06);
							s.Write("VMAP".ToCharArray());
							pos = fs.Position;
							s.Write(0);
							s.Write("PICK".ToCharArray());
							s.Write((UInt16)0);
							str = LODs[lodno].Components[count].Name + "\0";
							Math.DivRem(str.Length, 2, out remainder);
							if (remainder != 0) {
								str = str + "\0";
							}
							s.Write(str.ToCharArray());
							for (j = 0; j < pntlen; j++){
								if( LODs[lodno].Components[count].Points[j] != 0 ){
									s.Write((UInt16)j);
								}
							}
							pos2 = fs.Position;
							chunkLength = (UInt32)(pos2 - (pos + 0x04));
							fs.Position = pos;
							s.Write( chunkLength );
							fs.Position = pos2;
						}
					}
				}

				//POLS
				s.Write("POLS".ToCharArray());
				// Polygons keep the face order of the source, so polygon n here is face n for the
				// PTAG and VMAD chunks.
				pos = fs.Position;
				s.Write(0);
				s.Write("FACE".ToCharArray());
				for (count = 0; count < facelen; count++)
				{
					vertcount = LODs[lodno].Faces[count].NoOfVertices;
					s.Write((UInt16)vertcount);
					// Corners are written in reverse order after the first (0, 2, 1 or 0, 3, 2,
					// 1), which flips each face's winding. Any count other than 3 is written as
					// four corners.
					if( vertcount == 3 ){
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[0].PositionIndex);
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[2].PositionIndex);
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[1].PositionIndex);
					}else{
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[0].PositionIndex);
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[3].PositionIndex);
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[2].PositionIndex);
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[1].PositionIndex);
					}
				}
				pos2 = fs.Position;
				chunkLength = (UInt32)(pos2 - (pos + 0x04));
				fs.Position = pos;
				s.Write( chunkLength );
				fs.Position = pos2;

				//UV map
				s.Write("VMPA".ToCharArray());
				s.Write(0x08);
				s.Write(0x01);
				s.Write(0x06);
				s.Write("VMAP".ToCharArray());
				// Per-point UV map named "UV Texture". A point shared by several faces gets one
				// entry per face corner.
				pos = fs.Position;
				s.Write(0);
				s.Write("TXUV".ToCharArray());
				s.Write((UInt16)2);
				s.Write("UV Texture\0\0".ToCharArray());

				for (count = 0; count < facelen; count++)
				{
					vertcount = LODs[lodno].Faces[count].NoOfVertices;

					for (j = 0; j < vertcount; j++){
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[j].PositionIndex);
						faceU = LODs[lodno].Faces[count].Vertices[j].UV.u;
						faceV = LODs[lodno].Faces[count].Vertices[j].UV.v;
						// A u above 1 is shifted down once, so 1.25 becomes 0.25 but 2.5 becomes
						// 1.5. v is flipped, so 0.2 becomes 0.8.
						if (faceU > 1f) { faceU = faceU - 1; }
						faceV = (1 - faceV);
						s.Write(faceU);
						s.Write(faceV);
					}
				}
				pos2 = fs.Position;
				chunkLength = (UInt32)(pos2 - (pos + 0x04));
				fs.Position = pos;
				s.Write( chunkLength );
				fs.Position = pos2;

				//delta
				s.Write("VMAD".ToCharArray());
				// The same UVs again, keyed by point and polygon. This lets faces that share a
				// point keep different UVs.
				pos = fs.Position;
				s.Write(0);
				s.Write("TXUV".ToCharArray());
				s.Write((UInt16)2);
				s.Write("UV Texture\0\0".ToCharArray());

				for (count = 0; count < facelen; count++)
				{
					vertcount = LODs[lodno].Faces[count].NoOfVertices;

					for (j = 0; j < vertcount; j++){
						s.Write((UInt16)LODs[lodno].Faces[count].Vertices[j].PositionIndex);
						// The face index is the polygon index because POLS kept face order.
						s.Write((UInt16)count);
						faceU = LODs[lodno].Faces[count].Vertices[j].UV.u;
						faceV = LODs[lodno].Faces[count].Vertices[j].UV.v;
						if (faceU > 1f) { faceU = faceU - 1; }
						faceV = (1 - faceV);
						s.Write(faceU);
						s.Write(faceV);
					}
				}
				pos2 = fs.Position;
				chunkLength = (UInt32)(pos2 - (pos + 0x04));
				fs.Position = pos;
				s.Write( chunkLength );
				fs.Position = pos2;

                //PTAG : Pick Tag (required)
                s.Write("PTAG".ToCharArray());
                // Every polygon gets its group's tag. See the note inside the loop for the offset.
                pos = fs.Position;
                s.Write(0);
                s.Write("PICK".ToCharArray());

                for (count = 0; count < facelen; count++)
                {
                    s.Write((UInt16)count);
                    // Offset by 2 to skip the two "Default" tags written first in TAGS. A LOD
                    // without components has no group tags, so its faces take the "Default" tag 1.
                    s.Write((UInt16)(grouplen == 0 ? 1 : LODs[lodno].Faces[count].Group + 2));
                }
                
                pos2 = fs.Position;
                chunkLength = (UInt32)(pos2 - (pos + 0x04));
                fs.Position = pos;
				s.Write( chunkLength );
                fs.Position = pos2;

				//WGHT
				if( LODs[lodno].Components != null ){
					// One weight map per component, written even for a component with no member
					// points.
					for (count = 0; count < complen; count++)
					{
						s.Write("VMPA".ToCharArray());
						s.Write(0x08);
						s.Write(0x01);
						s.Write(0x06);
						s.Write("VMAP".ToCharArray());
						pos = fs.Position;
						s.Write(0);
						s.Write("WGHT".ToCharArray());
						s.Write((UInt16)1);
						str = LODs[lodno].Components[count].Name + "\0";
						Math.DivRem(str.Length, 2, out remainder);
						if (remainder != 0) {
							str = str + "\0";
						}
						s.Write(str.ToCharArray());
						for (j = 0; j < pntlen; j++){
							weight = LODs[lodno].Components[count].Points[j];
							if( weight != 0 ){
								s.Write((UInt16)j);
								// Same conversion as the text writer: a byte of 1 gives 1.0, and
								// 255 gives about 0.0039.
								s.Write(( 256f - weight ) / 255f);
							}
						}
						pos2 = fs.Position;
						chunkLength = (UInt32)(pos2 - (pos + 0x04));
						fs.Position = pos;
						s.Write( chunkLength );
						fs.Position = pos2;
					}
				}

				//PTAG : Surface Tag
				s.Write("PTAG".ToCharArray());
				// Assigns each face the tag number of its texture section, saved while TAGS was
				// written.
				pos = fs.Position;
				s.Write(0);
				s.Write("SURF".ToCharArray());
				for (count = 0; count < texlen; count++)	// IndexValue
				{
					// Surface entries go section by section, not in polygon order.
					j = LODs[lodno].Sections[count].Faces.GetLength(0);
					k = LODs[lodno].Sections[count].TAGS_Index;
					for( int n = 0; n < j; n++ ){
						s.Write((UInt16)LODs[lodno].Sections[count].Faces[n]);
						s.Write((UInt16)k);
					}
                }
                pos2 = fs.Position;
                chunkLength = (UInt32)(pos2 - (pos + 0x04));
                fs.Position = pos;
				s.Write( chunkLength );
                fs.Position = pos2;

				//CLIP (Texture Clips)
				for (count = 0; count < texlen; count++)	// IndexValue
				{
					// One clip per texture, numbered from 1 in texture order. The IMAG index in
					// the matching surface below uses the same number.
					s.Write("CLIP".ToCharArray());
					pos = fs.Position;
					s.Write(0);
					s.Write( (UInt32)(count + 1) );	// Clip Index number (always starts at 1)
					
					//STIL (Still (not animated) images)
					s.Write("STIL".ToCharArray());
					str = LODs[lodno].Textures[count] + "\0";
					
					Math.DivRem(str.Length, 2, out remainder);
					if (remainder != 0) {
						str = str + "\0";
					}
					// The UInt16 length written here is the padded length, terminator included.
					s.Write((UInt16)str.Length);
					s.Write(str.ToCharArray());
					
					pos2 = fs.Position;
					chunkLength = (UInt32)(pos2 - (pos + 0x04));
					fs.Position = pos;
					s.Write( chunkLength );
					fs.Position = pos2;
				}

                //SURF Data
                for (count = 0; count < texlen; count++)		// IndexValue
				{
                    // One surface per texture, named with the same padded string as its TAGS
                    // entry, so the SURF tags can refer to it.
                    s.Write("SURF".ToCharArray());
                    pos = fs.Position;
                    s.Write(0);                                 //SURF Length
					str = LODs[lodno].Textures[count] + "\0";	//SURF Name
					
					Math.DivRem(str.Length, 2, out remainder);
					if( remainder != 0){
						str = str + "\0";
					}
                    s.Write(str.ToCharArray());
					
                    // Two zero characters follow the name.
                    s.Write("\0\0".ToCharArray());
					
					//BLOK
					s.Write("BLOK".ToCharArray());
					s.Write((UInt16)90);                        //BLOK Sub Chunk Size (always 90)
					
						//IMAP
						s.Write("IMAP".ToCharArray());
						s.Write((UInt16)50);                    //IMAP Sub Chunk Length (always 50)
						s.Write((UInt16)0xe000);
							//CHAN
							s.Write("CHAN".ToCharArray());
							s.Write((UInt16)4);                 //CHAN Sub Chunk Length (always 4)
							s.Write("COLR".ToCharArray());
								//OPAC
								s.Write("OPAC".ToCharArray());
								s.Write((UInt16)8);             //OPAC Sub Chunk Length (always 8)
								s.Write((UInt16)0);             //OPAC TYPE (always 0)
								s.Write(1f);                    //OPAC VALUE (always 1)
								s.Write((UInt16)0);             //OPAC ENVELOPE INDEX (Always 0)
							//ENAB
							s.Write("ENAB".ToCharArray());
							s.Write((UInt16)2);                 //ENAB Sub Chunk Length (always 2)
							s.Write((UInt16)1);                 //Enab Value
							//NEGA
							s.Write("NEGA".ToCharArray());
							s.Write((UInt16)2);                 //NEGA Sub Chunk Length (always 2)
							s.Write((UInt16)0);                 //NEGA Value (can be 0 or 1)
							//AXIS
							s.Write("AXIS".ToCharArray());
							s.Write((UInt16)2);                 //AXIS Sub Chunk Length (always 2)
							s.Write((UInt16)2);                 //AXIS Value
							//PROJ
							s.Write("PROJ".ToCharArray());
							s.Write((UInt16)2);                 //PROJ Sub Chunk Length (always 2)
							s.Write((UInt16)5);                 //PROJ Value
                            //IMAG
                            s.Write("IMAG".ToCharArray());
                            s.Write((UInt16)2);                 //IMAG Length (always 2)
                            s.Write((UInt16)(count + 1));       //IMAG Index Number (From CLIP chunk)
                            //VMAP
                            s.Write("VMAP".ToCharArray());
                            s.Write((UInt16)12);                //VMAP Subchunk Length (always 12)
                            // Must match the UV map name written by the VMAP and VMAD chunks
                            // above. Both strings are "UV Texture" plus two zeros, 12 characters.
                            s.Write("UV Texture\0\0".ToCharArray());
					
					//SURF length
					pos2 = fs.Position;
                    // Patches this surface's size, which covers the name, the zeros and the whole
                    // BLOK.
                    chunkLength = (UInt32)(pos2 - (pos + 0x04));
                    fs.Position = pos;
                    s.Write(chunkLength);
                    fs.Position = pos2;
                }		

                //FINALIZE
                fs.Position = 0x04;
                // The FORM size excludes "FORM" and the size field itself: a 1000-byte file
                // records 992.
                s.Write((UInt32)(fs.Length - 8));
            }
			
			// Written only when at least one #Animation# section was read.
			if ( LODs[lodno].Animations.Frames != null ){
				// create mdd from animation data
				int frames = LODs[lodno].Animations.Frames.GetLength(0);
				int noOfPoints = LODs[lodno].Points.GetLength(0);
				using (FileStream fs = new FileStream( mdd, FileMode.Create)){
					EndianBinaryWriter s = new EndianBinaryWriter(fs);
					s.EndianMode = EndianMode.BigEndian;
					// The first frame is left out. With 5 frames the header says 4, and frames 1
					// to 4 supply the times and positions.
					s.Write( (UInt32)(frames - 1) );
					s.Write( (UInt32)noOfPoints );
					// All frame times are written first, then each frame's full list of point
					// positions, frame after frame.
					for( int i = 1; i < frames; i++ ){
						s.Write( LODs[lodno].Animations.FrameTimes[i] );
					}
					for( int i = 1; i < frames; i++ ){
						// The point count comes from the LOD's Points, which is the same length as
						// every frame's Points array.
						for( int j = 0; j < noOfPoints; j++ ){
							s.Write( LODs[lodno].Animations.Frames[i].Points[j].x );
							s.Write( LODs[lodno].Animations.Frames[i].Points[j].y );
							s.Write( LODs[lodno].Animations.Frames[i].Points[j].z );
						}
					}
				}
			}
		}
        #endregion
        #region Assembly Attribute Accessors
        public string AssemblyTitle {
            get {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0) {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "") {
                        return titleAttribute.Title;
                    }
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Four dotted parts. Used in the window title and in the header line of the OBJ files.
        /// </summary>
        public string AssemblyVersion {
            get {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription {
            get {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0) {
                    return "";
                }
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        /// <summary>
        /// When the attribute is missing this returns "", and the window title then starts with "
        /// v".
        /// </summary>
        public string AssemblyProduct {
            get {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0) {
                    return "";
                }
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright {
            get {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0) {
                    return "";
                }
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany {
            get {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0) {
                    return "";
                }
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion
    }
}
