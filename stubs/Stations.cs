// Stand-in for the host's station model: graphic components, mechanisms read from the stand-in's
// own mechanism library format (an XML file, see stubs/data/) with real forward kinematics,
// meshes (with a plain text mesh format of its own), RAPID tasks and tool data declarations.
//
// Mechanism library file:
//   <Mechanism name="..." model="..." type="Robot" base="Base" activeJoints="1 2 3 4 5 6">
//     <Joint parent="Base" child="Link1" type="Revolute" min="-180" max="180" frame="x y z rx ry rz"/>
//     <Flange link="Link6" offset="x y z rx ry rz"/>
//   </Mechanism>
// Joint frames are relative to the parent link in metres and degrees (XYZ Euler); a joint turns
// about (Revolute) or moves along (Linear) its frame's z axis. Limits are degrees or metres.
// Joints are numbered from 0 in file order; activeJoints gives each joint's controller axis.
//
// Mesh file: lines "v x y z" (metres) and "f i j k" (0-based vertex indices).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.Math;
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// Transform and GlobalMatrix are the stub's own; the rest of this file keeps the host's names.
    /// </summary>
    public class Transform
    {
        private readonly GraphicComponent _owner;

        internal Transform(GraphicComponent owner) { _owner = owner; }

        public Matrix4 Matrix { get; set; } = Matrix4.Identity;

        public Vector3 Translation
        {
            get { return Matrix.Translation; }
            set { Matrix4 m = Matrix; m.Translation = value; Matrix = m; }
        }

        public Matrix4 GlobalMatrix => _owner.Parent is GraphicComponent parent ? parent.Transform.GlobalMatrix * Matrix : Matrix;
    }

    public class GraphicComponentCollection : IEnumerable<GraphicComponent>
    {
        private readonly List<GraphicComponent> _items = new List<GraphicComponent>();
        private readonly ProjectObject _owner;

        internal GraphicComponentCollection(ProjectObject owner) { _owner = owner; }

        public GraphicComponent this[int index] => _items[index];

        public int Count => _items.Count;

        public void Add(GraphicComponent component)
        {
            component.Parent = _owner;
            _items.Add(component);
        }

        public void Remove(GraphicComponent component)
        {
            if (_items.Remove(component))
                component.Parent = null;
        }

        public IEnumerator<GraphicComponent> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IHasGraphicComponents
    {
        GraphicComponentCollection GraphicComponents { get; }
    }

    public class GraphicComponent : ProjectObject, IGfxObject
    {
        public GraphicComponent()
        {
            Transform = new Transform(this);
        }

        public string Name { get; set; }

        public string UniqueId { get; } = Guid.NewGuid().ToString();

        public ProjectObject Parent { get; internal set; }

        public Transform Transform { get; }

        public GfxObject Gfx { get; } = new GfxObject();

        public Project ContainingProject => Parent as Project ?? (Parent as GraphicComponent)?.ContainingProject;

        public virtual GraphicComponent CopyInstance() => new GraphicComponent { Name = Name };

        public void Delete()
        {
            (Parent as IHasGraphicComponents)?.GraphicComponents.Remove(this);
        }
    }

    public class Part : GraphicComponent
    {
        public Mesh Mesh { get; set; }
    }

    public enum MechanismType { Robot, Tool, ExternalAxis }

    public enum JointType { Revolute, Linear }

    public class Flange
    {
        internal Flange(GraphicComponent link, Matrix4 offset)
        {
            Link = link;
            Offset = offset;
        }

        public GraphicComponent Link { get; }

        public Matrix4 Offset { get; }

        public Matrix4 GlobalMatrix => Link.Transform.GlobalMatrix * Offset;
    }

    public class Mechanism : GraphicComponent, IHasGraphicComponents
    {
        private XElement _source;
        private readonly List<Joint> _joints = new List<Joint>();
        private Flange[] _flanges;
        private int[] _activeJoints;
        private double[] _values;
        private KinematicsData _kinematicsData;

        private class Joint
        {
            public int Parent, Child;
            public JointType Type;
            public double Min, Max;
            public Matrix4 Frame;
        }

        public Mechanism()
        {
            GraphicComponents = new GraphicComponentCollection(this);
        }

        public GraphicComponentCollection GraphicComponents { get; }

        public MechanismType MechanismType { get; private set; }

        public string ModelName { get; private set; }

        public RsTask Task { get; } = new RsTask();

        public Matrix4 ModelBaseFrame { get; private set; } = Matrix4.Identity;

        internal static Mechanism FromXml(XElement root)
        {
            var mech = new Mechanism
            {
                _source = root,
                Name = (string)root.Attribute("name"),
                ModelName = (string)root.Attribute("model"),
                MechanismType = (MechanismType)Enum.Parse(typeof(MechanismType), (string)root.Attribute("type") ?? "Robot"),
            };
            var links = new List<string> { (string)root.Attribute("base") };
            foreach (XElement j in root.Elements("Joint"))
            {
                links.Add((string)j.Attribute("child"));
                var type = (JointType)Enum.Parse(typeof(JointType), (string)j.Attribute("type"));
                double unit = type == JointType.Revolute ? System.Math.PI / 180 : 1;
                mech._joints.Add(new Joint
                {
                    Parent = links.IndexOf((string)j.Attribute("parent")),
                    Child = links.Count - 1,
                    Type = type,
                    Min = (double)j.Attribute("min") * unit,
                    Max = (double)j.Attribute("max") * unit,
                    Frame = ParseFrame((string)j.Attribute("frame")),
                });
            }
            foreach (string link in links)
                mech.GraphicComponents.Add(new GraphicComponent { Name = link });
            mech._flanges = root.Elements("Flange").Select(f => new Flange(mech.GraphicComponents[links.IndexOf((string)f.Attribute("link"))], ParseFrame((string)f.Attribute("offset")))).ToArray();
            string active = (string)root.Attribute("activeJoints");
            mech._activeJoints = active != null ? active.Split(' ').Select(int.Parse).ToArray() : Enumerable.Range(1, mech._joints.Count).ToArray();
            mech.SetJointValues(new double[mech._joints.Count], false);
            return mech;
        }

        internal static Matrix4 ParseFrame(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Matrix4.Identity;
            double[] v = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Matrix4(new Vector3(v[0], v[1], v[2]), new Vector3(Globals.DegToRad(v[3]), Globals.DegToRad(v[4]), Globals.DegToRad(v[5])));
        }

        public override GraphicComponent CopyInstance() => FromXml(_source);

        public Flange[] GetFlanges() => _flanges;

        public int[] GetActiveJoints() => (int[])_activeJoints.Clone();

        public JointType[] GetJointTypes() => _joints.Select(j => j.Type).ToArray();

        public double[] GetJointValues() => (double[])_values.Clone();

        public void GetJointLimits(out double[] lower, out double[] upper)
        {
            lower = _joints.Select(j => j.Min).ToArray();
            upper = _joints.Select(j => j.Max).ToArray();
        }

        /// <summary>
        /// checkLimits is ignored and every call returns true, so values outside the joint limits
        /// are applied as given; RobotStudio's Mechanism.SetJointValues with checkLimits set
        /// rejects values outside the limits.
        /// </summary>
        public bool SetJointValues(double[] values, bool checkLimits)
        {
            _values = (double[])values.Clone();
            Matrix4[] links = LinkFrames(_values, out _);
            for (int i = 0; i < links.Length; i++)
                GraphicComponents[i].Transform.Matrix = links[i];
            return true;
        }

        /// <summary>Forward kinematics: each link's frame and each joint's frame in mechanism coordinates.</summary>
        private Matrix4[] LinkFrames(double[] values, out Matrix4[] jointFrames)
        {
            var links = new Matrix4[_joints.Count + 1];
            jointFrames = new Matrix4[_joints.Count];
            links[0] = Matrix4.Identity;
            for (int i = 0; i < _joints.Count; i++)
            {
                Joint j = _joints[i];
                Matrix4 motion = Matrix4.Identity;
                if (j.Type == JointType.Revolute)
                    motion.Rotate(new Vector3(0, 0, 1), values[i]);
                else
                    motion.Translation = new Vector3(0, 0, values[i]);
                jointFrames[i] = links[j.Parent] * j.Frame * motion;
                links[j.Child] = jointFrames[i];
            }
            return links;
        }

        internal bool GetJointTransform(int joint, bool currentJointValues, out Matrix4 transform)
        {
            transform = Matrix4.Identity;
            if (joint < 0 || joint >= _joints.Count)
                return false;
            LinkFrames(currentJointValues ? _values : new double[_joints.Count], out Matrix4[] frames);
            transform = frames[joint];
            return true;
        }

        public bool GetParentJoint(GraphicComponent link, out int joint)
        {
            joint = _joints.FindIndex(j => GraphicComponents[j.Child] == link);
            return joint >= 0;
        }

        public bool GetParentLink(int joint, out GraphicComponent link)
        {
            link = joint >= 0 && joint < _joints.Count ? GraphicComponents[_joints[joint].Parent] : null;
            return link != null;
        }

        public void SetKinematicsData(KinematicsData data) { _kinematicsData = data; }

        public KinematicsData GetKinematicsData() => _kinematicsData;
    }

    public class Attachment
    {
        public ProjectObject AttachmentChild { get; set; }
        public ProjectObject AttachmentParent { get; set; }
        public Matrix4 Offset { get; set; } = Matrix4.Identity;
    }

    public class Station : Project, IHasGraphicComponents
    {
        /// <summary>
        /// createDefaultObjects is ignored and the station starts empty; RobotStudio's Station
        /// constructor creates its default objects when asked.
        /// </summary>
        public Station(bool createDefaultObjects)
        {
            GraphicComponents = new GraphicComponentCollection(this);
        }

        public static Station ActiveStation => ActiveProject as Station;

        public GraphicComponentCollection GraphicComponents { get; }

        public List<Attachment> Attachments { get; } = new List<Attachment>();

        /// <summary>
        /// Only the station's top-level graphic components are searched, so links inside a
        /// mechanism are never found; RobotStudio looks up any object in the station by its unique
        /// id.
        /// </summary>
        public ProjectObject GetObjectFromUniqueId(string id) => GraphicComponents.FirstOrDefault(c => c.UniqueId == id);

        /// <summary>
        /// Empty body: nothing is released or closed here, unlike RobotStudio, where Close closes
        /// the station.
        /// </summary>
        public void Close() { }
    }

    public class RsDataDeclaration : ProjectObject
    {
        private string _expression;

        public RsDataDeclaration(string dataType) { DataType = dataType; }

        public string Name { get; set; }

        public string DataType { get; }

        public string GetInitialExpression() => _expression;

        public void SetInitialExpression(string expression) { _expression = expression; }
    }

    public class RsToolData : RsDataDeclaration
    {
        public RsToolData() : base("tooldata") { }
    }

    public class RsTask : ProjectObject
    {
        public ProjectObject Parent { get; set; }

        public List<RsDataDeclaration> DataDeclarations { get; } = new List<RsDataDeclaration>();

        public RsToolData ActiveTool { get; set; }

        public Matrix4 TaskFrame { get; private set; } = Matrix4.Identity;

        public RsDataDeclaration[] FindDataDeclarationsByType(string dataType) => DataDeclarations.Where(d => d.DataType == dataType).ToArray();

        public void SetTaskFrame(Matrix4 frame) { TaskFrame = frame; }
    }

    public class RsMechanicalUnit : ProjectObject
    {
        public string Name { get; set; }
        public Mechanism Mechanism { get; set; }
    }

    public class RsIrc5Controller : ProjectObject
    {
        public List<RsMechanicalUnit> MechanicalUnits { get; } = new List<RsMechanicalUnit>();
    }

    public class KinematicsData
    {
        public KinematicsData(double[] kinVec, double gravityAlpha, double gravityBeta, double gammaRotation, int refDir, bool useOldArmAngleDefinition)
        {
            RigidBody = kinVec;
            GravityAlpha = gravityAlpha;
            GravityBeta = gravityBeta;
            GammaRotation = gammaRotation;
            RefDir = refDir;
            UseOldArmAngleDefinition = useOldArmAngleDefinition;
        }

        public double[] RigidBody { get; }
        public double GravityAlpha { get; }
        public double GravityBeta { get; }
        public double GammaRotation { get; }
        public int RefDir { get; }
        public bool UseOldArmAngleDefinition { get; }
    }

    public class GraphicComponentLibrary
    {
        public GraphicComponent RootComponent { get; private set; }

        /// <summary>
        /// readOnly, options and b are ignored, and the file must be the mechanism XML described at
        /// the top of this file, whose root becomes a Mechanism; RobotStudio loads its own library
        /// file format here.
        /// </summary>
        public static GraphicComponentLibrary Load(string fileName, bool readOnly, object options = null, bool b = false)
        {
            return new GraphicComponentLibrary { RootComponent = Mechanism.FromXml(XDocument.Load(fileName).Root) };
        }
    }

    public enum DetailLevels { Coarse, Medium, Fine }

    public class Material
    {
        public Material(Color color) { Color = color; }

        public Color Color { get; }
    }

    public class MeshFace
    {
        public List<Vector3> Vertices { get; } = new List<Vector3>();
        public List<Vector3> Normals { get; } = new List<Vector3>();
        public List<int> WireIndices { get; } = new List<int>();
        public List<int> TriangleIndices { get; } = new List<int>();
        public Material Material { get; set; }

        /// <summary>One normal per triangle, from its winding.</summary>
        public void GenerateNormals(double creaseAngle)
        {
            Normals.Clear();
            for (int i = 0; i + 2 < TriangleIndices.Count; i += 3)
            {
                Vector3 a = Vertices[TriangleIndices[i]];
                Vector3 n = (Vertices[TriangleIndices[i + 1]] - a).Cross(Vertices[TriangleIndices[i + 2]] - a);
                n.Normalize();
                Normals.Add(n);
            }
        }
    }

    public class MeshBody
    {
        public MeshBody(IEnumerable<MeshFace> faces) { Faces = faces.ToList(); }

        public List<MeshFace> Faces { get; }

        public MeshBody Clone()
        {
            return new MeshBody(Faces.Select(f =>
            {
                var copy = new MeshFace { Material = f.Material };
                copy.Vertices.AddRange(f.Vertices);
                copy.Normals.AddRange(f.Normals);
                copy.WireIndices.AddRange(f.WireIndices);
                copy.TriangleIndices.AddRange(f.TriangleIndices);
                return copy;
            }));
        }

        public void Transform(Matrix4 m)
        {
            foreach (MeshFace f in Faces)
            {
                for (int i = 0; i < f.Vertices.Count; i++)
                    f.Vertices[i] = m.MultiplyPoint(f.Vertices[i]);
                for (int i = 0; i < f.Normals.Count; i++)
                    f.Normals[i] = m.MultiplyVector(f.Normals[i]);
            }
        }
    }

    public class MeshPart
    {
        public MeshPart() { }

        public MeshPart(IEnumerable<MeshBody> bodies) { Bodies.AddRange(bodies); }

        public List<MeshBody> Bodies { get; } = new List<MeshBody>();
    }

    public class Mesh
    {
        private readonly Dictionary<DetailLevels, MeshPart> _parts = new Dictionary<DetailLevels, MeshPart>();

        public MeshPart this[DetailLevels level]
        {
            get { return _parts.TryGetValue(level, out MeshPart part) ? part : null; }
            set { _parts[level] = value; }
        }

        public MeshPart Closest(DetailLevels level) => this[level] ?? _parts.Values.FirstOrDefault();

        public static Mesh Load(string fileName)
        {
            var face = new MeshFace { Material = new Material(Color.Gray) };
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 4 && p[0] == "v")
                    face.Vertices.Add(new Vector3(p.Skip(1).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray()));
                else if (p.Length == 4 && p[0] == "f")
                    face.TriangleIndices.AddRange(p.Skip(1).Select(int.Parse));
            }
            face.GenerateNormals(0);
            var mesh = new Mesh();
            mesh[DetailLevels.Medium] = new MeshPart(new[] { new MeshBody(new[] { face }) });
            return mesh;
        }
    }
}
