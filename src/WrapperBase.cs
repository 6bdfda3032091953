/*
 * WrapperBase wraps an XmlNode and its namespace manager, resolves the owning document, compares
 * wrappers by node identity and creates elements in a fixed namespace. Helper converts frames to
 * and from XML attributes, writing lengths in thousandths and, by default, scaling them back by
 * 0.001 on parsing. It also computes link frames for station mechanisms and derives a tool frame
 * that starts at the flange and points its z axis toward the TCP, reading poses either from a
 * controller connection or from the station.
 */
using System.Xml;
using RobotStudio.Services.RobApi;

namespace ValleTia.OnlineMonitor
{
    /// <summary>
    /// Base class for wrapping structured XmlElement data.
    /// </summary>
    internal abstract class WrapperBase
    {
        /// <summary>
        /// May be an XmlDocument itself or a node inside one; Document handles both cases.
        /// </summary>
        protected XmlNode _node;
        protected XmlNamespaceManager _nsm;

        public WrapperBase(XmlNode node, XmlNamespaceManager nsm)
        {
            _node = node;
            _nsm = nsm;
        }

        public XmlDocument Document
        {
            get
            {
                if (_node is XmlDocument)
                    return _node as XmlDocument;
                // For any node other than a document, returns the document that owns it.
                return _node.OwnerDocument;
            }
        }

        public override bool Equals(object obj)
        {
            // Equality is node identity, so two wrappers are equal only when they wrap the same
            // XmlNode; comparing with null or a non-wrapper gives false.
            return obj is WrapperBase && _node.Equals(((WrapperBase)obj)._node);
        }

        public override int GetHashCode()
        {
            // Hashes the wrapped node so that it matches Equals.
            return _node.GetHashCode();
        }

        public XmlElement CreateElement(string name)
        {
            // The element is created in the document's namespace but is not attached anywhere; the
            // two-argument overload appends it.
            return Document.CreateElement(name, "urn:abb-robotics-collisionavoidance");
        }

        public XmlElement CreateElement(XmlElement parent, string name)
        {
            // Appended as the parent's last child.
            XmlElement child = CreateElement(name);
            parent.AppendChild(child);
            return child;
        }
    }

    /// <summary>
    /// Helper methods.
    /// </summary>
    static class Helper
    {
        internal static void WriteVector(XmlElement elem, ABB.Robotics.Math.Vector3 t, string name)
        {
            // Scales by 1000 and keeps five significant digits with invariant formatting. For
            // example, x = 1.23456 is written as "1234.6", which ParseMatrix with its default
            // factor reads back as 1.2346.
            elem.SetAttribute(name, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:G5} {1:G5} {2:G5}", t.x * 1000, t.y * 1000, t.z * 1000));
        }

        internal static void WriteMatrix(XmlElement elem, ABB.Robotics.Math.Matrix4 mat)
        {
            WriteVector(elem, mat.Translation, "t");
            ABB.Robotics.Math.Quaternion q = mat.Quaternion;
            // Only "t" and "quat" are written, so ParseMatrix reads this output through its
            // quaternion branch unless an "euler" attribute is also present.
            elem.SetAttribute("quat", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:G4} {1:G4} {2:G4} {3:G4}", q.q1, q.q2, q.q3, q.q4));
        }

        internal static ABB.Robotics.Math.Matrix4 ParseMatrix(XmlElement elem)
        {
            // The default treats t as thousandths and leaves angles unscaled.
            return ParseMatrix(elem, .001, 1.0);
        }

        internal static ABB.Robotics.Math.Matrix4 ParseMatrix(XmlElement elem, double lengthFactor, double angleFactor)
        {
            string strT = elem.GetAttribute("t");
            ABB.Robotics.Math.Vector3 t;
            // GetAttribute returns an empty string for a missing attribute, so a missing t becomes
            // the zero vector.
            if (string.IsNullOrEmpty(strT))
                t = ABB.Robotics.Math.Vector3.ZeroVector;
            else
                t = new ABB.Robotics.Math.Vector3(ParseDoubleArray(strT, lengthFactor));
            string strEuler = elem.GetAttribute("euler");
            string strQuat = elem.GetAttribute("quat");
            // Rotation is taken from euler if present, otherwise from quat, otherwise from
            // explicit x, y and z axis attributes.
            if (!string.IsNullOrEmpty(strEuler))
            {
                ABB.Robotics.Math.Vector3 euler = new ABB.Robotics.Math.Vector3(ParseDoubleArray(strEuler, angleFactor));
                return new ABB.Robotics.Math.Matrix4(t, euler);
            }
            else if (!string.IsNullOrEmpty(strQuat))
            {
                // Needs at least four numbers; fewer throws on indexing.
                double[] quat = ParseDoubleArray(strQuat, 1.0);
                ABB.Robotics.Math.Quaternion rot = new ABB.Robotics.Math.Quaternion(quat[0], quat[1], quat[2], quat[3]);
                return new ABB.Robotics.Math.Matrix4(t, rot);
            }
            else
            {
                string strX = elem.GetAttribute("x");
                string strY = elem.GetAttribute("y");
                string strZ = elem.GetAttribute("z");
                ABB.Robotics.Math.Vector3 x;
                ABB.Robotics.Math.Vector3 y;
                ABB.Robotics.Math.Vector3 z;
                // Each missing axis defaults to its unit axis. Given axes are used as written,
                // without scaling or orthonormalization.
                if (string.IsNullOrEmpty(strX))
                    x = new ABB.Robotics.Math.Vector3(1.0, 0.0, 0.0);
                else
                    x = new ABB.Robotics.Math.Vector3(ParseDoubleArray(strX, 1.0));
                if (string.IsNullOrEmpty(strY))
                    y = new ABB.Robotics.Math.Vector3(0.0, 1.0, 0.0);
                else
                    y = new ABB.Robotics.Math.Vector3(ParseDoubleArray(strY, 1.0));
                if (string.IsNullOrEmpty(strZ))
                    z = new ABB.Robotics.Math.Vector3(0.0, 0.0, 1.0);
                else
                    z = new ABB.Robotics.Math.Vector3(ParseDoubleArray(strZ, 1.0));
                return new ABB.Robotics.Math.Matrix4(x, y, z, t);
            }
        }

        internal static double[] ParseDoubleArray(string str, double factor)
        {
            // Splits only on spaces and drops empty entries, so "1  2 3" gives three values. A
            // non-numeric entry makes double.Parse throw.
            string[] arr = str.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            double[] res = new double[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                res[i] = factor * double.Parse(arr[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return res;
        }

        /// <summary>
        /// Calculates frame for a robot or track.
        /// </summary>
        internal static bool CalcLinkFrame(ABB.Robotics.RobotStudio.Stations.GraphicComponent link, bool currentJointValues, out ABB.Robotics.Math.Matrix4 mat)
        {
            // Identity is the result for the base link and for any failure case.
            mat = ABB.Robotics.Math.Matrix4.Identity;
            ABB.Robotics.RobotStudio.Stations.Mechanism mech = link.Parent as ABB.Robotics.RobotStudio.Stations.Mechanism;
            if (mech == null)
                return false;

            // The first graphic component is taken as the base and gets an identity frame.
            if (link == mech.GraphicComponents[0])
                return true;  // Base

            foreach (ABB.Robotics.RobotStudio.Stations.Flange flange in mech.GetFlanges())
            {
                if (link == flange.Link)
                {
                    // A flange link gets the flange offset as its translation, premultiplied by
                    // the link transform when current joint values are requested.
                    mat.Translation = flange.Offset.Translation;
                    if (currentJointValues)
                        mat = link.Transform.Matrix * mat;
                    return true;  // Flange
                }
            }
            
            int joint;
            ABB.Robotics.Math.Matrix4 axis;
            if (mech.GetParentJoint(link, out joint) && RobotStudio.API.Internal.MechanismHelper.GetJointTransform(mech, joint, currentJointValues, out axis))
            {
                // HACK: We need to remove joint offset between robot1 and robot2 and track
                // The following does not work for large joint offsets, but it's simple.
                mat.Translation = axis.Translation;
                ABB.Robotics.RobotStudio.Stations.GraphicComponent parent;
                ABB.Robotics.Math.Matrix4 parentMat;
                if (mech.GetParentLink(joint, out parent) && CalcLinkFrame(parent, currentJointValues, out parentMat))
                {// Not Foundation
                    // Slides the origin along the joint axis by the parent origin's projection
                    // onto it, recursing through parent links. For example, with axis z (0,0,1),
                    // axis origin (0,0,0.2) and parent origin (0.1,0,0.5), delta is (0.1,0,0.3),
                    // its dot product with the axis is 0.3, and the origin becomes (0,0,0.5).
                    ABB.Robotics.Math.Vector3 ax = new ABB.Robotics.Math.Vector3(axis.z);
                    ABB.Robotics.Math.Vector3 delta = parentMat.Translation - mat.Translation;
                    mat.Translation += delta.Dot(ax)*ax;
                }
                if (currentJointValues)
                {
                    // Otherwise the rotation stays identity, because only the translation was
                    // taken from the axis transform.
                    mat.UpperLeft = link.Transform.Matrix.UpperLeft;
                }

                return true; // Robot or Track
            }
            // Reached when the link has no parent joint or the joint transform cannot be obtained.
            return false;
        }

        internal static ABB.Robotics.Math.Matrix4 GetMatrix(RobotStudio.Services.RobApi.RobCartesian rt)
        {
            ABB.Robotics.Math.Vector3 t = new ABB.Robotics.Math.Vector3(rt.trans.x, rt.trans.y, rt.trans.z);
            ABB.Robotics.Math.Quaternion q = new ABB.Robotics.Math.Quaternion(rt.rot.q1, rt.rot.q2, rt.rot.q3, rt.rot.q4);
            return new ABB.Robotics.Math.Matrix4(t, q);
        }

        internal static async System.Threading.Tasks.Task<string> GetToolData(RobotStudio.Services.RobApi.RobControllerConnection conn, string mechUnit, string tool = null)
        {
            try
            {
                if (tool == null)
                {
                    // With no tool given, the mechanical unit's current tool is used. The RAPID
                    // path is built from the unit's task and the tool name, and any exception
                    // yields null.
                    tool = await conn.Motion.GetTool(mechUnit);
                }
                string task = await conn.Motion.GetTask(mechUnit);
                string toolPath = "/RAPID/" + task + "/" + tool;
                return await conn.RobData.TryGetValue(toolPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches TCP matrix in World coordinates.
        /// </summary>
        internal static async System.Threading.Tasks.Task<ABB.Robotics.Math.Matrix4?> GetToolMatrix(RobotStudio.Services.RobApi.RobControllerConnection conn, string mu, ABB.Robotics.Math.Matrix4 tcp)
        {
            // The tcp argument is a Matrix4 value, which the nullable return type requires to be a
            // struct, so InvertRigid changes only the local copy. currentTcp times the inverse TCP
            // gives the flange pose wp, and z is the unit direction from flange to TCP. y comes
            // from z crossed with the flange x axis, or with the flange y axis when they are
            // parallel, and x completes the frame. A TCP offset of zero length returns null.
            RobotStudio.Services.RobApi.RobCartesian mt = await conn.Motion.GetCartesianPosition(mu, string.Empty, string.Empty, RobotStudio.Services.RobApi.RobCoordSystem.CCS_GLOBAL, false); // must be in World coordinates
            ABB.Robotics.Math.Matrix4 currentTcp = Helper.GetMatrix(mt);
            tcp.InvertRigid();
            ABB.Robotics.Math.Matrix4 wp = currentTcp * tcp;
            ABB.Robotics.Math.Vector3 z = currentTcp.Translation - wp.Translation;
            if (z.SquareLength() == 0)
                return null;
            z.Normalize();
            ABB.Robotics.Math.Vector3 y = z.Cross(new ABB.Robotics.Math.Vector3(wp.x.x, wp.x.y, wp.x.z));
            if (y == ABB.Robotics.Math.Vector3.ZeroVector)
            {
                y = z.Cross(new ABB.Robotics.Math.Vector3(wp.y.x, wp.y.y, wp.y.z));
            }
            y.Normalize();
            ABB.Robotics.Math.Vector3 x = y.Cross(z);
            return new ABB.Robotics.Math.Matrix4(x, y, z, wp.Translation);
        }

        /// <summary>
        /// Gets tool matrix from station. Used for stand-alone robot simulations only.
        /// </summary>
        internal static ABB.Robotics.Math.Matrix4? GetToolMatrix(ABB.Robotics.RobotStudio.Stations.Mechanism mech, ABB.Robotics.Math.Matrix4 tcp)
        {
            // Uses the first flange's global pose from the station instead of the controller. The
            // TCP translation is mapped into world coordinates to get the flange-to-TCP direction.
            ABB.Robotics.Math.Matrix4 wp = mech.GetFlanges()[0].GlobalMatrix;
            ABB.Robotics.Math.Vector3 z = wp.MultiplyPoint(tcp.Translation) - wp.Translation;
            // As in the overload above, a TCP at the flange has no tool direction and gives null.
            if (z.SquareLength() == 0)
                return null;
            z.Normalize();
            ABB.Robotics.Math.Vector3 y = z.Cross(new ABB.Robotics.Math.Vector3(wp.x.x, wp.x.y, wp.x.z));
            if (y == ABB.Robotics.Math.Vector3.ZeroVector)
            {
                y = z.Cross(new ABB.Robotics.Math.Vector3(wp.y.x, wp.y.y, wp.y.z));
            }
            y.Normalize();
            ABB.Robotics.Math.Vector3 x = y.Cross(z);
            return new ABB.Robotics.Math.Matrix4(x, y, z, wp.Translation);
        }
    }
}
