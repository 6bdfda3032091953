/*
 * Tests the Helper methods that turn XML pose attributes into Matrix4 values and back, and the one
 * that computes a tool frame from a mechanism. Attributes hold millimetres and are read as metres.
 * Element builds a throwaway HomePose element with the given attributes, which the parse and write
 * tests share.
 */
using System.Xml;
using ABB.Robotics.Math;
using ValleTia.OnlineMonitor;
using Xunit;

namespace Tests
{
    public class HelperTests
    {
        private static XmlElement Element(string attributes)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<HomePose " + attributes + " />");
            return doc.DocumentElement;
        }

        [Fact]
        public void ParseMatrix_TakesEulerThenQuatThenAxes_InMetres()
        {
            // When euler and quat are both present, euler is used and quat is ignored. The
            // translation 500 0 -250 mm becomes (0.5, 0, -0.25) m, and the rotation is a quarter
            // turn about z.
            Matrix4 euler = Helper.ParseMatrix(Element("t='500 0 -250' euler='0 0 1.5707963' quat='0 1 0 0'"));
            Assert.True(euler.AlmostEquals(new Matrix4(new Vector3(0.5, 0, -0.25), new Vector3(0, 0, System.Math.PI / 2))));

            // Without euler, quat wins over the axis attributes. (0, 1, 0, 0) is a half turn about
            // x, so y and z flip sign, and x='0 1 0' is ignored.
            Matrix4 quat = Helper.ParseMatrix(Element("quat='0 1 0 0' x='0 1 0'"));
            Assert.True(quat.AlmostEquals(new Matrix4(new Vector3(1, 0, 0), new Vector3(0, -1, 0), new Vector3(0, 0, -1), Vector3.ZeroVector)));

            // Missing axes take the world axes; a missing t is the origin.
            Matrix4 axes = Helper.ParseMatrix(Element("y='0 0 1' z='0 -1 0'"));
            Assert.True(axes.AlmostEquals(new Matrix4(new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, -1, 0), Vector3.ZeroVector)));
            // With no attributes at all, the result is the identity matrix.
            Assert.True(Helper.ParseMatrix(Element("")).AlmostEquals(Matrix4.Identity));
        }

        [Fact]
        public void GetToolMatrix_OfAStationMechanism_PointsZToTheTcp_AndIsNullForATcpAtTheFlange()
        {
            // Loads a real robot library from the application's library directory, so this test
            // needs that directory to be present.
            string file = System.IO.Path.Combine(ValleTia.GUISupport.AppConfiguration.ABBLibraryDirectory, "IRB1600", "IRB1600_6_120_01.rslib");
            var mech = (ABB.Robotics.RobotStudio.Stations.Mechanism)ABB.Robotics.RobotStudio.Stations.GraphicComponentLibrary.Load(file, true).RootComponent;
            Matrix4 flange = mech.GetFlanges()[0].GlobalMatrix;
            // The tool is 0.15 m along z from the flange. The cast shows GetToolMatrix returns a
            // nullable value, which is null when the tool is the identity.
            Matrix4 tool = (Matrix4)Helper.GetToolMatrix(mech, new Matrix4(new Vector3(0, 0, 0.15), new Vector3(0, 0, 0)));
            Assert.True(tool.AlmostEquals(flange));
            Assert.Null(Helper.GetToolMatrix(mech, Matrix4.Identity));
        }

        [Fact]
        public void ParseDoubleArray_SkipsRepeatedSpaces()
        {
            // Each value is multiplied by the second argument: 1, -2 and 0.25 times 2 give 2, -4
            // and 0.5. Leading, trailing and repeated spaces are skipped.
            Assert.Equal(new[] { 2.0, -4.0, 0.5 }, Helper.ParseDoubleArray("  1   -2 0.25 ", 2));
        }

        [Fact]
        public void WriteMatrix_WritesMillimetresAndAFourDigitQuaternion()
        {
            XmlElement elem = Element("");
            Helper.WriteMatrix(elem, new Matrix4(new Vector3(1.23456, 0.5, 0), new Quaternion(0.7071068, 0, 0.7071068, 0)));
            // Metres are written as millimetres rounded to one decimal: 1.23456 gives 1234.56,
            // written "1234.6", and 0.5 gives "500". Quaternion parts are rounded to four digits.
            Assert.Equal("1234.6 500 0", elem.GetAttribute("t"));
            Assert.Equal("0.7071 0 0.7071 0", elem.GetAttribute("quat"));
        }
    }
}
