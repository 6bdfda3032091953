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
        private Func<IEnumerable<RobotMechanismInfo>> _getMechanisms;
        public List<TemporaryGraphic> _listTempGraphics = new List<TemporaryGraphic>();

        public KinematicLimitations(GraphicControl graphicControl, Func<IEnumerable<RobotMechanismInfo>> getMechanisms)
        {
            this._graphicControl = graphicControl;
            this._getMechanisms = getMechanisms;
        }

        private IEnumerable<RobotMechanismInfo> RobotMechanisms => this._getMechanisms();

        /// <summary>
        /// Every update clears earlier graphics and highlights first, so turning the display off
        /// leaves nothing drawn.
        /// </summary>
        public void Update(bool showKinematicLimitations)
        {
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
            // Highlights are removed per mechanism because they live on the mechanism's graphic
            // components, not in the temporary graphics list.
            foreach (RobotMechanismInfo robotMechanism in this.RobotMechanisms)
                this.ResetHighlights(robotMechanism.Mechanism);
        }

        private void ResetHighlights(Mechanism mech)
        {
            if (mech == null)
                return;
            foreach (ABB.Robotics.RobotStudio.Stations.GraphicComponent graphicComponent in mech.GraphicComponents)
                this.UpdateHighlight((ABB.Robotics.RobotStudio.ProjectObject)graphicComponent, false, new Color?());
        }

        private void UpdateHighlight(ABB.Robotics.RobotStudio.ProjectObject obj, bool select, Color? clr)
        {
            if (!(obj is RobotStudio.API.Internal.IGfxObject gfxObject))
                return;
            // Highlights are added or removed only in the current view of this graphic control.
            int viewId = this._graphicControl.GetView().ViewID;
            if (select)
                gfxObject.Gfx.AddRenderState(GfxRenderStateUsage.Highlight, clr.HasValue ? clr.Value : Color.White, viewId);
            else
                gfxObject.Gfx.RemoveRenderState(GfxRenderStateUsage.Highlight, viewId);
        }

        private void ShowArmLimits()
        {
            foreach (RobotMechanismInfo robotMechanism in this.RobotMechanisms)
            {
                JointType[] jointTypes = robotMechanism.Mechanism.GetJointTypes();
                double[] jointValues = robotMechanism.Mechanism.GetJointValues();
                double[] lowLimit = new double[jointValues.Length];
                double[] highLimit = new double[jointValues.Length];
                robotMechanism.Mechanism.GetJointLimits(out lowLimit, out highLimit);
                for (int index = 0; index < jointValues.Length; ++index)
                {
                    // Warning and error margins come from options, with separate values for
                    // revolute and prismatic joints.
                    double num1 = jointTypes[index] == JointType.Revolute ? Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.WarningLimitRevolute")) : Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.WarningLimitPrismatic"));
                    double num2 = jointTypes[index] == JointType.Revolute ? Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.ErrorLimitRevoltue")) : Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.ErrorLimitPrismatic"));
                    double num3 = -1.0;
                    bool flag1 = false;
                    bool flag2 = false;
                    // The margin moves the limit inward whatever its sign; for example a low limit
                    // of -3.0 with margin 0.2 warns below -2.8, and a low limit of 0.5 warns below
                    // 0.7.
                    if (jointValues[index] < lowLimit[index] + num1)
                    {
                        flag1 = true;
                        num3 = lowLimit[index];
                    }
                    if (jointValues[index] > highLimit[index] - num1)
                    {
                        flag1 = true;
                        num3 = highLimit[index];
                    }
                    // Error checks come after warning checks and clear the warning flag, so a
                    // joint inside the error margin is drawn red rather than yellow.
                    if (jointValues[index] < lowLimit[index] + num2)
                    {
                        flag2 = true;
                        flag1 = false;
                        num3 = lowLimit[index];
                    }
                    if (jointValues[index] > highLimit[index] - num2)
                    {
                        flag2 = true;
                        flag1 = false;
                        num3 = highLimit[index];
                    }
                    if (flag1 | flag2)
                    {
                        // The link moved by joint index is looked up at index + 1.
                        int linkIndex = index + 1;
                        ABB.Robotics.RobotStudio.Stations.GraphicComponent parentLink;
                        robotMechanism.Mechanism.GetParentLink(linkIndex, out parentLink);
                        if (parentLink != null)
                            this.UpdateHighlight((ABB.Robotics.RobotStudio.ProjectObject)parentLink, true, new Color?(flag1 ? Color.Yellow : Color.Red));
                        Matrix4 matrix4_1 = robotMechanism.Mechanism.Transform.GlobalMatrix;
                        Matrix4 joint;
                        if (MechanismHelper.GetJointTransform(robotMechanism.Mechanism, index, true, out joint))
                        {
                            Vector3 from = (matrix4_1 * joint).Translation;
                            // The label offset grows with the joint number so labels of
                            // neighbouring joints do not overlap; joint 3 is offset 0.1 in both X
                            // and Z.
                            Vector3 to = from.Add(new Vector3((double)(1 + index) * 0.1 / 3.0, 0.0, (double)(1 + index) * 0.1 / 3.0));
                            // Values are stored in SI units and converted to the active display
                            // unit, angle or length, for the label.
                            MeasuringUnit measuringUnit = jointTypes[index] == JointType.Revolute ? Angle.ActiveMeasuringUnit : Length.ActiveMeasuringUnit;
                            TemporaryGraphic tempgraf1 = this._graphicControl.TemporaryGraphics.DrawLine(from, to, 1.0, Color.White);
                            tempgraf1.Topmost = true;
                            this._listTempGraphics.Add(tempgraf1);
                            TemporaryGraphic tempgraf2 = this._graphicControl.TemporaryGraphics.DrawText(to, string.Format("J{0}={1} {2} (limit: {3})", (object)(1 + index), (object)measuringUnit.ConvertFromSIToDisplayString(jointValues[index]), (object)measuringUnit.DisplayName, (object)measuringUnit.ConvertFromSIToDisplayString(num3)));
                            tempgraf2.Topmost = true;
                            this._listTempGraphics.Add(tempgraf2);
                        }
                    }
                }
            }
        }

        private void ShowSingularities()
        {
            double num1 = Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.WarningSingularityAxisFive"));
            foreach (RobotMechanismInfo robotMechanism in this.RobotMechanisms)
            {
                robotMechanism.Mechanism.GetJointTypes();
                double[] jointValues = robotMechanism.Mechanism.GetJointValues();
                // Only six-axis mechanisms are checked, excluding models named 7AXIS_NON_SP_WRIST
                // or ESMERALDA; a wrist singularity is flagged when joint 5 lies within the
                // configured angle of zero.
                if (jointValues.Length == 6 && !robotMechanism.Mechanism.ModelName.Contains("7AXIS_NON_SP_WRIST") && (!robotMechanism.Mechanism.ModelName.Contains("ESMERALDA") && jointValues.Length >= 5) && Math.Abs(jointValues[4]) <= num1)
                {
                    int jointIndex = 4;
                    Matrix4 matrix4_1 = robotMechanism.Mechanism.Transform.GlobalMatrix;
                    Matrix4 matrix4_2;
                    if (MechanismHelper.GetJointTransform(robotMechanism.Mechanism, jointIndex, true, out matrix4_2))
                    {
                        Vector3 translation = (matrix4_1 * matrix4_2).Translation;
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
                // Arm planes are drawn only for IRB14000 models, matched case-insensitively.
                if (robotMechanism.Mechanism.ModelName.ToUpper().Contains("IRB14000"))
                    this.UpdatePlanes(robotMechanism);
            }
        }

        private void UpdatePlanes(RobotMechanismInfo info)
        {
            // A mechanism without flanges has no reference point for the arm plane and is skipped.
            if (info.Mechanism.GetFlanges().Length == 0)
                return;
            if (!this.OnlineGetArmPlaneInfo(info, out Matrix4 refmat, out Matrix4 armmat, out double armangle, out double length, out int status))
                return;
            Matrix4 globalMatrix = info.Mechanism.GetFlanges()[0].GlobalMatrix;
            // A negative status from the arm angle calculation turns both planes red; alpha 100
            // keeps them translucent.
            Color color = Color.FromArgb(100, status >= 0 ? Color.White : Color.Red);
            TemporaryGraphic tempgraf1 = this._graphicControl.TemporaryGraphics.DrawSurfaceRectangle(refmat, length, 0.35, color);
            this._listTempGraphics.Add(tempgraf1);
            TemporaryGraphic tempgraf2 = this._graphicControl.TemporaryGraphics.DrawSurfaceRectangle(armmat, length, 0.35, color);
            this._listTempGraphics.Add(tempgraf2);
            string text = Math.Round(Globals.RadToDeg(armangle), 1).ToString();
            // The angle label is placed halfway between the plane origin and the first flange.
            refmat.Translate((globalMatrix.Translation - refmat.Translation) * 0.5);
            TemporaryGraphic tempGraphic = this._graphicControl.TemporaryGraphics.DrawText(refmat.Translation, text);
            tempGraphic.Topmost = true;
            this._listTempGraphics.Add(tempGraphic);
        }

        private bool OnlineGetArmPlaneInfo(
          RobotMechanismInfo info,
          out Matrix4 refmat,
          out Matrix4 armmat,
          out double armangle,
          out double length,
          out int status)
        {
            refmat = armmat = Matrix4.Identity;
            armangle = length = 0.0;
            status = 0;
            // Returns false unless the mechanism uses the old arm angle definition.
            if (!info.Mechanism.GetKinematicsData().UseOldArmAngleDefinition)
                return false;
            YumiKinematics.GetMultiAxisRobotArmAngle(info.Mechanism, out status, out armangle);
            Matrix4 globalMatrix = info.Mechanism.Transform.GlobalMatrix;
            Matrix4 joint1;
            Matrix4 joint2;
            if (!MechanismHelper.GetJointTransform(info.Mechanism, 1, true, out joint1) || !MechanismHelper.GetJointTransform(info.Mechanism, 2, true, out joint2))
                return false;
            Vector3 translation1 = (globalMatrix * joint1).Translation;
            Vector3 translation2 = info.Mechanism.GetFlanges()[0].GlobalMatrix.Translation;
            // Plane length is the distance from joint 2's origin to the first flange.
            length = (translation2 - translation1).Length();
            int index = 1;
            Vector3 v3_1 = translation1;
            // The auxiliary point is moved 0.1 along Y, in the direction set by the sign of the
            // second rigid body value, to fix which side the reference plane faces.
            if ((double)info.Mechanism.GetKinematicsData().RigidBody[1] < 0.0)
                v3_1[index] += 0.1;
            else
                v3_1[index] -= 0.1;
            Vector3 v3_2 = translation2 - translation1;
            v3_2.Normalize();
            Vector3 vector3_1 = v3_1 - translation1;
            // The cross products build an orthonormal frame whose X axis runs from joint 2 toward
            // the flange.
            Vector3 vector3_2 = vector3_1.Cross(v3_2);
            vector3_2.Normalize();
            vector3_1 = v3_2.Cross(vector3_2);
            Matrix4 matrix1 = new Matrix4(v3_2, vector3_2, vector3_1, translation1);
            Matrix4 matrix4_1 = Matrix4.Identity;
            // The reference plane is the frame turned 90 degrees about its X axis; the arm plane
            // turns it further by the arm angle.
            matrix4_1.Rotate(Vector3.XVector, Globals.DegToRad(90.0));
            refmat = matrix1 * matrix4_1;
            Matrix4 matrix4_2 = Matrix4.Identity;
            matrix4_2.Rotate(Vector3.XVector, armangle);
            armmat = refmat * matrix4_2;
            return true;
        }
    }
}
