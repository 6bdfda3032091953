/*
 * Tests the kinematic-limitations overlay. Joints near a limit get a coloured link highlight and a
 * text label, a six-axis wrist near singularity gets a label, and a dual-arm station draws arm
 * planes. Robot builds a mechanism from an inline library file and wraps it through
 * RobotMechanismInfo's non-public constructor, so KinematicLimitations runs on a bare
 * GraphicControl without a station host. Show runs one Update and returns the labels, and
 * Highlight reads a link's colour in that view. The button and plane tests instead use a hosted
 * sample station and the command bar button.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.OnlineMonitor;
using Xunit;

namespace Tests
{
    public class KinematicLimitationsTests
    {
        /// <summary>
        /// Six revolute joints, each 0.2 m along z from its parent, with limits in degrees. Tests
        /// change one joint by replacing its exact attribute text, so each min/max pair must stay
        /// unique.
        /// </summary>
        private const string SixAxes =
            "<Joint parent='Base' child='Link1' type='Revolute' min='-180' max='180' frame='0 0 0.2 0 0 0' />" +
            "<Joint parent='Link1' child='Link2' type='Revolute' min='-63' max='136' frame='0 0 0.2 0 0 0' />" +
            "<Joint parent='Link2' child='Link3' type='Revolute' min='-235' max='55' frame='0 0 0.2 0 0 0' />" +
            "<Joint parent='Link3' child='Link4' type='Revolute' min='-200' max='200' frame='0 0 0.2 0 0 0' />" +
            "<Joint parent='Link4' child='Link5' type='Revolute' min='-115' max='115' frame='0 0 0.2 0 0 0' />" +
            "<Joint parent='Link5' child='Link6' type='Revolute' min='-400' max='400' frame='0 0 0.2 0 0 0' />";

        /// <summary>A robot from a library of the given model and joints, set to the given values (degrees, metres).</summary>
        private static RobotMechanismInfo Robot(string model, string joints, params double[] values)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(file, "<Mechanism name='" + model + "_1' model='" + model + "' base='Base'>" + joints + "<Flange link='Link6' /></Mechanism>");
            var mech = (Mechanism)GraphicComponentLibrary.Load(file, true).RootComponent;
            JointType[] types = mech.GetJointTypes();
            // Revolute values are given in degrees and converted to radians; other joint values
            // pass through as metres.
            mech.SetJointValues(values.Select((v, i) => types[i] == JointType.Revolute ? Globals.DegToRad(v) : v).ToArray(), false);
            // The argument list must match the first non-public constructor's parameters in order.
            // The last argument is a zero-filled array as long as the joint values.
            return (RobotMechanismInfo)typeof(RobotMechanismInfo).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0]
                .Invoke(new object[] { "ROB_1", mech, null, Matrix4.Identity, "", null, new double[values.Length] });
        }

        private static string[] Show(GraphicControl view, params RobotMechanismInfo[] robots)
        {
            // Update(true) draws once for the robots the delegate returns. Labels are the Detail
            // of Text items, in drawing order.
            new KinematicLimitations(view, () => robots).Update(true);
            return view.TemporaryGraphics.Items.Where(g => g.Kind == "Text").Select(g => g.Detail).ToArray();
        }

        private static string Highlight(GraphicControl view, RobotMechanismInfo robot, string link)
        {
            var gfx = robot.Mechanism.GraphicComponents.First(c => c.Name == link).Gfx;
            // Highlights are stored per view, so the colour is looked up by this view's ID; an
            // unhighlighted link gives "none".
            return gfx.Highlights.TryGetValue(view.GetView().ViewID, out System.Drawing.Color color) ? color.Name : "none";
        }

        [Fact]
        public void Button_ShowsAJointNearItsLimit_AndPressedAgainClearsIt()
        {
            // The copied station's ROB_1 robax puts J1 at -172 degrees, 8 from its -180 limit,
            // which is a yellow warning. J5 at 30 keeps the wrist away from singularity.
            string dir = Sample.Copy("track", r => Sample.Unit(r, "ROB_1").SetAttributeValue("robax", "-172 0 0 0 30 0"));
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                // Awaiting the refresh makes the monitor hold the new joint values before the
                // button draws.
                monitor.RefreshAsync().Wait();
                var button = monitor.GraphicControl.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Name == "OnlineMonitorShowKinLimitations");
                button.PerformClick();
                string[] view = Sample.View(monitor);
                Assert.Contains("  link Link1 highlighted Yellow", view);
                Assert.Contains(view, l => l.StartsWith("Text") && l.Contains("\"J1=-172.00 deg (limit: -180.00)\""));
                Assert.True(ABB.Robotics.RobotStudio.Environment.CommandBarButton.FromID("OnlineMonitorShowKinLimitations").QueryUpdate().Checked);

                button.PerformClick();
                view = Sample.View(monitor);
                // The second click clears labels, lines and highlights together.
                Assert.DoesNotContain(view, l => l.StartsWith("Text") || l.StartsWith("Line") || l.Contains("highlighted"));
            }
        }

        [Fact]
        public void Margins_WarnAndErrorOnBothLimitSigns_ErrorFirst()
        {
            using (var view = new GraphicControl())
            {
                // Worked margins: J1 at -178 is 2 degrees from -180 and turns red. J2 at 130 is 6
                // from 136 and J3 at -227 is 8 from -235, both yellow. J4 at 0 gets no highlight,
                // and J6 at 399 is 1 from 400, so it is labelled. Labels follow joint order.
                RobotMechanismInfo robot = Robot("IRB1600", SixAxes, -178, 130, -227, 0, 30, 399);
                string[] labels = Show(view, robot);
                Assert.Equal("Red", Highlight(view, robot, "Link1"));
                Assert.Equal("Yellow", Highlight(view, robot, "Link2"));
                Assert.Equal("Yellow", Highlight(view, robot, "Link3"));
                Assert.Equal("none", Highlight(view, robot, "Link4"));
                Assert.Equal(new[] { "\"J1=-178.00 deg (limit: -180.00)\"", "\"J2=130.00 deg (limit: 136.00)\"", "\"J3=-227.00 deg (limit: -235.00)\"", "\"J6=399.00 deg (limit: 400.00)\"" }, labels);
            }
            using (var view = new GraphicControl())
            {
                // A positive low limit and a negative high limit: the margins still lie inside the range.
                string joints = SixAxes.Replace("min='-200' max='200'", "min='10' max='200'").Replace("min='-115' max='115'", "min='-115' max='-10'");
                // The margin is measured from each limit toward the inside of the range whatever
                // its sign. J4 at 17 is 7 degrees above its low limit of 10, giving yellow; J5 at
                // -13 is 3 below its high limit of -10, giving red.
                RobotMechanismInfo robot = Robot("IRB1600", joints, 0, 0, 0, 17, -13, 0);
                Assert.Equal(new[] { "\"J4=17.00 deg (limit: 10.00)\"", "\"J5=-13.00 deg (limit: -10.00)\"" }, Show(view, robot));
                Assert.Equal("Yellow", Highlight(view, robot, "Link4"));
                Assert.Equal("Red", Highlight(view, robot, "Link5"));
            }
        }

        [Fact]
        public void PrismaticJoints_UseThePrismaticMargins()
        {
            using (var view = new GraphicControl())
            {
                string joints = SixAxes.Replace("type='Revolute' min='-63' max='136'", "type='Linear' min='-1' max='1'");
                RobotMechanismInfo robot = Robot("IRB1600", joints, 0, 0.93, 0, 0, 30, 0);
                // J2 is now linear from -1 to 1 m. At 0.93 m it is 70 mm from the limit, so it is
                // labelled in millimetres and highlighted yellow.
                Assert.Equal(new[] { "\"J2=930.00 mm (limit: 1000.00)\"" }, Show(view, robot));
                Assert.Equal("Yellow", Highlight(view, robot, "Link2"));
            }
        }

        [Fact]
        public void WristSingularity_OnlyForSixAxisRobotsOtherThanExcludedModels()
        {
            // With J5 at 2 degrees, a six-axis robot is labelled for wrist singularity. The same
            // pose gives no label for the excluded model or for a robot with a seventh joint.
            Assert.Equal(new[] { "\"Wrist singularity\"" }, Show(new GraphicControl(), Robot("IRB1600", SixAxes, 0, 0, 0, 0, 2, 0)));
            Assert.Empty(Show(new GraphicControl(), Robot("ESMERALDA", SixAxes, 0, 0, 0, 0, 2, 0)));
            string seven = SixAxes + "<Joint parent='Link6' child='Link7' type='Revolute' min='-180' max='180' frame='0 0 0.1 0 0 0' />";
            Assert.Empty(Show(new GraphicControl(), Robot("IRB1600", seven, 0, 0, 0, 0, 2, 0, 0)));
        }

        /// <summary>
        /// The edit is applied to the copied station description before hosting. The command is
        /// executed directly, and arm planes are counted as Rectangle lines.
        /// </summary>
        private static int Planes(Action<System.Xml.Linq.XElement> edit)
        {
            using (var host = Sample.Host(Sample.Copy("dualarm", edit)))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                ABB.Robotics.RobotStudio.Environment.CommandBarButton.FromID("OnlineMonitorShowKinLimitations").Execute();
                return Sample.View(monitor).Count(l => l.StartsWith("Rectangle"));
            }
        }

        [Fact]
        public void ArmPlanes_OnlyUnderTheOldArmAngleDefinition()
        {
            // The unedited dual-arm station draws four planes. Version 6.5.0 with
            // use_old_arm_angle_definition set to FALSE on every ROBOT entry draws none.
            Assert.Equal(4, Planes(r => { }));
            Assert.Equal(0, Planes(r =>
            {
                r.SetAttributeValue("version", "6.5.0");
                foreach (var robot in r.Element("Cfg").Elements("ROBOT"))
                    robot.SetAttributeValue("use_old_arm_angle_definition", "FALSE");
            }));
        }
    }
}
