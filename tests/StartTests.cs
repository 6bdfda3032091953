/*
 * Covers opening the Online Monitor and the private helpers of RobotMechanismInfo. Host tests
 * click the monitor button on a fresh sample copy and check which mechanisms load, what is logged
 * and what is drawn; a linear-axis robot is answered through the host's build dialog. Helper tests
 * open a RobControllerConnection directly and call static methods through Sample.Call, which
 * unwraps reflection exceptions. Position builds a mechanism from a library file and runs
 * PositionMechanism on a RobotMechanismInfo made with its non-public constructor.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using ValleTia.OnlineMonitor;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void OnlineMonitor_OpensOnceAndLoadsTheRobotAndTrack()
        {
            using (var host = Sample.Host(Sample.Copy("track")))
            {
                Assert.True(host.GetButton("OnlineMonitor").Enabled);
                OnlineMonitorCtrl monitor = null;
                // Only the first open is logged. The second click must not add a window, which
                // Assert.Single checks.
                string log = Sample.Log(() => monitor = Sample.OpenMonitor(host));
                host.GetButton("OnlineMonitor").PerformClick();

                Assert.Single(host.Windows);
                Assert.Equal("Online Monitor", host.Windows.Single().Control.Parent.Text);
                Assert.True(monitor.TryGetMechanism("ROB_1", out Mechanism robot));
                Assert.Equal("IRB1600_6_120_02", robot.Name);
                // The robot sits 0.5 up z, and TRACK_1 gets no mechanism of its own.
                Assert.True(robot.Transform.Matrix.AlmostEquals(new Matrix4(new Vector3(0, 0, 0.5))));
                Assert.False(monitor.TryGetMechanism("TRACK_1", out _));
                // The POSITIONER unit is skipped with this log line, and the open still succeeds.
                Assert.Contains("MultiAxis robots not supported by OnlineMonitor, skipping robot: POSITIONER", log);
                string[] view = Sample.View(monitor);
                Assert.Contains(view, l => l.StartsWith("Mechanism IRB1600_6_120_02 at (0, 0, 0.5)"));
                Assert.Equal(4, view.Count(l => l.StartsWith("Box")));
            }
        }

        /// <summary>Opens the monitor, answering the host's mechanism builder dialog with OK or Cancel.</summary>
        private static OnlineMonitorCtrl OpenAnswering(HostWindow host, bool ok)
        {
            // The answer is queued before the click because the dialog only appears in
            // Application.OpenForms once the click shows it. If the dialog is not open, dialog is
            // null and the callback throws.
            host.BeginInvoke(new MethodInvoker(() =>
            {
                Form dialog = Application.OpenForms["BuildMechanismDialog"];
                (ok ? dialog.AcceptButton : dialog.CancelButton).PerformClick();
            }));
            return Sample.OpenMonitor(host);
        }

        [Fact]
        public void LinearAxisRobot_IsBuiltThroughTheHostDialog_OrSkippedWhenCancelled()
        {
            string dir = Sample.Copy("linear");
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = OpenAnswering(host, true);
                Assert.True(monitor.TryGetMechanism("ROB_1", out Mechanism robot));
                Assert.Equal(JointType.Linear, robot.GetJointTypes()[0]);
                robot.GetJointLimits(out double[] lower, out double[] upper);
                // The linear first joint gets limits of 0 to 4.
                Assert.Equal(new[] { 0.0, 4.0 }, new[] { lower[0], upper[0] });
                // A linear axis value of 2500 reads back as 2.5, while the second value, given in
                // degrees, is turned into radians.
                Sample.Edit(dir, r => Sample.Unit(r, "ROB_1").SetAttributeValue("robax", "2500 10 0 0 30 0"));
                monitor.RefreshAsync().Wait();
                Assert.Equal(2.5, robot.GetJointValues()[0], 5);
                Assert.Equal(Globals.DegToRad(10), robot.GetJointValues()[1], 5);

                host.CloseWindow(host.Windows.Single());
                // Cancelling the dialog leaves ROB_1 unloaded and logs an error; the log is
                // captured only for this second open.
                string log = Sample.Log(() => monitor = OpenAnswering(host, false));
                Assert.Contains("[Error] Collision Avoidance library is not available", log);
                Assert.False(monitor.TryGetMechanism("ROB_1", out _));
            }
        }

        [Fact]
        public void StationController_IsRefused()
        {
            // With stationController set, the button stays disabled and its tooltip gives the
            // reason.
            using (var host = Sample.Host(Sample.Copy("track", r => r.SetAttributeValue("stationController", "true"))))
            {
                Assert.False(host.GetButton("OnlineMonitor").Enabled);
                Assert.Equal("This controller type is currently not supported", host.GetButton("OnlineMonitor").ToolTipText);
            }
        }

        /// <summary>
        /// Opens a connection straight on a fresh sample copy, without a host, after applying the
        /// optional edit.
        /// </summary>
        private static RobControllerConnection Open(string name, System.Action<System.Xml.Linq.XElement> edit = null) => RobControllerConnection.Open(Sample.Copy(name, edit));

        /// <summary>
        /// GetRobotType is static, so the target is null. It returns Task&lt;string&gt;, which
        /// Result waits on.
        /// </summary>
        private static string RobotType(RobControllerConnection conn, string mu) => Sample.Result<string>(Sample.Call(typeof(RobotMechanismInfo), "GetRobotType", null, conn, mu));

        [Fact]
        public void GetRobotType_MapsDualArmSidesAndPainterSerials()
        {
            RobControllerConnection dual = Open("dualarm");
            Assert.Equal("IRB_7AXIS_NON_SP_WRIST_LEFT", RobotType(dual, "ROB_L"));
            Assert.Equal("IRB_7AXIS_NON_SP_WRIST_RIGHT", RobotType(dual, "ROB_R"));

            // For a painter robot type the result comes from the serial number's high part with
            // its ROB2_ prefix removed: ROB2_5500-0123 gives 5500-0123.
            RobControllerConnection painter = Open("track", r =>
            {
                Sample.Cfg(r, "ROBOT", "ROB_1").SetAttributeValue("use_robot_type", "ROB1_IRB5500_PAINTER");
                r.Element("Cfg").Add(new System.Xml.Linq.XElement("ROBOT_SERIAL_NUMBER", new System.Xml.Linq.XAttribute("name", "PID"), new System.Xml.Linq.XAttribute("robot_serial_number_high_part", "ROB2_5500-0123")));
            });
            Assert.Equal("5500-0123", RobotType(painter, "ROB_1"));
        }

        [Fact]
        public void StripPrefix_RemovesOnlyRob1ToRob4()
        {
            // Case is ignored for the ROB1 to ROB4 prefixes, as rob4_ shows, while ROB5_ is kept.
            string Strip(string type) => (string)Sample.Call(typeof(RobotMechanismInfo), "StripPrefix", null, type);
            Assert.Equal("IRB6700", Strip("ROB2_IRB6700"));
            Assert.Equal("IRB6700", Strip("rob4_IRB6700"));
            Assert.Equal("ROB5_IRB6700", Strip("ROB5_IRB6700"));
        }

        [Fact]
        public void GetLibraryFilePath_MatchesUpperCaseAndPicksTheHighestPatternMatch()
        {
            string Path(string type) => (string)Sample.Call(typeof(RobotMechanismInfo), "GetLibraryFilePath", null, type);
            // A lowercase type still finds its file, and irb1600_6_120 resolves to the _02
            // variant. An unknown type yields the empty string rather than null.
            Assert.EndsWith(System.IO.Path.Combine("IRB1600", "IRB1600_6_120_02.rslib"), Path("irb1600_6_120"));
            Assert.EndsWith(System.IO.Path.Combine("Library", "IRB14000/IRB14000_0.5_0.5_Left.rslib"), Path("IRB_7AXIS_NON_SP_WRIST_LEFT"));
            Assert.Equal("", Path("IRB9999"));
        }

        [Fact]
        public void InfoStreamJointFactors_AreZeroForLockedAndUnlistedJoints()
        {
            // Seven factors are asked for ROB_1; the last two come out 0 and the rest 1.
            var factors = Sample.Result<double[]>(Sample.Call(typeof(RobotMechanismInfo), "GetInfoStreamJointFactors", null, Open("track"), "ROB_1", 7));
            Assert.Equal(new[] { 1.0, 1, 1, 1, 1, 0, 0 }, factors);
        }

        private static Mechanism Position(string name, Matrix4 baseFrame, string movedBy)
        {
            var mech = (Mechanism)GraphicComponentLibrary.Load(GetLibrary(), true).RootComponent;
            mech.Name = name;
            // The 0.3 given here reappears as the second vector of the expected matrix in the
            // first case below.
            mech.SetKinematicsData(new KinematicsData(null, 0.3, 0, 0, 0, true));
            // Uses the first non-public constructor in declaration order, passing the base frame
            // and moving unit given to Position.
            var info = typeof(RobotMechanismInfo).GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)[0]
                .Invoke(new object[] { "ROB_1", mech, null, baseFrame, movedBy, null, new double[6] });
            Sample.Call(typeof(RobotMechanismInfo), "PositionMechanism", info);
            return mech;
        }

        private static string GetLibrary() => (string)Sample.Call(typeof(RobotMechanismInfo), "GetLibraryFilePath", null, "IRB1600_6_120");

        [Fact]
        public void PositionMechanism_UsesTaskFrameOrTransformPerBranch()
        {
            var frame = new Matrix4(new Vector3(1, 2, 3));
            // A plain robot with an identity base and no moving unit gets that matrix as both its
            // task frame and its transform.
            Mechanism plain = Position("IRB1600", Matrix4.Identity, "");
            var gravity = new Matrix4(Vector3.ZeroVector, new Vector3(0.3, 0, 0));
            Assert.True(plain.Task.TaskFrame.AlmostEquals(gravity));
            Assert.True(plain.Transform.Matrix.AlmostEquals(gravity));

            // For IRB6620LX the task frame is the model base frame, and the transform stays
            // identity despite the base frame given.
            Mechanism lx = Position("IRB6620LX", frame, "");
            Assert.True(lx.Task.TaskFrame.AlmostEquals(lx.ModelBaseFrame));
            Assert.True(lx.Transform.Matrix.AlmostEquals(Matrix4.Identity));

            // With a moving unit, the base frame goes into the transform and the task frame stays
            // identity.
            Mechanism moved = Position("IRB1600", frame, "TRACK_1");
            Assert.True(moved.Task.TaskFrame.AlmostEquals(Matrix4.Identity));
            Assert.True(moved.Transform.Matrix.AlmostEquals(frame));
        }
    }
}
