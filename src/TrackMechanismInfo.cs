/*
 * Models a single linear track axis read from a robot controller and draws it as temporary
 * graphics. LoadTrack follows the controller's MOC configuration from the mechanical unit to its
 * single, joint and arm to read the joint bounds. It rejects rotating tracks, fetches the base
 * frame and builds the instance, whose constructor draws a gray rail, an orange carrier and two
 * black end pads. SetJointValues then stores new joint values and slides the carrier along the
 * base frame's x axis, and Dispose deletes the four graphics.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.RobApi;

namespace ValleTia.OnlineMonitor
{
    /// <summary>
    /// TrackMechanismInfo inherits from MechanismInfo and is specialized for linear tracks
    /// </summary>
    internal class TrackMechanismInfo : MechanismInfo
    {
        /// <summary>
        /// Starts as a one-element array of zero. SetJointValues replaces it with the caller's
        /// array, and CarrierPosition reads index 0, so an empty array would throw there.
        /// </summary>
        double[] jointValues;

        /// <summary>
        /// Edge length of the square carrier box. LoadTrack also derives the drawn track width from
        /// it: 1.2 + 0.2 = 1.4.
        /// </summary>
        static readonly double CarrierSize = 1.2;
        static readonly double CarrierHeight = 0.1;

        /// <summary>
        /// Platform sizes
        /// </summary>
        public double Height
        {
            get;
            private set;
        }

        public double Width
        {
            get;
            private set;
        }

        /// <summary>
        /// The base frame of the track
        /// </summary>
        public ABB.Robotics.Math.Matrix4 BaseFrame
        {
            get;
            private set;
        }

        /// <summary>
        /// The upper joint bound
        /// </summary>
        public double UpperJointBound
        {
            get;
            private set;
        }

        /// <summary>
        /// The lower joint bound
        /// </summary>
        public double LowerJointBound
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the carrier cart's position
        /// </summary>
        public ABB.Robotics.Math.Vector3 CarrierPosition
        {
            get
            {
                // Joint 0 is a distance along the base frame x axis; for example, 0.5 maps the
                // local point (0.5, 0, 0) through BaseFrame.
                double dist = jointValues[0];
                ABB.Robotics.Math.Vector3 p = new ABB.Robotics.Math.Vector3(dist, 0, 0);
                p = BaseFrame.MultiplyPoint(p);
                return p;
            }
        }

        /// <summary>
        /// Signals for streaming. The only declared signal is the track axis value.
        /// </summary>
        public override IEnumerable<RobInfoStreamMocSignal> InformationStreamSignals
        {
            get
            {
                // Streams only joint axis 0 of this unit, matching the single value that
                // CarrierPosition reads.
                yield return new RobInfoStreamMocSignal(Name, RobInfoStreamMocSignalType.JointAxisValue, 0, MechanismInfo.jointStreamInterval);
            }
        }

        /// <summary>
        /// Constructor. Called by factory method LoadTrack
        /// </summary>
        private TrackMechanismInfo(string name, double upperJointBound, double lowerJointBound, ABB.Robotics.Math.Matrix4 baseFrame, double width, double height, GraphicControl gfx)
        {
            // One joint value and one factor of 1 for the track's only axis.
            this.jointValues = new double[1];
            this.InfoStreamJointFactors = new double[] { 1 };
            this.Name = name;
            this.UpperJointBound = upperJointBound;
            this.LowerJointBound = lowerJointBound;
            this.BaseFrame = baseFrame;
            this.Height = height;
            this.Width = width;

            // Must run after BaseFrame and jointValues are set, because DrawTrack calls
            // UpdateCarrier, which reads CarrierPosition.
            DrawTrack(gfx, baseFrame, upperJointBound, lowerJointBound, width, height);
        }

        public override double[] GetJointValues()
        {
            return jointValues;
        }

        /// <summary>
        /// Update joint values and temporary graphics
        /// </summary>
        public override void SetJointValues(double[] jointValues, double timestamp = 0)
        {
            this.jointValues = jointValues;
            UpdateCarrier();
        }

        /// <summary>
        /// Creates a mechanism information object for a track.
        /// </summary>
        public async static Task<MechanismInfo> LoadTrack(RobControllerConnection conn, GraphicControl gfx, string trackName)
        {
            try
            {
                string singleName = null;
                // Tries use_single_0 through use_single_4 and keeps the first non-blank name.
                for (int i = 0; (i < 5) && string.IsNullOrWhiteSpace(singleName); i++)
                {
                    singleName = await conn.Configuration.GetAttributeValue("MOC", "MECHANICAL_UNIT", trackName, "use_single_" + i);
                }
                // Defaults to "FALSE" when the attribute is absent. Any value other than NO or
                // FALSE, in any case (for example "TRUE"), is treated as rotating and rejected
                // with a logged error.
                string rotatingMove = await conn.Configuration.TryGetAttributeValue<string>("MOC", "TRANSMISSION", trackName, "rotating_move", "FALSE");
                if (!rotatingMove.ToUpper().Equals("NO") && !rotatingMove.ToUpper().Equals("FALSE"))
                {
                    ABB.Robotics.RobotStudio.Logger.AddMessage(new ABB.Robotics.RobotStudio.LogMessage("Only linear tracks are supported, track " + trackName + " is a rotational track", LogMessageSeverity.Error));
                    return null;
                }
                // Walks single to joint to arm, since the joint bounds live on the ARM instance.
                string jointName = await conn.Configuration.GetAttributeValue("MOC", "SINGLE", singleName, "use_joint");
                string armName = await conn.Configuration.GetAttributeValue("MOC", "JOINT", jointName, "use_arm");
                double upperJointBound = await conn.Configuration.GetAttributeValue<double>("MOC", "ARM", armName, "upper_joint_bound");
                double lowerJointBound = await conn.Configuration.GetAttributeValue<double>("MOC", "ARM", armName, "lower_joint_bound");
                ABB.Robotics.Math.Matrix4 baseFrame = await MechanismInfo.GetBaseFrame(conn, trackName);

                // Drawn with width 1.4 and height 0.5.
                return new TrackMechanismInfo(trackName, upperJointBound, lowerJointBound, baseFrame, CarrierSize + 0.2, 0.5, gfx);
            }
            catch (RobotStudio.Services.RobApi.RobApiException ex)
            {
                // Only controller API and aggregate exceptions are logged and turned into a null
                // result; any other exception propagates to the caller.
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
                return null;
            }
            catch (System.AggregateException ex)
            {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
                return null;
            }
        }

        public override void Dispose()
        {
            if (this.trackGraphic != null)
            {
                this.trackGraphic.Delete();
            }
            if (this.carrierGraphic != null)
            {
                this.carrierGraphic.Delete();
            }
            if (this.bufferZone1Graphic != null)
            {
                this.bufferZone1Graphic.Delete();
            }
            if (this.bufferZone2Graphic != null)
            {
                this.bufferZone2Graphic.Delete();
            }
        }

        /// <summary>
        /// Keeps the graphic's current rotation and replaces only its translation. The box corner
        /// is moved back from the carrier position by 0.6 along base x and y and by 0.1 along base
        /// z, which centers the box on the carrier in x and y.
        /// </summary>
        void UpdateCarrier()
        {
            if (this.carrierGraphic != null)
            {
                ABB.Robotics.Math.Matrix4 mat = this.carrierGraphic.Matrix;
                mat.Translation = CarrierPosition - BaseFrame.MultiplyVector(new ABB.Robotics.Math.Vector3(CarrierSize / 2, CarrierSize / 2, CarrierHeight));
                this.carrierGraphic.Matrix = mat;
            }
        }

        TemporaryGraphic trackGraphic;
        TemporaryGraphic carrierGraphic;
        TemporaryGraphic bufferZone1Graphic;
        TemporaryGraphic bufferZone2Graphic;

        void DrawTrack(GraphicControl gfx, ABB.Robotics.Math.Matrix4 baseFrame, double upperJointBound, double lowerJointBound, double width, double height)
        {
            // With height 0.5 the rail box is 0.4 tall, leaving 0.1 for the carrier.
            double railHeight = height - CarrierHeight;
            ABB.Robotics.Math.Matrix4 mat = baseFrame;
            // The world point of the lower joint bound, where the rail begins.
            ABB.Robotics.Math.Vector3 offset = baseFrame.Translation + baseFrame.MultiplyVector(new ABB.Robotics.Math.Vector3(lowerJointBound, 0, 0));
            mat.Translation = offset - baseFrame.MultiplyVector(new ABB.Robotics.Math.Vector3(0, width / 2, height));
            // The rail length is the joint range; for example, bounds -0.5 and 3.0 give a 3.5 long
            // box.
            this.trackGraphic = gfx.TemporaryGraphics.DrawBox(mat, new ABB.Robotics.Math.Vector3(upperJointBound - lowerJointBound, width, railHeight), Color.Gray);
            this.carrierGraphic = gfx.TemporaryGraphics.DrawBox(baseFrame, new ABB.Robotics.Math.Vector3(CarrierSize, CarrierSize, CarrierHeight), Color.DarkOrange);
            // Places the carrier at the initial joint value of zero.
            UpdateCarrier();
            // Add buffer pads to indicate joint scale
            mat = baseFrame;
            // The first pad sits just below the lower bound and is 0.6 long along x.
            mat.Translation = offset - baseFrame.MultiplyVector(new ABB.Robotics.Math.Vector3(CarrierSize / 2, width / 2, height));
            this.bufferZone1Graphic = gfx.TemporaryGraphics.DrawBox(mat, new ABB.Robotics.Math.Vector3(CarrierSize / 2, width, railHeight), Color.Black);
            mat = baseFrame;
            // The second pad starts at the upper bound, one joint range further along base x than
            // the rail start.
            mat.Translation = offset + baseFrame.MultiplyVector(new ABB.Robotics.Math.Vector3(upperJointBound - lowerJointBound, -width / 2, -height));
            this.bufferZone2Graphic = gfx.TemporaryGraphics.DrawBox(mat, new ABB.Robotics.Math.Vector3(CarrierSize / 2, width, railHeight), Color.Black);
        }
    }
}
