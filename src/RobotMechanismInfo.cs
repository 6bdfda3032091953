/*
 * Builds a station model of one controller mechanical unit from the controller's MOC
 * configuration, then keeps that model in step with the controller at run time. LoadRobot reads
 * the robot type, loads or builds a library mechanism into the station, attaches kinematics read
 * from the configuration, reads base frame data and per-joint stream factors, then constructs the
 * instance and places it in the station. After that the instance acts as the MechanismInfo for its
 * unit. It lists the info-stream signals to subscribe, passes joint reads and writes to the
 * mechanism, can switch the active tool, and deletes the mechanism and tool graphic on Dispose.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.Controller;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace ValleTia.OnlineMonitor
{
    /// <summary>
    /// The constructor is private, so every instance comes from LoadRobot and is already positioned
    /// by PositionMechanism when handed out.
    /// </summary>
    class RobotMechanismInfo : MechanismInfo
    {
        /// <summary>
        /// Set once in the constructor; joint reads and writes go to it, its task holds tool and
        /// frame data, and Dispose deletes it from the station.
        /// </summary>
        public Mechanism Mechanism { get; private set; }

        public string ToolName { get; set; }

        /// <summary>
        /// LoadRobot passes null here, so the value stays null until a caller sets it.
        /// </summary>
        public string Tooldata { get; set; }

        /// <summary>
        /// Dispose deletes this graphic along with the mechanism.
        /// </summary>
        public TemporaryGraphic Tool { get; set; }

        /// <summary>
        /// Holds the ROBOT_TYPE integrated_unit_0 name only when that exact name is in the unit
        /// list given to LoadRobot; otherwise it is null.
        /// </summary>
        public string IntegratedMechUnit { get; private set; }

        public Matrix4 BaseFrame { get; private set; }

        /// <summary>
        /// The base_frame_coordinated value; when it is non-empty, PositionMechanism skips the
        /// gravity-based branch.
        /// </summary>
        public string BaseFrameMovedBy { get; private set; }

        /// <summary>
        /// Rebuilt on every get, so the joint count follows the mechanism's current joint array.
        /// </summary>
        public override IEnumerable<RobInfoStreamMocSignal> InformationStreamSignals
        {
            get
            {
                var res = new List<RobInfoStreamMocSignal>();

                // Adds one geared joint position signal per joint index; a six-joint mechanism
                // yields indices 0 to 5, and the status signal below makes seven signals.
                res.AddRange(Enumerable.Range(0, Mechanism.GetJointValues().Length).Select(j =>
                {
                    return new RobInfoStreamMocSignal(Name, RobInfoStreamMocSignalType.MechanicalUnitGearedJointPositionPermanent, j, jointStreamInterval);
                }));

                // The movement status signal passes -1 where the joint signals pass their joint
                // index.
                res.Add(new RobInfoStreamMocSignal(Name, RobInfoStreamMocSignalType.RobotMovementStatus, -1, 1));

                return res;
            }
        }

        /// <summary>
        /// Called only from LoadRobot, which has already put kinematics on the mechanism and
        /// computed the joint factors.
        /// </summary>
        RobotMechanismInfo(string mechanicalUnitName, Mechanism mech, string integratedMechUnit, Matrix4 baseFrame, string baseFrameMovedBy, string toolData, double[] infoStreamJointFactors)
        {
            InfoStreamJointFactors = infoStreamJointFactors;
            Name = mechanicalUnitName;
            Mechanism = mech;
            IntegratedMechUnit = integratedMechUnit;
            BaseFrame = baseFrame;
            BaseFrameMovedBy = baseFrameMovedBy;
            Tooldata = toolData;
        }

        public override double[] GetJointValues()
        {
            return Mechanism.GetJointValues();
        }

        public override void SetJointValues(double[] jointValues, double timestamp = 0)
        {
            // Writes go straight to the station mechanism, so the model moves as soon as streamed
            // values arrive.
            Mechanism.SetJointValuesInternal(jointValues, timestamp, true);
        }

        /// <summary>
        /// Returns null, without building anything, when the unit has no use_robot_type. It also
        /// returns null, after logging an error, when no mechanism could be loaded or built.
        /// Kinematics are set before the instance is created because PositionMechanism reads the
        /// gravity angles from them.
        /// </summary>
        public static async Task<MechanismInfo> LoadRobot(RobControllerConnection conn, Station stn, string mu, IEnumerable<string> mechUnits)
        {
            var use_robot_type = await GetStringAttribute(conn, "MOC", "ROBOT", mu, "use_robot_type");
            if (string.IsNullOrEmpty(use_robot_type))
                return null;

            var integrated_unit = await GetStringAttribute(conn, "MOC", "ROBOT_TYPE", use_robot_type, "integrated_unit_0");

            Mechanism mech = await LoadLibrary(conn, stn, mu);
            if (mech == null)
            {
                Logger.AddMessage(new LogMessage(Resource.LibraryNotAvailable, LogMessageSeverity.Error));
                return null;
            }

            string integratedMechanicalUnit = null;
            // The match is exact and case-sensitive; if no listed unit matches, the integrated
            // unit stays null.
            if (!string.IsNullOrEmpty(integrated_unit))
            {
                foreach (var s in mechUnits)
                {
                    if (integrated_unit == s)
                    {
                        integratedMechanicalUnit = s;
                        break;
                    }
                }
            }

            KinematicsData kinData = await BuildKinData(conn, mu);
            // This must happen before PositionMechanism, which reads GravityAlpha, GravityBeta and
            // GammaRotation through GetKinematicsData.
            mech.SetKinematicsData(kinData);

            var baseFrame = await GetBaseFrame(conn, mu);
            var baseFrameMovedBy = await GetStringAttribute(conn, "MOC", "ROBOT", mu, "base_frame_coordinated");

            // The joint count comes from the loaded mechanism, so the factor array has one entry
            // per streamed joint signal.
            var infoStreamJointFactors = await GetInfoStreamJointFactors(conn, mu, mech.GetJointValues().Length);

            var ret = new RobotMechanismInfo(mu, mech, integratedMechanicalUnit, baseFrame, baseFrameMovedBy, null, infoStreamJointFactors);

            ret.PositionMechanism();
            return ret;
        }

        public override void Dispose()
        {
            // Both objects are null-checked, so Dispose works whether or not a tool graphic was
            // ever assigned.
            if (Mechanism != null)
                Mechanism.Delete();

            if (Tool != null)
                Tool.Delete();
        }

        /// <summary>
        /// Looks in the mechanism's task for a tooldata declaration whose initial expression equals
        /// the given text, ignoring case, and makes it the active tool. If none matches, it adds a
        /// new declaration with that expression. Any exception is logged and swallowed, so a
        /// failure leaves the earlier active tool in place.
        /// </summary>
        internal void UpdateMechanismTool(string tooldata)
        {
            try
            {
                RsToolData toolData = null;
                var toolDataDeclarations = Mechanism.Task.FindDataDeclarationsByType("tooldata");
                if (toolDataDeclarations != null && toolDataDeclarations.Any())
                {
                    // A match that is not an RsToolData becomes null through the cast, and a new
                    // declaration is then created.
                    toolData = toolDataDeclarations.FirstOrDefault(a => a.GetInitialExpression().Equals(tooldata, StringComparison.InvariantCultureIgnoreCase)) as RsToolData;
                }
                if (toolData == null)
                {
                    toolData = new RsToolData();
                    // The name counts all existing tooldata declarations plus one; with three
                    // existing, the new one is tool_4.
                    toolData.Name = "tool_" + ((toolDataDeclarations == null ? 0 : toolDataDeclarations.Count()) + 1);
                    toolData.SetInitialExpression(tooldata);
                    Mechanism.Task.DataDeclarations.Add(toolData);
                }
                Mechanism.Task.ActiveTool = toolData;
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
        }

        /// <summary>
        /// A factor is 1.0 when the joint's locked_in_ipol is NO in any case, or the attribute is
        /// missing, since NO is the default. It is 0.0 when the joint name is empty or the joint is
        /// locked. Only the first six entries are examined; for a seven-joint unit, factors[6]
        /// keeps the array default 0.0.
        /// </summary>
        static async Task<double[]> GetInfoStreamJointFactors(RobControllerConnection conn, string mu, int numJoints)
        {
            double[] factors = new double[numJoints];
            for (int i = 0; i < numJoints; i++)
            {
                if (i < 6)
                {
                    var jointName = await GetStringAttribute(conn, "MOC", "ROBOT", mu, "use_joint_" + i);
                    if (string.IsNullOrEmpty(jointName))
                    {
                        factors[i] = 0.0;
                        continue;
                    }

                    var lockedInIpol = await conn.Configuration.TryGetAttributeValue<string>("MOC", "JOINT", jointName, "locked_in_ipol", "NO");
                    if (lockedInIpol.ToUpper().Equals("NO"))
                    {
                        factors[i] = 1.0;
                    }
                    else
                    {
                        factors[i] = 0.0;
                    }
                }
            }
            return factors;
        }

        /// <summary>
        /// Unit types containing 6620LX are built interactively. The dialog gets the bounds of the
        /// arm named by use_joint_0 and a local-base flag, and a cancelled dialog returns null. All
        /// other types go through the library map, which also yields null when no file path is
        /// found.
        /// </summary>
        static async Task<Mechanism> LoadLibrary(RobControllerConnection conn, Station stn, string mu)
        {
            string robot_type = await GetRobotType(conn, mu);
            if (string.IsNullOrEmpty(robot_type))
                return null;

            Mechanism mech = null;
            if (robot_type.Contains("6620LX"))
            {
                var jointName = await GetStringAttribute(conn, "MOC", "ROBOT", mu, "use_joint_0");
                var min = await GetDoubleAttribute(conn, "MOC", "ARM", jointName, "lower_joint_bound");
                var max = await GetDoubleAttribute(conn, "MOC", "ARM", jointName, "upper_joint_bound");
                var gravityAlpha = await GetDoubleAttribute(conn, "MOC", "ROBOT", mu, "gravity_alpha");
                // Local base is assumed when gravity_alpha is close to pi.
                var local_base = Globals.AlmostEquals(gravityAlpha, Math.PI, 5);

                using (var dlg = new BuildMechanismDialog(robot_type, min, max, local_base, mu, (RsIrc5Controller)null))
                {
                    if (dlg.ShowDialog(UIEnvironment.MainWindow) == DialogResult.OK)
                    {
                        await dlg.Execute(stn);
                        return dlg.GetMechanism();
                    }
                }
            }
            else
            {
                var filepath = GetLibraryFilePath(robot_type);
                if (string.IsNullOrEmpty(filepath))
                    return null;

                mech = LoadLibrary(stn, filepath);
            }
            return mech;
        }

        /// <summary>
        /// Single units read SINGLE/use_single_type and others ROBOT/use_robot_type. A type
        /// containing 14000 becomes the right variant when it starts with ROB_R and the left
        /// variant otherwise. A painter type is replaced by the PID serial number high part. The
        /// result then loses any ROB1_ to ROB4_ prefix.
        /// </summary>
        static async Task<string> GetRobotType(RobControllerConnection conn, string mu)
        {
            string cfgType = "ROBOT";
            string typeAttribute = "use_robot_type";
            if (await conn.Motion.GetMechUnitType(mu) == RobMechUnitType.Single)
            {
                cfgType = "SINGLE";
                typeAttribute = "use_single_type";
            }

            var type = await GetStringAttribute(conn, "MOC", cfgType, mu, typeAttribute);
            if (type.ToUpper().Contains("14000"))
            {
                // IRB_7AXIS_NON_SP_WRIST
                if (type.StartsWith("ROB_R"))
                    type = "IRB_7AXIS_NON_SP_WRIST_RIGHT";
                else
                    type = "IRB_7AXIS_NON_SP_WRIST_LEFT";
            }
            else if (type.ToUpper().Contains("PAINTER"))
            {
                type = await GetStringAttribute(conn, "MOC", "ROBOT_SERIAL_NUMBER", "PID", "robot_serial_number_high_part");
            }

            return StripPrefix(type);
        }

        /// <summary>
        /// Only ROB1_ to ROB4_ are removed, in any case, by dropping the first five characters; for
        /// example rob2_XYZ becomes XYZ, while ROB5_XYZ is returned unchanged.
        /// </summary>
        static string StripPrefix(string type)
        {
            if (type.StartsWith("ROB1_", StringComparison.CurrentCultureIgnoreCase)
                || type.StartsWith("ROB2_", StringComparison.CurrentCultureIgnoreCase)
                || type.StartsWith("ROB3_", StringComparison.CurrentCultureIgnoreCase)
                || type.StartsWith("ROB4_", StringComparison.CurrentCultureIgnoreCase))
            {
                return type.Substring(5);
            }


            return type;
        }

        /// <summary>
        /// Looks up the robot type in the library map XML, trying the exact text first and then
        /// upper case, and uses the library attribute of the first match. Plain names are joined to
        /// the library directory without checking that the file exists. An empty string is returned
        /// when there is no match, or when a wildcard finds no directory or no file.
        /// </summary>
        static string GetLibraryFilePath(string robotType)
        {
            string filepath = String.Empty;
            string mapFile = Path.Combine(AppConfiguration.DataDirectory, @"LibraryMapping\MechunitLibraryMap.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(mapFile);
            string xpathToMechUnitWithName = string.Format("MechunitLibraryMap/Mechunit[@type='{0}']", robotType);
            XmlNodeList mechUnitNameNodes = doc.SelectNodes(xpathToMechUnitWithName);
            if (mechUnitNameNodes.Count == 0)
            {
                xpathToMechUnitWithName = string.Format("MechunitLibraryMap/Mechunit[@type='{0}']", robotType.ToUpper());
                mechUnitNameNodes = doc.SelectNodes(xpathToMechUnitWithName);
            }

            if (mechUnitNameNodes.Count > 0)
            {
                string libraryFile = mechUnitNameNodes[0].Attributes["library"].Value;
                // A wildcard pattern may carry a subdirectory before its last separator; the
                // directory part joins the library directory and the rest is used as the search
                // pattern.
                if (libraryFile.Contains("*"))
                {
                    //if subdirectory contained in Library value    
                    string dirPath = AppConfiguration.ABBLibraryDirectory;
                    int indexOfSlash = libraryFile.LastIndexOf(Path.DirectorySeparatorChar);
                    if (indexOfSlash != -1)
                    {
                        dirPath = Path.Combine(dirPath, libraryFile.Substring(0, indexOfSlash));
                        libraryFile = libraryFile.Substring(indexOfSlash + 1);
                    }
                    if (Directory.Exists(dirPath))
                    {
                        var fileList = new List<string>(Directory.GetFiles(dirPath, libraryFile));
                        if (fileList.Count > 0)
                        {
                            // After sorting, the last path wins; if Lib_1.rslib and Lib_2.rslib
                            // match Lib_*.rslib, Lib_2.rslib is chosen, as the full path that
                            // Directory.GetFiles returns.
                            fileList.Sort();
                            libraryFile = fileList[fileList.Count - 1];
                        }
                        else
                            libraryFile = string.Empty;
                    }
                    else
                        libraryFile = string.Empty;

                    filepath = libraryFile;
                }
                else
                {
                    filepath = Path.Combine(AppConfiguration.ABBLibraryDirectory, libraryFile);
                }
            }

            return filepath;
        }

        /// <summary>
        /// Adds a copy of the library's root component to the station and returns it as a
        /// Mechanism, or null when the copy is not one.
        /// </summary>
        static Mechanism LoadLibrary(Station stn, string filepath)
        {
            var graphicComponentLibrary = GraphicComponentLibrary.Load(filepath, true, null, false);
            var g = graphicComponentLibrary.RootComponent.CopyInstance();
            stn.GraphicComponents.Add(g);
            return g as Mechanism;
        }

        void PositionMechanism()
        {
            // If the base frame as stored in the cfg file is the identity matrix and no base frame
            // is taken into consideration for robtarget etc. then position the mechanism so that JOINT coords are the same
            // as WORLD coords.
            Matrix4 baseFrame;

            // IRB6620LX and IRB14000 always use remote context, that is BaseFrame is set to Identity and ModelBaseFrame is set to remote (user) base frame.
            // IRB6620LX is local base robot, that is RobotStudio mech defined gBase is z-mirrored which causes issue while identifying infostream data points.
            if (BaseFrame.AlmostEquals(Matrix4.Identity) && string.IsNullOrEmpty(BaseFrameMovedBy) &&
                !Mechanism.Name.Contains("6620LX") && !Mechanism.Name.Contains("IRB14000"))
            {

                // CFG base frame:
                baseFrame = new Matrix4()
                {
                    Translation = Vector3.ZeroVector,
                    EulerXYZ = new Vector3(Mechanism.GetKinematicsData().GravityAlpha,
                                           Mechanism.GetKinematicsData().GravityBeta,
                                           Mechanism.GetKinematicsData().GammaRotation)
                };

                // Here the task frame and the mechanism transform both get the same rotation built
                // from the configured gravity angles, with no translation.
                Mechanism.Task.SetTaskFrame(baseFrame);
            }
            else if (Mechanism.Name.Contains("6620LX"))
            {
                // always remote base
                baseFrame = Matrix4.Identity;
                // The mechanism stays at identity, and the task frame takes the model's own base
                // frame.
                Mechanism.Task.SetTaskFrame(Mechanism.ModelBaseFrame);
            }
            else
            {
                // This branch covers IRB14000 names, non-identity base frames and coordinated
                // bases: the mechanism sits at the configured base frame, and the task frame is
                // identity.
                baseFrame = BaseFrame;
                Mechanism.Task.SetTaskFrame(Matrix4.Identity);
            }
            // The transform is set last, after the branch has chosen baseFrame and set the task
            // frame to match.
            Mechanism.Transform.Matrix = baseFrame;
        }

        /// <summary>
        /// Returns the child names under a configuration path; failures are logged rather than
        /// thrown, so callers get an empty array when the lookup fails.
        /// </summary>
        static async Task<string[]> GetInstances(RobControllerConnection conn, string url)
        {
            List<string> instances = new List<string>();
            try
            {
                instances.AddRange((await conn.GetChildren(url)).Select((o) => o.Name));
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
            return instances.ToArray();
        }

        /// <summary>
        /// The kinematic vector is filled only for IRB_7AXIS_NON types and is null for all others.
        /// Gravity angles and gamma rotation are read for every type. The arm angle settings are
        /// read only on controllers passing CheckVersion(6, 4, 0); older ones keep refDir 0 and
        /// useOldArmAngleDefinition true, even though the lookup default is false.
        /// </summary>
        static async Task<KinematicsData> BuildKinData(RobControllerConnection conn, string mu)
        {
            var robotType = await GetRobotType(conn, mu);
            double[] kinVec = null;
            double gravityAlpha, gravityBeta, gammaRotation;
            int refDir = 0;
            bool useOldArmAngleDefinition = true;
            if (robotType.Contains("IRB_7AXIS_NON")) // IRB_7AXIS_NON_SP_WRIST
            {
                kinVec = new double[24];

                // Every DYNAMIC_MODEL whose robot_1 equals this unit is used, so if several match,
                // the last one's values remain.
                foreach (var dynModel in await GetInstances(conn, "/CONFIG/MOC/DYNAMIC_MODEL"))
                {
                    var robot1 = await GetStringAttribute(conn, "MOC", "DYNAMIC_MODEL", dynModel, "robot_1");
                    if (!string.IsNullOrEmpty(robot1) && robot1 == mu)
                    {
                        var rigid_body_group = await GetStringAttribute(conn, "MOC", "DYNAMIC_MODEL", dynModel, "use_rigid_body_group");
                        if (!string.IsNullOrEmpty(rigid_body_group))
                        {
                            var use_rigid_body_1 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_1");
                            var use_rigid_body_2 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_2");
                            var use_rigid_body_3 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_3");
                            var use_rigid_body_4 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_4");
                            var use_rigid_body_5 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_5");
                            var use_rigid_body_6 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_6");
                            var use_rigid_body_7 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_7");
                            var use_rigid_body_8 = await GetStringAttribute(conn, "MOC", "RIGID_BODY_GROUP", rigid_body_group, "use_rigid_body_8");

                            // Rigid body b, from 1 to 8, supplies kinvec1_1 to kinvec1_3 at
                            // indices 3(b-1) to 3(b-1)+2; for example, kinVec[13] holds rigid body
                            // 5's kinvec1_2.
                            kinVec[0] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_1, "kinvec1_1");
                            kinVec[1] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_1, "kinvec1_2");
                            kinVec[2] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_1, "kinvec1_3");
                            kinVec[3] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_2, "kinvec1_1");
                            kinVec[4] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_2, "kinvec1_2");
                            kinVec[5] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_2, "kinvec1_3");
                            kinVec[6] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_3, "kinvec1_1");
                            kinVec[7] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_3, "kinvec1_2");
                            kinVec[8] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_3, "kinvec1_3");
                            kinVec[9] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_4, "kinvec1_1");
                            kinVec[10] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_4, "kinvec1_2");
                            kinVec[11] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_4, "kinvec1_3");
                            kinVec[12] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_5, "kinvec1_1");
                            kinVec[13] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_5, "kinvec1_2");
                            kinVec[14] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_5, "kinvec1_3");
                            kinVec[15] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_6, "kinvec1_1");
                            kinVec[16] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_6, "kinvec1_2");
                            kinVec[17] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_6, "kinvec1_3");
                            kinVec[18] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_7, "kinvec1_1");
                            kinVec[19] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_7, "kinvec1_2");
                            kinVec[20] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_7, "kinvec1_3");
                            kinVec[21] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_8, "kinvec1_1");
                            kinVec[22] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_8, "kinvec1_2");
                            kinVec[23] = await GetDoubleAttribute(conn, "MOC", "RIGID_BODY", use_rigid_body_8, "kinvec1_3");
                        }
                    }
                }
            }

            gravityAlpha = await GetDoubleAttribute(conn, "MOC", "ROBOT", mu, "gravity_alpha");
            gravityBeta = await GetDoubleAttribute(conn, "MOC", "ROBOT", mu, "gravity_beta");
            gammaRotation = await GetDoubleAttribute(conn, "MOC", "ROBOT", mu, "gamma_rotation");
            if(conn.CheckVersion(6, 4, 0))
            {
                refDir = await conn.Configuration.TryGetAttributeValue<int>("MOC", "ROBOT", mu, "arm_angle_ref_dir", 0);
                useOldArmAngleDefinition = await conn.Configuration.TryGetAttributeValue<bool>("MOC", "ROBOT", mu, "use_old_arm_angle_definition", false);
            }

            return new KinematicsData(kinVec, gravityAlpha, gravityBeta, gammaRotation, refDir, useOldArmAngleDefinition);
        }
    }
}
