/*
 * Abstract base for a monitored mechanism. Subclasses supply the current joint values, accept new
 * ones with a timestamp, expose the information-stream signals they need and release their
 * resources in Dispose. Shared static helpers read a mechanism unit's base frame and single
 * configuration attributes through a RobControllerConnection.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValleTia.OnlineMonitor
{
    abstract class MechanismInfo : IDisposable
    {
        protected static readonly int jointStreamInterval = 1;
        public string Name { get; protected set; }
        public double[] InfoStreamJointFactors { get; protected set; }
        /// <summary>
        /// Get time stamp from new joint streams.
        /// </summary>
        public uint JointStreamTimeStamp { get; set; }
        /// <summary>
        /// Gets the joint values.
        /// </summary>
        /// <returns>Double arrayof current joint values.</returns>
        public abstract double[] GetJointValues();
        /// <summary>
        /// Sets the joint values.
        /// </summary>
        /// <param name="jointValues">The joint values as an double array.</param>
        /// <param name="timestamp">Timestamp of object https://en.wikipedia.org/wiki/Unix_time.</param>
        public abstract void SetJointValues(double[] jointValues, double timestamp = 0);

        /// <summary>
        /// Builds the base frame from the position and quaternion attributes of the mechanism
        /// unit's MOC entry, read from type SINGLE when the unit is Axis456 and from ROBOT
        /// otherwise. Only the attribute reads are guarded: if any of them throws, the identity
        /// matrix is returned, while an exception from GetMechUnitType still propagates.
        /// </summary>
        protected static async Task<Matrix4> GetBaseFrame(RobControllerConnection conn, string mu)
        {
            Matrix4 mat = Matrix4.Identity;
            var muType = "ROBOT";
            var type = await conn.Motion.GetMechUnitType(mu);
            if (type == RobMechUnitType.Axis456)
                muType = "SINGLE";
            try
            {
                double x = await GetDoubleAttribute(conn, "MOC", muType, mu, "base_frame_pos_x");
                double y = await GetDoubleAttribute(conn, "MOC", muType, mu, "base_frame_pos_y");
                double z = await GetDoubleAttribute(conn, "MOC", muType, mu, "base_frame_pos_z");
                double q0 = await GetDoubleAttribute(conn, "MOC", muType, mu, "base_frame_orient_u0");
                double q1 = await GetDoubleAttribute(conn, "MOC", muType, mu, "base_frame_orient_u1");
                double q2 = await GetDoubleAttribute(conn, "MOC", muType, mu, "base_frame_orient_u2");
                double q3 = await GetDoubleAttribute(conn, "MOC", muType, mu, "base_frame_orient_u3");
                mat = new Matrix4(new Vector3(x, y, z), new Quaternion(q0, q1, q2, q3));
            }
            catch (Exception) { }

            return mat;
        }

        protected static async Task<double> GetDoubleAttribute(RobControllerConnection conn, string cfgDomain, string type, string instance, string attrib)
        {
            // -1 is passed to TryGetAttributeValue as the fallback value for this read.
            return await conn.Configuration.TryGetAttributeValue(cfgDomain, type, instance, attrib, -1D);
        }
        protected static async Task<string> GetStringAttribute(RobControllerConnection conn, string cfgDomain, string type, string instance, string attrib)
        {
            // A null result is replaced by an empty string, so callers never receive null from
            // this helper.
            return await conn.Configuration.TryGetAttributeValue(cfgDomain, type, instance, attrib) ?? string.Empty;
        }

        public abstract void Dispose();
        public abstract IEnumerable<RobInfoStreamMocSignal> InformationStreamSignals { get;}
    }
}
