/*
 * Draws live kinematic feedback into one graphic view. Joints nearing their limits get a coloured
 * link highlight and a labelled leader line, six-joint wrists near a fifth-joint singularity get a
 * text marker, and IRB14000 models get reference and arm planes showing the arm angle. Update is
 * the entry point: it deletes everything drawn before, which is tracked in _listTempGraphics, and
 * clears highlights before redrawing. Mechanisms come from the supplied delegate on every pass,
 * and thresholds are read from Options under "RobotStudioOnline" each time, so each redraw sees
 * current data.
 */
using ABB.Robotics;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Quantity;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace ValleTia.OnlineMonitor
{
    sealed class KinematicLimitations
    {
        private GraphicControl _graphicControl;
        /// <summary>
        /// Invoked on every read of RobotMechanisms, so one Update calls it once when hiding and
        /// four times when showing.
        /// </summary>
        private Func<IEnumerable<RobotMechanismInfo>> _getMechanisms;
        /// <summary>
        /// Every temporary graphic drawn by the Show methods is added here so the next reset can
        /// delete it.
        /// </summary>
        public List<TemporaryGraphic> _listTempGraphics = new List<TemporaryGraphic>();

        public KinematicLimitations(GraphicControl graphicControl, Func<IEnumerable<RobotMechanismInfo>> getMechanisms)
        {
            this._graphicControl = graphicControl;
            this._getMechanisms = getMechanisms;
        }

        private IEnumerable<RobotMechanismInfo> RobotMechanisms => this._getMechanisms();

        public void Update(bool showKinematicLimitations)
        {
            // Clearing first stops graphics from the previous call piling up, so Update(false)
            // just removes everything.
            this.ResetVisualization();
            if (showKinematicLimitations)
            {
                this.ShowArmLimits();
                this.ShowSingularities();
                this.ShowArmPlane();
            }
        }

        private void ResetVisualization()
        {
            foreach (TemporaryGraphic graphic in this._listTempGraphics)
                graphic.Delete();
            this._listTempGraphics.Clear();
            foreach (RobotMechanismInfo robotMechanism in this.RobotMechanisms)
                this.ResetHighlights(robotMechanism.Mechanism);
        }

        /// <summary>
        /// Removes the highlight from every graphic component of the mechanism; a null mechanism is
        /// skipped.
        /// </summary>
        private void ResetHighlights(Mechanism mech)
        {
            if (mech == null)
                return;
            foreach (GraphicComponent graphicComponent in mech.GraphicComponents)
                this.UpdateHighlight(graphicComponent, false, null);
        }

        /// <summary>
        /// Adds or removes a highlight render state for this control's view only, keyed by its view
        /// id. Objects that are not IGfxObject are ignored, and a null colour falls back to white.
        /// </summary>
        private void UpdateHighlight(ProjectObject obj, bool select, Color? clr)
        {
            if (!(obj is IGfxObject gfxObject))
                return;
            int viewId = this._graphicControl.GetView().ViewID;
            if (select)
                gfxObject.Gfx.AddRenderState(GfxRenderStateUsage.Highlight, clr.HasValue ? clr.Value : Color.White, viewId);
            else
                gfxObject.Gfx.RemoveRenderState(GfxRenderStateUsage.Highlight, viewId);
        }

        /// <summary>
        /// For each joint, picks warning and error margins by joint type (revolute or otherwise)
        /// and compares the joint value against both ends of its range.
        /// </summary>
        private void ShowArmLimits()
        {
            foreach (RobotMechanismInfo robotMechanism in this.RobotMechanisms)
            {
                JointType[] jointTypes = robotMechanism.Mechanism.GetJointTypes();
                double[] jointValues = robotMechanism.Mechanism.GetJointValues();
                double[] lowLimit;
                double[] highLimit;
                robotMechanism.Mechanism.GetJointLimits(out lowLimit, out highLimit);
                for (int index = 0; index < jointValues.Length; ++index)
                {
                    double warningLimit = jointTypes[index] == JointType.Revolute ? Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.WarningLimitRevolute")) : Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.WarningLimitPrismatic"));
                    double errorLimit = jointTypes[index] == JointType.Revolute ? Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.ErrorLimitRevoltue")) : Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.ErrorLimitPrismatic"));
                    double limit = -1.0;
                    bool warning = false;
                    bool error = false;
                    // The margin moves the limit inward whatever its sign; for example a low limit
                    // of -3.0 with margin 0.2 warns below -2.8, and a low limit of 0.5 warns below
                    // 0.7.
                    if (jointValues[index] < lowLimit[index] + warningLimit)
                    {
                        warning = true;
                        limit = lowLimit[index];
                    }
                    if (jointValues[index] > highLimit[index] - warningLimit)
                    {
                        warning = true;
                        limit = highLimit[index];
                    }
                    // Error checks run after the warning checks and clear the warning flag, so an
                    // error wins. When both ends trigger, the later high-limit check decides the
                    // reported limit. For example, with a high limit of 3.0, a warning margin of
                    // 0.2 and an error margin of 0.05, a value of 2.9 is only a warning (yellow,
                    // limit 3.0), while 2.97 is an error (red).
                    if (jointValues[index] < lowLimit[index] + errorLimit)
                    {
                        error = true;
                        warning = false;
                        limit = lowLimit[index];
                    }
                    if (jointValues[index] > highLimit[index] - errorLimit)
                    {
                        error = true;
                        warning = false;
                        limit = highLimit[index];
                    }
                    if (warning | error)
                    {
                        // The highlighted link is looked up as the parent of link index+1. If none
                        // is found, no highlight is added, but the label is still drawn.
                        int linkIndex = index + 1;
                        GraphicComponent parentLink;
                        robotMechanism.Mechanism.GetParentLink(linkIndex, out parentLink);
                        if (parentLink != null)
                            this.UpdateHighlight(parentLink, true, warning ? Color.Yellow : Color.Red);
                        Matrix4 globalMatrix = robotMechanism.Mechanism.Transform.GlobalMatrix;
                        Matrix4 jointTransform;
                        if (MechanismHelper.GetJointTransform(robotMechanism.Mechanism, index, true, out jointTransform))
                        {
                            Vector3 from = (globalMatrix * jointTransform).Translation;
                            // The leader line is offset equally in x and z by (1+index)*0.1/3, so
                            // J1 gets about 0.033 and J6 gets 0.2, which spreads the labels of
                            // different joints apart.
                            Vector3 to = from.Add(new Vector3((1 + index) * 0.1 / 3.0, 0.0, (1 + index) * 0.1 / 3.0));
                            MeasuringUnit measuringUnit = jointTypes[index] == JointType.Revolute ? Angle.ActiveMeasuringUnit : Length.ActiveMeasuringUnit;
                            TemporaryGraphic line = this._graphicControl.TemporaryGraphics.DrawLine(from, to, 1.0, Color.White);
                            line.Topmost = true;
                            this._listTempGraphics.Add(line);
                            // Joint value and limit stay in SI units and are converted to the
                            // active angle or length display unit only for the label; joints are
                            // numbered from 1.
                            TemporaryGraphic label = this._graphicControl.TemporaryGraphics.DrawText(to, string.Format("J{0}={1} {2} (limit: {3})", 1 + index, measuringUnit.ConvertFromSIToDisplayString(jointValues[index]), measuringUnit.DisplayName, measuringUnit.ConvertFromSIToDisplayString(limit)));
                            label.Topmost = true;
                            this._listTempGraphics.Add(label);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports a wrist singularity when the fifth joint (index 4) is within the configured
        /// threshold of zero; for example, a threshold of 0.1 flags -0.05 but not 0.15. Only
        /// mechanisms with exactly six joints are checked, and model names containing
        /// 7AXIS_NON_SP_WRIST or ESMERALDA are excluded.
        /// </summary>
        private void ShowSingularities()
        {
            double singularityLimit = Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.WarningSingularityAxisFive"));
            foreach (RobotMechanismInfo robotMechanism in this.RobotMechanisms)
            {
                double[] jointValues = robotMechanism.Mechanism.GetJointValues();
                if (jointValues.Length == 6 && !robotMechanism.Mechanism.ModelName.Contains("7AXIS_NON_SP_WRIST") && !robotMechanism.Mechanism.ModelName.Contains("ESMERALDA") && Math.Abs(jointValues[4]) <= singularityLimit)
                {
                    int jointIndex = 4;
                    Matrix4 globalMatrix = robotMechanism.Mechanism.Transform.GlobalMatrix;
                    Matrix4 jointTransform;
                    if (MechanismHelper.GetJointTransform(robotMechanism.Mechanism, jointIndex, true, out jointTransform))
                    {
                        Vector3 translation = (globalMatrix * jointTransform).Translation;
                        TemporaryGraphic tempGraphic = this._graphicControl.TemporaryGraphics.DrawText(translation, Resource.WristSingularity);
                        tempGraphic.Topmost = true;
                        this._listTempGraphics.Add(tempGraphic);
                    }
                }
            }
        }

        private void ShowArmPlane()
        {
            foreach (RobotMechanismInfo robotMechanism in this.RobotMechanisms)
            {
                if (robotMechanism.Mechanism.ModelName.ToUpper().Contains("IRB14000"))
                    this.UpdatePlanes(robotMechanism);
            }
        }

        private void UpdatePlanes(RobotMechanismInfo info)
        {
            // Nothing is drawn without a flange, because the plane length and the label position
            // both use the first flange.
            if (info.Mechanism.GetFlanges().Length == 0)
                return;
            // When the arm plane data cannot be computed, no plane graphics are drawn for this
            // mechanism.
            if (!this.OnlineGetArmPlaneInfo(info, out Matrix4 refmat, out Matrix4 armmat, out double armangle, out double length, out int status))
                return;
            Matrix4 flangeMatrix = info.Mechanism.GetFlanges()[0].GlobalMatrix;
            // Both planes are translucent, with alpha 100 of 255, and turn red when the reported
            // status is negative.
            Color color = Color.FromArgb(100, status >= 0 ? Color.White : Color.Red);
            TemporaryGraphic refPlane = this._graphicControl.TemporaryGraphics.DrawSurfaceRectangle(refmat, length, 0.35, color);
            this._listTempGraphics.Add(refPlane);
            TemporaryGraphic armPlane = this._graphicControl.TemporaryGraphics.DrawSurfaceRectangle(armmat, length, 0.35, color);
            this._listTempGraphics.Add(armPlane);
            // The arm angle is shown in degrees rounded to one decimal; for example, 0.5236 rad
            // becomes 30.
            string text = Math.Round(Globals.RadToDeg(armangle), 1).ToString();
            // Translating refmat by half the vector from its origin to the flange places the label
            // between the joint and the flange.
            refmat.Translate((flangeMatrix.Translation - refmat.Translation) * 0.5);
            TemporaryGraphic label = this._graphicControl.TemporaryGraphics.DrawText(refmat.Translation, text);
            label.Topmost = true;
            this._listTempGraphics.Add(label);
        }

        /// <summary>
        /// Computes the reference and arm plane frames. Both share an origin at joint index 1 and
        /// an x axis pointing to the first flange. The reference plane is that frame turned 90
        /// degrees about x, and the arm plane is the reference turned a further armangle about x,
        /// so the angle between the two rectangles is the arm angle.
        /// </summary>
        private bool OnlineGetArmPlaneInfo(
          RobotMechanismInfo info,
          out Matrix4 refmat,
          out Matrix4 armmat,
          out double armangle,
          out double length,
          out int status)
        {
            // The out parameters get identity and zero defaults because every return path,
            // including the early false ones, must assign them.
            refmat = armmat = Matrix4.Identity;
            armangle = length = 0.0;
            status = 0;
            // Only kinematics using the old arm angle definition are handled; all others return
            // false with the defaults.
            if (!info.Mechanism.GetKinematicsData().UseOldArmAngleDefinition)
                return false;
            YumiKinematics.GetMultiAxisRobotArmAngle(info.Mechanism, out status, out armangle);
            Matrix4 globalMatrix = info.Mechanism.Transform.GlobalMatrix;
            Matrix4 joint1;
            Matrix4 joint2;
            if (!MechanismHelper.GetJointTransform(info.Mechanism, 1, true, out joint1) || !MechanismHelper.GetJointTransform(info.Mechanism, 2, true, out joint2))
                return false;
            Vector3 jointPosition = (globalMatrix * joint1).Translation;
            Vector3 flangePosition = info.Mechanism.GetFlanges()[0].GlobalMatrix.Translation;
            length = (flangePosition - jointPosition).Length();
            Vector3 auxPoint = jointPosition;
            // The auxiliary point sits 0.1 along global y from the joint, on the side opposite the
            // sign of RigidBody[1], and only serves to fix the plane's orientation.
            if (info.Mechanism.GetKinematicsData().RigidBody[1] < 0.0)
                auxPoint[1] += 0.1;
            else
                auxPoint[1] -= 0.1;
            Vector3 xAxis = flangePosition - jointPosition;
            xAxis.Normalize();
            Vector3 auxDirection = auxPoint - jointPosition;
            // Crossing the auxiliary direction with x gives a y axis perpendicular to both, and z
            // = x × y completes an orthonormal right-handed frame after normalising.
            Vector3 yAxis = auxDirection.Cross(xAxis);
            yAxis.Normalize();
            Vector3 zAxis = xAxis.Cross(yAxis);
            Matrix4 frame = new Matrix4(xAxis, yAxis, zAxis, jointPosition);
            Matrix4 refRotation = Matrix4.Identity;
            refRotation.Rotate(Vector3.XVector, Globals.DegToRad(90.0));
            refmat = frame * refRotation;
            Matrix4 armRotation = Matrix4.Identity;
            armRotation.Rotate(Vector3.XVector, armangle);
            armmat = refmat * armRotation;
            return true;
        }
    }
}
