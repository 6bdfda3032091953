// Stand-in for the host's internal API: mechanism joint frames, per-view render states of a
// graphic object, RAPID tooldata parsing, and the controller connection of a controller reference.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
    public enum GfxRenderStateUsage { Highlight }

    /// <summary>Render states of one graphic object, kept per view id.</summary>
    public class GfxObject
    {
        public Dictionary<int, Color> Highlights { get; } = new Dictionary<int, Color>();

        public void AddRenderState(GfxRenderStateUsage usage, Color color, int viewId) { Highlights[viewId] = color; }

        public void RemoveRenderState(GfxRenderStateUsage usage, int viewId) { Highlights.Remove(viewId); }
    }

    public interface IGfxObject
    {
        GfxObject Gfx { get; }
    }

    public static class MechanismHelper
    {
        /// <summary>The joint's frame in the mechanism's coordinates, with the current or with zero joint values.</summary>
        public static bool GetJointTransform(Mechanism mech, int joint, bool currentJointValues, out Matrix4 transform)
        {
            return mech.GetJointTransform(joint, currentJointValues, out transform);
        }

        public static void SetJointValuesInternal(this Mechanism mech, double[] values, double timestamp, bool notify)
        {
            mech.SetJointValues(values, false);
        }
    }

    /// <summary>
    /// Plain stand-in, not the real arm-angle kinematics: the arm angle given is the value of the
    /// arm's third joint in the chain (the seventh axis), and status is always 0.
    /// </summary>
    public static class YumiKinematics
    {
        public static void GetMultiAxisRobotArmAngle(Mechanism mech, out int status, out double armAngle)
        {
            status = 0;
            armAngle = mech.GetJointValues()[2];
        }
    }

    public static class RapidExpressionHelper
    {
        /// <summary>
        /// Parses a RAPID aggregate such as [TRUE,[[x,y,z],[q1,q2,q3,q4]],[...]] into nested
        /// object arrays holding bools and doubles.
        /// </summary>
        public static object ToolDataDeclToArray(string toolDataDecl)
        {
            int pos = toolDataDecl.IndexOf('[');
            return ParseValue(toolDataDecl, ref pos);
        }

        /// <summary>The tool frame (tframe) of a tooldata literal, in metres.</summary>
        public static Matrix4 ToolDataDeclToMatrix(string toolDataDecl)
        {
            var tframe = (object[])((object[])ToolDataDeclToArray(toolDataDecl))[1];
            var trans = (object[])tframe[0];
            var rot = (object[])tframe[1];
            return new Matrix4(new Vector3((double)trans[0], (double)trans[1], (double)trans[2]) * 0.001,
                               new Quaternion((double)rot[0], (double)rot[1], (double)rot[2], (double)rot[3]));
        }

        private static object ParseValue(string s, ref int pos)
        {
            if (s[pos] == '[')
            {
                var items = new List<object>();
                do
                {
                    pos++;
                    items.Add(ParseValue(s, ref pos));
                } while (s[pos] == ',');
                pos++; // ']'
                return items.ToArray();
            }
            int start = pos;
            while (s[pos] != ',' && s[pos] != ']')
                pos++;
            string token = s.Substring(start, pos - start).Trim();
            if (bool.TryParse(token, out bool b))
                return b;
            return double.Parse(token, CultureInfo.InvariantCulture);
        }
    }

    public static class ControllerManagerInternal
    {
        public static global::RobotStudio.Services.RobApi.RobControllerConnection GetRobControllerConnection(ControllerObjectReference controller)
        {
            return controller.RobControllerConnection;
        }
    }
}
