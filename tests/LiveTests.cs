/*
 * Checks an opened Online Monitor against a live sample controller. Each test copies a sample
 * controller folder, starts the host on it and opens the monitor. It then edits controller.xml and
 * calls RefreshAsync, waiting on the task so the assertions see a finished refresh. Results are
 * read back as joint values, mechanism placement, view text, temporary graphics and the private
 * polling timer. Tests that change the shared update-rate option or subscribe to the monitor's
 * static events undo that in finally blocks, so later tests start from the same state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.OnlineMonitor;
using Xunit;

namespace Tests
{
    public class LiveTests
    {
        /// <summary>
        /// Converts degrees to radians element by element, so expected joint values can be written
        /// in degrees; Rad(180) gives an array holding π.
        /// </summary>
        private static double[] Rad(params double[] degrees) => degrees.Select(Globals.DegToRad).ToArray();

        /// <summary>
        /// Checks the lengths first and then each pair to 5 decimal places, so converted radians
        /// need not match bit for bit.
        /// </summary>
        private static void AssertClose(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], 5);
        }

        [Fact]
        public void Refresh_MovesJointsAndTheRobotOnItsTrack()
        {
            string dir = Sample.Copy("track");
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                // Writes six ROB_1 joint angles in degrees and a single TRACK_1 axis value. After
                // the refresh the robot must show those angles and sit at a new place on its
                // track.
                Sample.Edit(dir, r =>
                {
                    Sample.Unit(r, "ROB_1").SetAttributeValue("robax", "10 20 30 40 50 60");
                    Sample.Unit(r, "TRACK_1").SetAttributeValue("robax", "2500");
                });
                monitor.RefreshAsync().Wait();

                // The bool result is ignored. If ROB_1 were missing, robot would stay null and the
                // next line would fail with a NullReferenceException.
                monitor.TryGetMechanism("ROB_1", out Mechanism robot);
                AssertClose(Rad(10, 20, 30, 40, 50, 60), robot.GetJointValues());
                Assert.Equal(new Vector3(3, -1, 0), robot.Transform.Translation);
                // A DarkOrange box must be in the view at this position and size. Only the start
                // of the view text line is compared, so anything after it is not checked.
                Assert.Contains(Sample.View(monitor), l => l.StartsWith("Box at (2.4, -1.6, -0.1) size (1.2, 1.2, 0.1) DarkOrange"));
            }
        }

        [Fact]
        public void Refresh_PutsTheIntegratedUnitAsThirdJoint()
        {
            using (var host = Sample.Host(Sample.Copy("dualarm")))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                monitor.RefreshAsync().Wait();
                monitor.TryGetMechanism("ROB_R", out Mechanism arm);
                // The arm reports seven joint values, and by the test's name the third slot holds
                // the integrated unit's value.
                AssertClose(Rad(0, -130, -135, 30, 0, 40, 0), arm.GetJointValues());
            }
        }

        /// <summary>
        /// Selects the temporary graphics of kind Cone, which is how these tests find the drawn
        /// tool.
        /// </summary>
        private static ABB.Robotics.RobotStudio.Stations.Forms.TemporaryGraphic[] Cones(OnlineMonitorCtrl monitor) =>
            monitor.GraphicControl.TemporaryGraphics.Items.Where(g => g.Kind == "Cone").ToArray();

        [Fact]
        public void Tool_IsDrawnAlongTheToolFrame_MovedAndRedrawnOnChange()
        {
            string dir = Sample.Copy("track");
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                monitor.RefreshAsync().Wait();
                // Single also asserts that exactly one cone exists after the first refresh.
                var first = Cones(monitor).Single();
                Assert.Equal("Cone at (2.21, -1, 1.62) axis (1, 0, 0) radius 0.01 height 0.15 Azure", first.ToString());

                // Changes only the ROB_1 pose and leaves the tool data as it was.
                Sample.Edit(dir, r => Sample.Unit(r, "ROB_1").SetAttributeValue("pose", "2.36 -1 1.72 0.7071 0 0.7071 0"));
                monitor.RefreshAsync().Wait();
                // The same graphic object must survive the move, so it is repositioned rather than
                // replaced. Its translation follows the new pose up to z 1.72.
                Assert.Same(first, Cones(monitor).Single());
                Assert.Equal(new Vector3(2.21, -1, 1.72), first.Matrix.Translation);

                // Replaces the tool data text. Compared with the first cone, x drops by 0.05 (2.21
                // to 2.16) as the height grows by 0.05 (0.15 to 0.2), so the cone is redrawn with
                // a new shape.
                Sample.Edit(dir, r => r.Element("Data").Value = "[TRUE,[[0,0,200],[1,0,0,0]],[1,[0,0,50],[1,0,0,0],0,0,0]]");
                monitor.RefreshAsync().Wait();
                Assert.Equal("Cone at (2.16, -1, 1.72) axis (1, 0, 0) radius 0.01 height 0.2 Azure", Cones(monitor).Single().ToString());
            }
        }

        [Fact]
        public void Refresh_IsSkippedInSimulationSpeedMode()
        {
            string dir = Sample.Copy("track");
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                Sample.Edit(dir, r =>
                {
                    // With virtual time set to SimulationSpeed the refresh must leave the joints
                    // alone, so the first joint stays exactly 0 instead of 10 degrees.
                    r.SetAttributeValue("virtualTime", "SimulationSpeed");
                    Sample.Unit(r, "ROB_1").SetAttributeValue("robax", "10 0 0 0 0 0");
                });
                monitor.RefreshAsync().Wait();
                monitor.TryGetMechanism("ROB_1", out Mechanism robot);
                Assert.Equal(0, robot.GetJointValues()[0]);
            }
        }

        [Fact]
        public void FailingRead_SlowsPollingTo10s_UntilTheControllerAnswersAgain()
        {
            string dir = Sample.Copy("track");
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                // The timer is a private field, read by reflection; 500 ms is its interval with
                // the default update-rate option.
                var timer = Sample.Get<Timer>(monitor, "timerUpdate");
                Assert.Equal(500, timer.Interval);

                // An unparseable joint string makes the read fail, which must stretch the interval
                // to 10 s. One good read afterwards restores 500 ms.
                Sample.Edit(dir, r => Sample.Unit(r, "ROB_1").SetAttributeValue("robax", "not a number"));
                monitor.RefreshAsync().Wait();
                Assert.Equal(10000, timer.Interval);

                Sample.Edit(dir, r => Sample.Unit(r, "ROB_1").SetAttributeValue("robax", "0 0 0 0 0 0"));
                monitor.RefreshAsync().Wait();
                Assert.Equal(500, timer.Interval);
            }
        }

        [Fact]
        public void UpdateRateOption_SetsTheTimer_WithA50msMinimum()
        {
            using (var host = Sample.Host(Sample.Copy("track")))
            {
                var timer = Sample.Get<Timer>(Sample.OpenMonitor(host), "timerUpdate");
                try
                {
                    // The option is given in seconds, so 0.2 becomes 200 ms. 0.02 would be 20 ms
                    // and is raised to the 50 ms minimum instead.
                    Options.SetValue("RobotStudioOnline", "OnlineMonitor.UpdateRate", 0.2);
                    Assert.Equal(200, timer.Interval);
                    Options.SetValue("RobotStudioOnline", "OnlineMonitor.UpdateRate", 0.02);
                    Assert.Equal(50, timer.Interval);
                }
                finally
                {
                    // The option is shared by every test, so it is put back to 0.5 s, the 500 ms
                    // other tests expect, even when an assertion fails.
                    Options.SetValue("RobotStudioOnline", "OnlineMonitor.UpdateRate", 0.5);
                }
            }
        }

        [Fact]
        public void Disconnect_StopsPolling_AndConnectRestartsIt()
        {
            using (var host = Sample.Host(Sample.Copy("track")))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                var timer = Sample.Get<Timer>(monitor, "timerUpdate");
                Assert.True(timer.Enabled);
                host.Controller.RobControllerConnection.SetConnected(false);
                // DoEvents lets pending window messages run before the timer's state is read.
                Application.DoEvents();
                Assert.False(timer.Enabled);
                host.Controller.RobControllerConnection.SetConnected(true);
                Application.DoEvents();
                Assert.True(timer.Enabled);
            }
        }

        [Fact]
        public void LowBandwidth_HasNoTimer_AndRefreshButtonUpdatesOnce()
        {
            // Low bandwidth is set in the copy before the host starts, so the monitor opens in
            // that mode.
            string dir = Sample.Copy("track", r => r.SetAttributeValue("lowBandwidth", "true"));
            using (var host = Sample.Host(dir))
            {
                OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                Assert.False(Sample.Get<Timer>(monitor, "timerUpdate").Enabled);
                var refresh = monitor.GraphicControl.Controls.OfType<Button>().Single(b => b.Name == "OnlineMonitorRefresh");

                Sample.Edit(dir, r => Sample.Unit(r, "ROB_1").SetAttributeValue("robax", "10 0 0 0 0 0"));
                // No RefreshAsync is awaited here, so the click must already have applied the new
                // first joint by the time PerformClick returns.
                refresh.PerformClick();
                monitor.TryGetMechanism("ROB_1", out Mechanism robot);
                Assert.Equal(Globals.DegToRad(10), robot.GetJointValues()[0], 5);
            }
        }

        [Fact]
        public void Open_RaisesLoaded_AndClosingTheTabDeletesGraphicsAndRaisesClosed()
        {
            OnlineMonitorCtrl loaded = null, closed = null;
            // The handlers record the sender, which lets the test check which monitor raised each
            // static event.
            EventHandler onLoaded = (s, e) => loaded = (OnlineMonitorCtrl)s, onClosed = (s, e) => closed = (OnlineMonitorCtrl)s;
            OnlineMonitorCtrl.NewOnlineMonitorLoaded += onLoaded;
            OnlineMonitorCtrl.OnlineMonitorClosed += onClosed;
            try
            {
                using (var host = Sample.Host(Sample.Copy("track")))
                {
                    OnlineMonitorCtrl monitor = Sample.OpenMonitor(host);
                    Assert.Same(monitor, loaded);
                    Assert.True(monitor.IsLoaded);
                    Assert.Equal(new Guid("6f1d2c3b-0a4e-4b5f-9c8d-7e6f5a4b3c2d"), monitor.SystemId);
                    monitor.TryGetMechanism("ROB_1", out Mechanism robot);
                    var station = (Station)monitor.GraphicControl.RootObject;

                    // Focus is placed on a button inside the monitor before its window is closed.
                    host.ActiveControl = monitor.GraphicControl.Controls.OfType<Button>().First();
                    host.CloseWindow(host.Windows.Single());
                    Assert.Same(monitor, closed);
                    Assert.False(monitor.IsLoaded);
                    // Closing must remove both the temporary graphics and the station's graphic
                    // components and leave no windows. A later open must then yield a new monitor
                    // instance.
                    Assert.Empty(monitor.GraphicControl.TemporaryGraphics.Items);
                    Assert.Empty(station.GraphicComponents);
                    Assert.Empty(host.Windows);
                    Assert.NotSame(monitor, Sample.OpenMonitor(host));
                }
            }
            finally
            {
                // The events are static, so these handlers are removed even on failure; otherwise
                // they would keep firing for later tests' monitors.
                OnlineMonitorCtrl.NewOnlineMonitorLoaded -= onLoaded;
                OnlineMonitorCtrl.OnlineMonitorClosed -= onClosed;
            }
        }
    }
}
