/*
 * Drives the main form end to end. Each test builds an MLOD file in its own temporary folder with
 * Mlod.Write and opens it through the form's real file dialog. It then invokes the form's private
 * click handlers by reflection and reads back private controls, along with the LightWave object
 * and MDD files that Process writes beside the model. xUnit creates a new instance per test, so
 * every test gets a fresh form and folder, and Dispose removes both. Parallel runs are switched
 * off for the assembly, which keeps Open's search of Application.OpenForms from meeting another
 * test's windows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace p3dm2lxo.Tests
{
    public class FormTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per instance keeps output files such as model-1.0.lwo from carrying
        /// over between tests.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "p3dm2lxo-" + Guid.NewGuid().ToString("N"));
        readonly frmMain form = new frmMain();

        public FormTests() {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() {
            form.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Reads a private instance field by name; GetField returns null for a wrong name, so the
        /// call then fails with NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name) {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Invokes a private handler with the form as sender and EventArgs.Empty. Reflection wraps
        /// anything the handler throws in TargetInvocationException, so the inner exception is
        /// rethrown to let Assert.Throws&lt;InvalidDataException&gt; see the real type.
        /// </summary>
        static void Call(frmMain form, string name) {
            try {
                typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
            }
            catch (TargetInvocationException e) {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Clicks Open and, once its file dialog is up, types the path into the dialog's file name
        /// box and presses the dialog's Open button, as a user would.
        /// </summary>
        void Open(string path) {
            // Windows Forms timer ticks arrive through the UI thread's message loop, so they can
            // run while btnOpen_Click is still inside Call with its dialog showing.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate {
                // Any open form other than the main one is taken as the dialog; until one appears,
                // the tick returns and the timer tries again 50 ms later.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (dialog == null) {
                    return;
                }
                // Stopping before the clicks keeps later ticks from filling in and pressing the
                // dialog a second time.
                timer.Stop();
                Control[] controls = All(dialog).ToArray();
                // The file name box is the first DropDown-style combo box in the depth-first walk,
                // and the button is matched with mnemonic ampersands removed, so "&Open" also
                // matches.
                controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            };
            timer.Start();
            Call(form, "btnOpen_Click");
            // Reached only after Call returns, that is, after the dialog has closed and the
            // handler has finished.
            timer.Dispose();
        }

        static IEnumerable<Control> All(Control parent) {
            foreach (Control c in parent.Controls) {
                yield return c;
                foreach (Control child in All(c)) {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// One square as a quad plus the two triangles that split it, so face 0 has four corners
        /// and faces 1 and 2 have three; a.paa on faces 0 and 2 checks that a repeated texture
        /// yields one surface.
        /// </summary>
        static Lod Quad() {
            Lod lod = new Lod();
            lod.Resolution = 1f;
            lod.Points = new float[][] { new float[] { 0, 0, 0 }, new float[] { 1, 0, 0 }, new float[] { 1, 1, 0 }, new float[] { 0, 1, 0 } };
            lod.Faces = new int[][] { new int[] { 0, 1, 2, 3 }, new int[] { 0, 1, 2 }, new int[] { 0, 2, 3 } };
            lod.Textures = new string[] { "data\\a.paa", "data\\b.paa", "data\\a.paa" };
            return lod;
        }

        static Lod Triangle(float resolution) {
            Lod lod = new Lod();
            lod.Resolution = resolution;
            lod.Points = new float[][] { new float[] { 0, 0, 0 }, new float[] { 1, 0, 0 }, new float[] { 0, 0, 1 } };
            lod.Faces = new int[][] { new int[] { 0, 1, 2 } };
            lod.Textures = new string[] { "" };
            return lod;
        }

        ListBox Resolutions {
            get { return Field<ListBox>(form, "lbResolutions"); }
        }

        Button Process {
            get { return Field<Button>(form, "btnProcess"); }
        }

        /// <summary>
        /// Opens the model, selects every LOD, runs Process and returns the chunks of the first
        /// LOD's object file.
        /// </summary>
        List<KeyValuePair<string, byte[]>> Export(Lod lod) {
            // The output name is fixed to model-1.0.lwo, so the LOD passed in must have resolution
            // 1, as Quad does.
            Open(Mlod.Write(folder, "model.p3d", "P3DM", lod));
            Call(form, "btnProcess_Click");
            return Mlod.Chunks(File.ReadAllBytes(Path.Combine(folder, "model-1.0.lwo")));
        }

        [Fact]
        public void StartShowsTitleButtonImagesAndIcon() {
            Assert.Equal("p3dm2lxo v1.0.0.0", form.Text);
            Assert.NotNull(Field<Button>(form, "btnOpen").Image);
            Assert.NotNull(Process.Image);
            Assert.NotNull(Field<Button>(form, "btnClose").Image);
            Assert.Equal(32, form.Icon.Width);
        }

        [Fact]
        public void OpenListsEveryLodByResolution() {
            Open(Mlod.Write(folder, "model.p3d", "P3DM", Quad(), Triangle(1e13f), Triangle(20000f)));

            // Items follow file order, and their text depends on the resolution: 1 shows as 1.0,
            // 20000 as 20000.0, and 1e13 in exponent form with a Geometry suffix.
            Assert.Equal(new object[] { "1.0", "1.00E+013 - Geometry", "20000.0" }, Resolutions.Items.Cast<object>().ToArray());
            Assert.Equal("p3dm2lxo v1.0.0.0 - model.p3d", form.Text);
            Assert.True(Process.Enabled);
        }

        [Fact]
        public void OpenRejectsAFileWhoseFirstLodIsNotP3dm() {
            // SP3X in place of P3DM marks the first LOD as another format, so nothing is listed
            // and the status line names the file.
            Open(Mlod.Write(folder, "old.p3d", "SP3X", Triangle(1f)));

            Assert.Empty(Resolutions.Items);
            Assert.Equal("old.p3d - NOT a P3DM mlod!", Field<ToolStripStatusLabel>(form, "toolStripStatusLabel").Text);
        }

        [Fact]
        public void OpenRejectsCountsTheFileCannotHold() {
            string path = Mlod.Write(folder, "model.p3d", "P3DM", Triangle(1f));
            byte[] bytes = File.ReadAllBytes(path);
            // Byte 11 is the top byte of the little-endian LOD count that follows MLOD and the
            // version, so the count 1 becomes 0xFF000001.
            bytes[11] = 0xFF;
            File.WriteAllBytes(path, bytes);
            Assert.Throws<InvalidDataException>(() => Open(path));

            Lod five = Triangle(1f);
            // Mlod.Write keeps four corner slots per face but writes 5 as the corner count, which
            // the reader must refuse.
            five.Faces[0] = new int[] { 0, 1, 2, 0, 1 };
            Assert.Throws<InvalidDataException>(() => Open(Mlod.Write(folder, "model.p3d", "P3DM", five)));
        }

        [Fact]
        public void OpenReadsLodsWithoutPointsOrNormalsAndPropertiesWithoutValues() {
            Lod empty = new Lod();
            empty.Resolution = 1f;
            empty.Points = new float[0][];
            empty.Faces = new int[0][];
            empty.Textures = new string[0];
            // bare has no normals and two properties with empty values; empty has no points, faces
            // or textures at all.
            Lod bare = Triangle(2f).Property("lod", "").Property("autocenter", "");
            bare.Normals = 0;

            Open(Mlod.Write(folder, "model.p3d", "P3DM", empty, bare));
            Assert.Equal(new object[] { "1.0", "2.0" }, Resolutions.Items.Cast<object>().ToArray());
            // Index 1 is the 2.0 LOD, written as model-2.0.lwo.
            Resolutions.SetSelected(1, true);
            Call(form, "btnProcess_Click");

            var chunks = Mlod.Chunks(File.ReadAllBytes(Path.Combine(folder, "model-2.0.lwo")));
            // Four bytes of FACE type plus one triangle: a 2-byte corner count and three 2-byte
            // point indices.
            Assert.Equal(4 + 8, Mlod.Chunk(chunks, "POLS", "FACE").Length);
            // With no normals in the LOD, the NORM map holds only its 20-byte header and no
            // entries.
            Assert.Equal(20, Mlod.Chunk(chunks, "VMAP", "NORM").Length);
        }

        [Fact]
        public void SelectingALodEnablesProcess() {
            Open(Mlod.Write(folder, "model.p3d", "P3DM", Quad(), Triangle(1e13f)));

            Resolutions.ClearSelected();
            Assert.False(Process.Enabled);
            Resolutions.SetSelected(1, true);
            Assert.True(Process.Enabled);
        }

        [Fact]
        public void ProcessWritesEachSelectedLodBesideTheModel() {
            // Point 0 and face 0 belong to wheel; the frames at times 0, 0.5 and 1 produce the MDD
            // file checked below.
            Lod quad = Quad().Selection("wheel", new byte[] { 1, 0, 0, 0 }, new byte[] { 1, 0, 0 }).Frame(0f).Frame(0.5f).Frame(1f);
            Open(Mlod.Write(folder, "model.p3d", "P3DM", quad, Triangle(1e13f), Triangle(20000f)));
            // Only items 1 and 2 are selected here, yet model-1.0.lwo is read below, so item 0 is
            // expected to be selected already after Open.
            Resolutions.SetSelected(1, true);
            Resolutions.SetSelected(2, true);

            Call(form, "btnProcess_Click");

            // The Geometry LOD is named by its suffix alone, and 20000 appears as 2.00E+004 in the
            // file name although the list shows 20000.0.
            Assert.True(File.Exists(Path.Combine(folder, "model-Geometry.lwo")));
            Assert.True(File.Exists(Path.Combine(folder, "model-2.00E+004.lwo")));
            // The Geometry LOD has no animation frames, so no MDD file is written for it.
            Assert.False(File.Exists(Path.Combine(folder, "model-Geometry.mdd")));
            byte[] lwo = File.ReadAllBytes(Path.Combine(folder, "model-1.0.lwo"));
            Assert.Equal("FORM", System.Text.Encoding.ASCII.GetString(lwo, 0, 4));
            // The big-endian FORM size counts all bytes after its own eight-byte header.
            Assert.Equal((uint)lwo.Length - 8, Mlod.UInt32(lwo, 4));
            Assert.Equal("LWO2", System.Text.Encoding.ASCII.GetString(lwo, 8, 4));
            var chunks = Mlod.Chunks(lwo);
            // data\a.paa is listed once although faces 0 and 2 both use it.
            Assert.Equal(new string[] { "Default", "Default", "wheel", "Default", "data\\a.paa", "data\\b.paa" }, Mlod.Tags(Mlod.Chunk(chunks, "TAGS", null)));
            Assert.Equal(4 * 12, Mlod.Chunk(chunks, "PNTS", null).Length);
            // Four bytes of type, then the quad (count plus four indices) and the two triangles
            // (count plus three indices each).
            Assert.Equal(4 + (2 + 8) + (2 + 6) + (2 + 6), Mlod.Chunk(chunks, "POLS", "FACE").Length);
            // Pairs of (face, tag): faces 0 and 2 map to tag 4, which is a.paa, and face 1 maps to
            // tag 5, which is b.paa; faces come grouped by surface.
            Assert.Equal(new int[] { 0, 4, 2, 4, 1, 5 }, Mlod.PolygonTags(chunks, "SURF"));
            byte[] normals = Mlod.Chunk(chunks, "VMAP", "NORM");
            // Each NORM entry is 14 bytes, a 2-byte point index and three floats, so offset 6 is
            // the y component that Mlod.Write sets to 1.
            int[] normalPoints = new int[(normals.Length - 20) / 14];
            for (int i = 0; i < normalPoints.Length; i++) {
                normalPoints[i] = Mlod.UInt16(normals, 20 + 14 * i);
                Assert.Equal(1f, Mlod.Single(normals, 20 + 14 * i + 6));
            }
            // One entry per face corner in face order: the quad's 0 to 3, then 0, 1, 2 and 0, 2, 3
            // from the triangles.
            Assert.Equal(new int[] { 0, 1, 2, 3, 0, 1, 2, 0, 2, 3 }, normalPoints);

            byte[] mdd = File.ReadAllBytes(Path.Combine(folder, "model-1.0.mdd"));
            // Frame count then point count, both big-endian; of the three frames added above, two
            // are stored, the first at time 0.5.
            Assert.Equal(2u, Mlod.UInt32(mdd, 0));
            Assert.Equal(4u, Mlod.UInt32(mdd, 4));
            // Header, then one 4-byte time per frame, then x, y and z for each of the four points
            // in each frame.
            Assert.Equal(8 + 2 * 4 + 2 * 4 * 12, mdd.Length);
            Assert.Equal(0.5f, Mlod.Single(mdd, 8));
            // Offset 28 is point 1's x in the first stored frame; Frame adds the time to x, so 1 +
            // 0.5 = 1.5.
            Assert.Equal(1.5f, Mlod.Single(mdd, 28));

            Assert.Empty(Resolutions.Items);
            Assert.False(Process.Enabled);
        }

        [Fact]
        public void CloseEndsTheProgram() {
            form.Show();
            Call(form, "btnClose_Click");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void FacesAreGroupedByTheNamedSelectionsTheyBelongTo() {
            Lod lod = Quad()
                .Selection("wheel", new byte[] { 0, 0, 0, 0 }, new byte[] { 1, 1, 0 })
                .Selection("left door", new byte[] { 0, 0, 0, 0 }, new byte[] { 1, 0, 0 });

            var chunks = Export(lod);

            // Face 0 is in both selections, joined with a semicolon in tag order; face 1 is only
            // in wheel; face 2 is in neither and falls back to Default.
            Assert.Equal(new string[] { "Default", "Default", "wheel;left door", "wheel", "Default" }, Mlod.Tags(Mlod.Chunk(chunks, "TAGS", null)).Take(5).ToArray());
            Assert.Equal(new int[] { 0, 2, 1, 3, 2, 4 }, Mlod.PolygonTags(chunks, "PICK"));
        }

        [Fact]
        public void EachTextureGetsOneSurfaceAndFacesWithoutOneAreDefault() {
            Lod lod = Quad();
            // Faces 0 and 2 have no texture and fall into the Default surface, tag 2, while face 1
            // gets b.paa, tag 3.
            lod.Textures = new string[] { "", "data\\b.paa", "" };

            var chunks = Export(lod);

            Assert.Equal(new string[] { "Default", "Default", "Default", "data\\b.paa" }, Mlod.Tags(Mlod.Chunk(chunks, "TAGS", null)));
            Assert.Equal(new int[] { 0, 2, 2, 2, 1, 3 }, Mlod.PolygonTags(chunks, "SURF"));
            // One SURF chunk per surface in use: Default and b.paa.
            Assert.Equal(2, chunks.Count(c => c.Key == "SURF"));
        }

        [Fact]
        public void PointWeightsComeFromTheSelectionBytes() {
            var chunks = Export(Quad().Selection("arm", new byte[] { 1, 0, 128, 255 }, new byte[] { 0, 0, 0 }));

            byte[] weights = Mlod.Chunk(chunks, "VMAP", "WGHT");
            // Six bytes of type and dimension and four of map name, then three six-byte entries of
            // a 2-byte point index and a 4-byte weight; point 1, whose byte is 0, gets no entry.
            Assert.Equal(6 + 4 + 3 * 6, weights.Length);
            Assert.Equal(0, Mlod.UInt16(weights, 10));
            // Byte 1 maps to weight 1, byte 128 to 128/255, and byte 255 to 1/255.
            Assert.Equal(1f, Mlod.Single(weights, 12));
            Assert.Equal(2, Mlod.UInt16(weights, 16));
            Assert.Equal(128f / 255f, Mlod.Single(weights, 18));
            Assert.Equal(3, Mlod.UInt16(weights, 22));
            Assert.Equal(1f / 255f, Mlod.Single(weights, 24));
        }
    }
}
