/*
 * Tests for the CAHandCfg page, which configures collision-avoidance hulls for gripper fingers and
 * gripper bases on a dual-arm controller. Each test works on its own copy of a sample controller
 * directory from Sample.Copy, which an optional callback can edit, and then either drives the page
 * inside the dialog the host opens or builds the page directly on a RobControllerConnection. The
 * tests check the results on disk, in ca_configuration.xml and in the per-object hull files under
 * HOME/CA, and in the page's controls once it is reopened. Private members are set, read and
 * called by name through Sample.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.RobApi;
using ValleTia.OnlineMonitor;
using Xunit;

namespace Tests
{
    public class HandConfigurationTests
    {
        private static readonly XNamespace Ns = "urn:abb-robotics-collisionavoidance";

        private static T Field<T>(CAHandCfg page, string name) => Sample.Get<T>(page, name);

        /// <summary>The page in a shown form, loaded from the controller.</summary>
        private static CAHandCfg Page(RobControllerConnection conn)
        {
            var form = new Form();
            var page = new CAHandCfg(conn) { Dock = DockStyle.Fill };
            form.Controls.Add(page);
            form.Show();
            Application.DoEvents();
            return page;
        }

        /// <summary>
        /// Picks the arm and sets whether its fingers and its gripper base are included;
        /// includeBase defaults to true, so a call that leaves it out keeps the base.
        /// </summary>
        private static void Fingers(CAHandCfg page, bool left, bool include, bool includeBase = true)
        {
            Field<RadioButton>(page, left ? "radioButtonLeft" : "radioButtonRight").Checked = true;
            Field<CheckBox>(page, "checkBoxFingers").Checked = include;
            Field<CheckBox>(page, "checkBoxHand").Checked = includeBase;
        }

        private static XDocument Config(string dir) => XDocument.Load(Path.Combine(dir, "HOME", "CA", "ca_configuration.xml"));

        [Fact]
        public void HandPage_AppliesUserDefinedFingers_AndReopensWithThem()
        {
            string dir = Sample.Copy("dualarm");
            using (var host = Sample.Host(dir))
            {
                Assert.True(host.GetButton("CollisionAvoidanceHandCfg").Enabled);
                string caption = null;
                string[] preview = null;
                // The callback is queued before the button click. It runs only once the click has
                // opened the dialog and its message loop is pumping, so it can look the dialog up
                // by name, work the page and close the dialog, which lets PerformClick return.
                host.BeginInvoke(new MethodInvoker(() =>
                {
                    Form dialog = Application.OpenForms["DialogBox"];
                    var page = dialog.Controls.OfType<CAHandCfg>().Single();
                    caption = dialog.Text;
                    Fingers(page, true, true);
                    // The timer handler is called directly so that the preview is built at once
                    // and does not wait for the timer to fire.
                    Sample.Call(typeof(CAHandCfg), "timer1_Tick", page, null, EventArgs.Empty);
                    preview = Field<GraphicControl>(page, "_gc").GetViewText();
                    Field<RadioButton>(page, "radioButtonUserDefined").Checked = true;
                    Field<NumericTextBox>(page, "numericTextBoxL").Value = 0.08;
                    // Focus moves to Apply, as a user's click would, before the apply is run and
                    // waited for.
                    dialog.Controls.OfType<FlowLayoutPanel>().Single().Controls["Apply"].Select();
                    page.ApplyAsync().Wait();
                    dialog.Close();
                }));
                host.GetButton("CollisionAvoidanceHandCfg").PerformClick();

                Assert.Equal("Collision avoidance: dualarm", caption);
                Assert.StartsWith("Mechanism ABB_Smart_Gripper_Servo_Fingers", preview[0]);
                Assert.StartsWith("Mesh at (-0.036, -0.01, 0.091)", preview[1]);
                XElement obj = Config(dir).Root.Element(Ns + "Object");
                Assert.Equal("ROB_L_Fingers", (string)obj.Attribute("name"));
                string hull = File.ReadAllText(Path.Combine(dir, "HOME", "CA", "ROB_L_Fingers.xml"));
                Assert.Contains("size: 0.08 0.02 0.045", hull);

                // A fresh page on the same connection must read back what was applied: fingers
                // included, the user-defined size with length 0.08, and the position that the
                // preview showed.
                CAHandCfg reopened = Page(host.Controller.RobControllerConnection);
                Assert.True(Field<CheckBox>(reopened, "checkBoxFingers").Checked);
                Assert.True(Field<RadioButton>(reopened, "radioButtonUserDefined").Checked);
                Assert.Equal(0.08, Field<NumericTextBox>(reopened, "numericTextBoxL").Value, 6);
                Assert.Equal(new Vector3(-0.036, -0.01, 0.091), Field<PositionControl>(reopened, "positionControl1").Value);
            }
        }

        /// <summary>
        /// The tooltip is appended only when the button is disabled. An empty tooltip therefore
        /// gives "disabled " with a trailing space, which is what the track and version 6.2.9 cases
        /// below expect.
        /// </summary>
        private static string Availability(string sample, Action<XElement> edit)
        {
            using (var host = Sample.Host(Sample.Copy(sample, edit)))
            {
                var button = host.GetButton("CollisionAvoidanceHandCfg");
                return button.Enabled ? "enabled" : "disabled " + button.ToolTipText;
            }
        }

        [Fact]
        public void Command_IsAvailableOnlyForDualArmSystemsOfVersion63_InManualWithMotorsOff()
        {
            Assert.Equal("enabled", Availability("dualarm", r => { }));
            Assert.Equal("disabled ", Availability("track", r => { }));
            Assert.Equal("disabled ", Availability("dualarm", r => r.SetAttributeValue("version", "6.2.9")));
            Assert.Equal("disabled The controller's motors must be in \"manual + full speed\" mode",
                Availability("dualarm", r => { r.SetAttributeValue("mastership", "SingleClient"); r.SetAttributeValue("operatingMode", "Auto"); }));
            // With SingleClient mastership, either the Auto mode or motors on disables the command
            // with the mode message. Under the default mastership, motors on alone still leaves it
            // enabled.
            Assert.Equal("disabled The controller's motors must be in \"manual + full speed\" mode",
                Availability("dualarm", r => { r.SetAttributeValue("mastership", "SingleClient"); r.SetAttributeValue("motors", "MotorsOn"); }));
            Assert.Equal("enabled", Availability("dualarm", r => r.SetAttributeValue("motors", "MotorsOn")));
        }

        [Fact]
        public void Apply_WritesPairsOverridesAndRemovesUnwantedFiles_AndDefaultsDeleteTheConfiguration()
        {
            string dir = Sample.Copy("dualarm");
            var conn = RobControllerConnection.Open(dir);
            CAHandCfg page = Page(conn);
            // Both arms get fingers, and the left gripper base is then left out. This should give
            // exactly one finger-to-finger pair with a safety distance of 0.0002, a pair between
            // the left fingers and the right gripper base, no pair against the left base, and an
            // Override entry that marks ROB_L_GripperBase inactive.
            Fingers(page, false, true);
            Fingers(page, true, true, includeBase: false);
            page.ApplyAsync().Wait();

            XElement root = Config(dir).Root;
            var pairs = root.Elements(Ns + "Pair").Select(p => (string)p.Attribute("object1") + "/" + (string)p.Attribute("object2") + "/" + (string)p.Attribute("safetyDistance")).ToList();
            Assert.Single(pairs, "ROB_R_Fingers/ROB_L_Fingers/0.0002");
            Assert.Contains("ROB_L_Fingers/ROB_R_GripperBase/0.001", pairs);
            Assert.DoesNotContain(pairs, p => p.StartsWith("ROB_R_Fingers/ROB_L_GripperBase"));
            XElement over = root.Element(Ns + "Override").Element(Ns + "Object");
            Assert.Equal("ROB_L_GripperBase", (string)over.Attribute("name"));
            Assert.Equal("false", (string)over.Attribute("active"));
            Assert.False(Field<CheckBox>(Page(conn), "checkBoxHand").Checked);

            // Leaving out the right fingers deletes only their hull file. When the left fingers
            // are also left out and the base is back in, nothing differs from the defaults, and
            // the whole ca_configuration.xml file is removed.
            Fingers(page, false, false);
            page.ApplyAsync().Wait();
            Assert.False(File.Exists(Path.Combine(dir, "HOME", "CA", "ROB_R_Fingers.xml")));
            Assert.True(File.Exists(Path.Combine(dir, "HOME", "CA", "ROB_L_Fingers.xml")));

            Fingers(page, true, false, includeBase: true);
            page.ApplyAsync().Wait();
            Assert.False(File.Exists(Path.Combine(dir, "HOME", "CA", "ca_configuration.xml")));
        }

        [Fact]
        public void IsInactive_NeedsTheNameAndAnExplicitFalse()
        {
            CAHandCfg page = new CAHandCfg(RobControllerConnection.Open(Sample.Copy("dualarm")));
            // IsInactive is true only when the name matches and active reads as false: '0' counts
            // as false, while a missing attribute, 'true' or a different name do not.
            bool Inactive(string xml) => (bool)Sample.Call(typeof(CAHandCfg), "IsInactive", page, XElement.Parse(xml), "ROB_L_GripperBase");
            Assert.True(Inactive("<Object name='ROB_L_GripperBase' active='0' />"));
            Assert.False(Inactive("<Object name='ROB_L_GripperBase' />"));
            Assert.False(Inactive("<Object name='ROB_L_GripperBase' active='true' />"));
            Assert.False(Inactive("<Object name='ROB_R_GripperBase' active='false' />"));
        }

        [Fact]
        public void CreateShape_HasEightVerticesTwelveFacesAndACutTip()
        {
            CAHandCfg page = new CAHandCfg(RobControllerConnection.Open(Sample.Copy("dualarm")));
            var vertices = new System.Collections.Generic.List<Vector3>();
            var faces = new System.Collections.Generic.List<int[]>();
            // The box runs from the origin to (0.072, 0.02, 0.045), and its tip is cut in by 0.005
            // in x and 0.004 in y. Vertices 0 to 3 are the base at z = 0 (vertex 2 is (0, 0.02,
            // 0)). Vertices 4 to 7 form the narrowed top at z = 0.045, from (0.005, 0.004) to
            // (0.072 - 0.005, 0.02 - 0.004) = (0.067, 0.016). The last vertex is compared as text
            // so that rounding in the subtraction does not matter.
            Sample.Call(typeof(CAHandCfg), "CreateShape", page, new Vector3(0, 0, 0), new Vector3(0.072, 0.02, 0.045), 0.005, 0.004,
                new Action<Vector3, string>((v, s) => vertices.Add(v)), new Action<int[]>(faces.Add));
            Assert.Equal(8, vertices.Count);
            Assert.Equal(12, faces.Count);
            Assert.Equal(new Vector3(0, 0.02, 0), vertices[2]);
            Assert.Equal(new Vector3(0.005, 0.004, 0.045), vertices[4]);
            Assert.Equal("(0.067, 0.016, 0.045)", vertices[7].ToString());
        }

        [Fact]
        public void Apply_UnderLockController_SetsManualAndMotorsOff_AndCanApplyFollowsTheState()
        {
            // Under LockController mastership the page can apply even in Auto with the motors on.
            // Applying then sets the controller to manual full speed with the motors off.
            string dir = Sample.Copy("dualarm", r =>
            {
                r.SetAttributeValue("mastership", "LockController");
                r.SetAttributeValue("operatingMode", "Auto");
                r.SetAttributeValue("motors", "MotorsOn");
            });
            var conn = RobControllerConnection.Open(dir);
            var page = new CAHandCfg(conn);
            Assert.True(page.CanApply);
            page.ApplyAsync().Wait();
            Assert.Equal(RobControllerOperatingMode.ManualFullSpeed, conn.GetRetained().State.OperatingMode);
            Assert.Equal(RobControllerState.MotorsOff, conn.GetRetained().State.ControllerState);

            // The same Auto mode under the default mastership gives CanApply false. Dropping the
            // connection also turns CanApply false, so CanApply is read from the live state each
            // time.
            var defaultPolicy = RobControllerConnection.Open(Sample.Copy("dualarm", r => r.SetAttributeValue("operatingMode", "Auto")));
            Assert.False(new CAHandCfg(defaultPolicy).CanApply);
            conn.SetConnected(false);
            Assert.False(page.CanApply);
        }
    }
}
