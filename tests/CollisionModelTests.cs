/*
 * Tests how the online monitor handles collision-avoidance models. The station tests copy the
 * sample "track" station, host it, open the monitor and read the view back as text lines; lines
 * starting with "Mesh" are the models. The Object helper wraps an XML fragment in a namespaced
 * root, so ObjectData can be checked for defaults, units, attachment and equality without a
 * station. The configuration tests edit the copied files before Sample.Host runs, because the
 * monitor reads them when it opens.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ValleTia.OnlineMonitor;
using Xunit;

namespace Tests
{
    public class CollisionModelTests
    {
        /// <summary>
        /// Keeps only mesh lines, so other graphics the monitor draws do not change the counts.
        /// </summary>
        private static string[] Meshes(OnlineMonitorCtrl monitor) => Sample.View(monitor).Where(l => l.StartsWith("Mesh")).ToArray();

        [Fact]
        public void Models_AreShownAtTheirHomePoses_AndTheButtonHidesAndShowsThem()
        {
            using (var host = Sample.Host(Sample.Copy("track")))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                // Both models appear at their home poses. Order and colour are part of the
                // expected text, so reordering the configuration's objects changes this assertion.
                Assert.Equal(new[] { "Mesh at (3, 1, 0) vertices 8 White", "Mesh at (-0.5, 0.5, 0) vertices 8 Gray" }, Meshes(monitor));

                var button = monitor.GraphicControl.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Name == "OnlineMonitorShowCAObjects");
                // The button toggles visibility: the first click removes both meshes and the
                // second brings them back. Positions were checked above, so only the count is
                // compared afterwards.
                button.PerformClick();
                Assert.Empty(Meshes(monitor));
                button.PerformClick();
                Assert.Equal(2, Meshes(monitor).Length);
            }
        }

        [Fact]
        public void ConfigurationBreakingTheSchema_FallsBackToTheTemplate()
        {
            string dir = Sample.Copy("track");
            string cfg = Path.Combine(dir, "HOME", "CA_Models", "ca_configuration.xml");
            // An unknown element before the first Pair breaks the schema but leaves the XML
            // well-formed, so the failure comes from validation rather than parsing.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("<Pair ", "<Unknown /><Pair "));
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = null;
                // The monitor is assigned inside the lambda so it can be used after Sample.Log
                // returns the captured log text.
                string log = Sample.Log(() => monitor = Sample.OpenMonitor(host));
                Assert.Contains("Error parsing ca_configuration.xml", log);
                // The template used as the fallback defines no models.
                Assert.Empty(Meshes(monitor));
            }
        }

        [Fact]
        public void MissingConfiguration_IsLoggedAsWarning()
        {
            string dir = Sample.Copy("track");
            File.Delete(Path.Combine(dir, "HOME", "CA_Models", "ca_configuration.xml"));
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = null;
                string log = Sample.Log(() => monitor = Sample.OpenMonitor(host));
                // A deleted file is reported as a warning, unlike the parse error for an invalid
                // one.
                Assert.Contains("[Warning] The ca_configuration.xml file does not exist!", log);
            }
        }

        private static ObjectData Object(string xml)
        {
            var doc = new XmlDocument();
            // The fragment must be in this namespace because ObjectData gets a manager binding the
            // "ns" prefix to it. FirstChild is the fragment's own root element.
            doc.LoadXml("<CollisionAvoidance xmlns='urn:abb-robotics-collisionavoidance'>" + xml + "</CollisionAvoidance>");
            var nsm = new XmlNamespaceManager(doc.NameTable);
            nsm.AddNamespace("ns", "urn:abb-robotics-collisionavoidance");
            return new ObjectData((XmlElement)doc.DocumentElement.FirstChild, nsm);
        }

        [Fact]
        public void ObjectData_DefaultsAndUnits()
        {
            ObjectData bare = Object("<Object />");
            Assert.Equal("", bare.Name);
            Assert.Equal("Stationary", bare.Type);
            // Without a Geometry element, the hull file name is empty and the safety distance is
            // zero.
            Assert.Equal("", bare.HullFileName);
            Assert.Equal(0, bare.SafetyDistance);
            Assert.True(bare.Active);

            ObjectData full = Object("<Object name='Fence' type='Tool' active='false'><Geometry file='models/Fence.xml' safetyDistance='25' /></Object>");
            Assert.Equal("Fence", full.Name);
            Assert.Equal("Tool", full.Type);
            // The hull name is the geometry file name without folder or extension:
            // "models/Fence.xml" gives "Fence". With no Geometry element it falls back to the
            // object name.
            Assert.Equal("Fence", full.HullFileName);
            // safetyDistance is read in millimetres and held in metres: 25 becomes 0.025. The
            // comparison uses 10 decimal places to absorb floating-point rounding.
            Assert.Equal(0.025, full.SafetyDistance, 10);
            Assert.False(full.Active);
            Assert.Equal("Nameless", Object("<Object name='Nameless' />").HullFileName);
        }

        [Fact]
        public void ObjectData_AttachmentFollowsItsElement_AndEqualsIsNodeIdentity()
        {
            ObjectData attached = Object("<Object><Attachment mechUnit='ROB_1' /></Object>");
            // An Attachment naming only a mechanical unit gives attach frame 0.
            Assert.Equal(0, attached.AttachFrame);
            Assert.True(attached.Attached);
            attached.Attached = false;
            Assert.False(attached.Attached);

            // Equals compares the underlying element. A new ObjectData over the same element is
            // equal even with no namespace manager; null and other types are not.
            Assert.True(attached.Equals(new ObjectData(attached.Element, null)));
            Assert.False(attached.Equals(null));
            Assert.False(attached.Equals("ROB_1"));
        }

        [Fact]
        public void HullFile_FacesAreClosedWithMinusOne()
        {
            ObjectData fence = Object("<Object name='Fence'><Geometry file='Fence.xml' /></Object>");
            fence.LoadHullAndMesh(Path.Combine(Sample.Copy("track"), "HOME", "CA_Models"));
            var face = fence.HullMesh.Bodies.Single().Faces.Single();
            Assert.Equal(8, face.Vertices.Count);
            // WireIndices lists each loop's vertex indices and ends it with -1, so the first two
            // four-vertex loops take five entries each.
            Assert.Equal(new[] { 0, 2, 3, 1, -1, 4, 5, 7, 6, -1 }, face.WireIndices.Take(10));
            Assert.Equal(30, face.WireIndices.Count);
        }
    }
}
