// Stand-in for the robot controller and its connection API: a virtual controller kept in a folder
// stubs/controllers/<name>/ with controller.xml (identity, state, configuration, mechanical units,
// RAPID data) and HOME/, the controller's home directory. controller.xml is read again whenever
// the file changed, so editing it while a program runs moves the robots. Every Task completes
// synchronously. The information stream members only exist: the add-in switches that path off.
//
//   <Controller systemId="..." type="VirtualController" version="6.10.0" lowBandwidth="false"
//               user="Default User" mastership="Default" operatingMode="ManualReducedSpeed"
//               motors="MotorsOff" virtualTime="Normal" stationController="false">
//     <Option name="PSC"/>
//     <Cfg domain="MOC"><ROBOT name="ROB_1" use_robot_type="..."/></Cfg>
//     <MechUnit name="ROB_1" type="Robot" task="T_ROB1" tool="tool0" robax="deg or mm x6"
//               extax="x6" pose="x y z q1 q2 q3 q4 (metres)"/>
//     <Data path="/RAPID/T_ROB1/tool0">[TRUE,[[0,0,0],[1,0,0,0]],...]</Data>
//   </Controller>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using RobotStudio.Services.RobApi.FileTransfer;
using RobotStudio.Services.RobApi.Retained;

namespace RobotStudio.Services.RobApi
{
    public class RobApiException : Exception
    {
        public RobApiException(string message) : base(message) { }
    }

    public enum RobMechUnitType { None, Robot, Single, Track, Multiaxis, Axis456 }
    public enum RobCoordSystem { CCS_GLOBAL, CCS_BASE, CCS_TOOL, CCS_WOBJ }
    public enum RobCtrlType { RealController, VirtualController }
    public enum RobVirtualTimeMode { Normal, SimulationSpeed }
    public enum RobMastershipPolicy { Default, SingleClient, LockController }
    public enum RobControllerOperatingMode { Auto, ManualReducedSpeed, ManualFullSpeed }
    public enum RobControllerState { MotorsOff, MotorsOn, GuardStop, EmergencyStop }
    public enum RobInfoStreamMocSignalType { MechanicalUnitGearedJointPositionPermanent, RobotMovementStatus, JointAxisValue }

    public static class RobInformationStream
    {
        public enum SignalType { JointPosition, MechUnitLoadOffsets, Tool, MovementStatus }
    }

    public class RobInfoStreamMocSignal
    {
        public RobInfoStreamMocSignal(string mechUnit, RobInfoStreamMocSignalType type, int axis, int interval)
        {
            MechUnit = mechUnit;
            Axis = axis;
            Type = type == RobInfoStreamMocSignalType.RobotMovementStatus ? RobInformationStream.SignalType.MovementStatus : RobInformationStream.SignalType.JointPosition;
        }

        public string MechUnit { get; }
        public int Axis { get; }
        public RobInformationStream.SignalType Type { get; }
    }

    public class RobInfoStreamHelper
    {
        public Task Initialize() => Task.FromResult(0);

        public Task SubscribeMocSignals(string owner, IEnumerable<RobInfoStreamMocSignal> signals) => Task.FromResult(0);

        public bool GetCurrentMocValue(RobInfoStreamMocSignal signal, out string value, out uint timeStamp)
        {
            value = null;
            timeStamp = 0;
            return false;
        }
    }

    public class RobInfoStream
    {
        public RobInfoStreamHelper GetInfoStreamHelper() => new RobInfoStreamHelper();
    }

    public class RobTranslation { public double x, y, z; }
    public class RobOrientation { public double q1, q2, q3, q4; }

    public class RobCartesian
    {
        public RobTranslation trans = new RobTranslation();
        public RobOrientation rot = new RobOrientation();
    }

    public class RobRobax { public float rax_1, rax_2, rax_3, rax_4, rax_5, rax_6; }
    public class RobExtax { public float eax_a, eax_b, eax_c, eax_d, eax_e, eax_f; }

    public class RobJointTarget
    {
        public RobRobax robax = new RobRobax();
        public RobExtax extax = new RobExtax();
    }

    public class RobChildInfo
    {
        public string Name { get; set; }
    }

    public class RobControllerInfo
    {
        private readonly RobControllerConnection _conn;

        internal RobControllerInfo(RobControllerConnection conn) { _conn = conn; }

        public string SystemId => _conn.Attr("systemId");

        public RobCtrlType Type => _conn.Enum<RobCtrlType>("type");
    }

    public class RobMotion
    {
        private readonly RobControllerConnection _conn;

        internal RobMotion(RobControllerConnection conn) { _conn = conn; }

        public Task<RobMechUnitType> GetMechUnitType(string mechUnit)
        {
            return Task.FromResult((RobMechUnitType)System.Enum.Parse(typeof(RobMechUnitType), (string)_conn.Unit(mechUnit).Attribute("type")));
        }

        public Task<RobJointTarget> GetJointValues3(string mechUnit)
        {
            XElement unit = _conn.Unit(mechUnit);
            float[] r = Floats(unit, "robax"), e = Floats(unit, "extax");
            var jt = new RobJointTarget();
            jt.robax.rax_1 = r[0]; jt.robax.rax_2 = r[1]; jt.robax.rax_3 = r[2];
            jt.robax.rax_4 = r[3]; jt.robax.rax_5 = r[4]; jt.robax.rax_6 = r[5];
            jt.extax.eax_a = e[0]; jt.extax.eax_b = e[1]; jt.extax.eax_c = e[2];
            jt.extax.eax_d = e[3]; jt.extax.eax_e = e[4]; jt.extax.eax_f = e[5];
            return Task.FromResult(jt);
        }

        private static float[] Floats(XElement unit, string name)
        {
            var values = ((string)unit.Attribute(name) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList();
            values.AddRange(new float[6]);
            return values.ToArray();
        }

        public Task<string> GetTool(string mechUnit) => Task.FromResult((string)_conn.Unit(mechUnit).Attribute("tool"));

        public Task<string> GetTask(string mechUnit) => Task.FromResult((string)_conn.Unit(mechUnit).Attribute("task"));

        /// <summary>
        /// Returns the pose stored in the unit's pose attribute whatever tool, wobj or coordSystem
        /// is passed, while on a real controller a unit's Cartesian position depends on the tool
        /// and on the frame it is expressed in.
        /// </summary>
        public Task<RobCartesian> GetCartesianPosition(string mechUnit, string tool, string wobj, RobCoordSystem coordSystem, bool b)
        {
            double[] p = ((string)_conn.Unit(mechUnit).Attribute("pose")).Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var c = new RobCartesian();
            c.trans.x = p[0]; c.trans.y = p[1]; c.trans.z = p[2];
            c.rot.q1 = p[3]; c.rot.q2 = p[4]; c.rot.q3 = p[5]; c.rot.q4 = p[6];
            return Task.FromResult(c);
        }

        /// <summary>Reloads the collision-avoidance models from HOME/CA; a malformed file fails.</summary>
        public Task CollisionAvoidanceLoadModels()
        {
            string cfg = Path.Combine(_conn.HomeDirectory, "CA", "ca_configuration.xml");
            int count = 0;
            if (File.Exists(cfg))
            {
                try
                {
                    XDocument doc = XDocument.Load(cfg);
                    XNamespace ns = "urn:abb-robotics-collisionavoidance";
                    if (doc.Root.Name != ns + "CollisionAvoidance")
                        throw new RobApiException("Not a collision avoidance configuration");
                    foreach (XElement geometry in doc.Root.Elements(ns + "Object").Elements(ns + "Geometry"))
                        XDocument.Load(Path.Combine(_conn.HomeDirectory, "CA", (string)geometry.Attribute("file")));
                    count = doc.Root.Elements(ns + "Object").Count();
                }
                catch (Exception ex) when (!(ex is RobApiException))
                {
                    throw new RobApiException("Collision avoidance models could not be loaded: " + ex.Message);
                }
            }
            Console.WriteLine("[Controller] collision avoidance models loaded: " + count + " objects");
            return Task.FromResult(0);
        }
    }

    public class RobConfiguration
    {
        private readonly RobControllerConnection _conn;

        internal RobConfiguration(RobControllerConnection conn) { _conn = conn; }

        public Task<string> TryGetAttributeValue(string domain, string type, string instance, string attribute)
        {
            return Task.FromResult(_conn.CfgValue(domain, type, instance, attribute));
        }

        public Task<T> TryGetAttributeValue<T>(string domain, string type, string instance, string attribute, T defaultValue)
        {
            string value = _conn.CfgValue(domain, type, instance, attribute);
            return Task.FromResult(value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
        }

        public Task<string> GetAttributeValue(string domain, string type, string instance, string attribute)
        {
            string value = _conn.CfgValue(domain, type, instance, attribute);
            if (value == null)
                throw new RobApiException("No attribute " + domain + "/" + type + "/" + instance + "/" + attribute);
            return Task.FromResult(value);
        }

        public async Task<T> GetAttributeValue<T>(string domain, string type, string instance, string attribute)
        {
            return (T)Convert.ChangeType(await GetAttributeValue(domain, type, instance, attribute), typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class RobData
    {
        private readonly RobControllerConnection _conn;

        internal RobData(RobControllerConnection conn) { _conn = conn; }

        public Task<string> TryGetValue(string path)
        {
            XElement data = _conn.Root.Elements("Data").FirstOrDefault(d => string.Equals((string)d.Attribute("path"), path, StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(data?.Value.Trim());
        }
    }

    public class RobVcPanel
    {
        private readonly RobControllerConnection _conn;

        internal RobVcPanel(RobControllerConnection conn) { _conn = conn; }

        public Task SetOperatingMode(RobControllerOperatingMode mode)
        {
            _conn.OperatingMode = mode;
            return Task.FromResult(0);
        }

        public Task SetMotorState(bool on)
        {
            _conn.ControllerState = on ? RobControllerState.MotorsOn : RobControllerState.MotorsOff;
            return Task.FromResult(0);
        }

        public Task<bool> WaitForControllerState(RobControllerState state) => Task.FromResult(_conn.ControllerState == state);
    }

    public class RobMastership
    {
        private readonly RobControllerConnection _conn;

        internal RobMastership(RobControllerConnection conn) { _conn = conn; }

        public RobMastershipPolicy Policy => _conn.Enum<RobMastershipPolicy>("mastership");
    }

    public class RobVirtualTime
    {
        private readonly RobControllerConnection _conn;

        internal RobVirtualTime(RobControllerConnection conn) { _conn = conn; }

        public Task<RobVirtualTimeMode> GetVirtualTimeMode() => Task.FromResult(_conn.Enum<RobVirtualTimeMode>("virtualTime"));
    }

    public class RobControllerConnection
    {
        private readonly string _file;
        private XDocument _doc;
        private DateTime _stamp;
        private readonly RobVirtualTime _virtualTime;

        private RobControllerConnection(string folder)
        {
            Folder = Path.GetFullPath(folder);
            _file = Path.Combine(Folder, "controller.xml");
            Motion = new RobMotion(this);
            Configuration = new RobConfiguration(this);
            RobData = new RobData(this);
            FileTransfer = new RobFileTransfer(this);
            VcPanel = new RobVcPanel(this);
            Mastership = new RobMastership(this);
            ControllerInfo = new RobControllerInfo(this);
            _virtualTime = new RobVirtualTime(this);
            OperatingMode = Enum<RobControllerOperatingMode>("operatingMode");
            ControllerState = Enum<RobControllerState>("motors");
        }

        /// <summary>Opens the virtual controller kept in the given folder.</summary>
        public static RobControllerConnection Open(string folder) => new RobControllerConnection(folder);

        public string Folder { get; }

        public string Name => Path.GetFileName(Folder);

        internal string HomeDirectory => Path.Combine(Folder, "HOME");

        /// <summary>The controller's own name for its home directory.</summary>
        internal string RemoteHome => "/hd0a/" + Name + "/HOME";

        internal XElement Root
        {
            get
            {
                DateTime stamp = File.GetLastWriteTimeUtc(_file);
                if (_doc == null || stamp != _stamp)
                {
                    _doc = XDocument.Load(_file);
                    _stamp = stamp;
                }
                return _doc.Root;
            }
        }

        internal string Attr(string name) => (string)Root.Attribute(name);

        internal T Enum<T>(string name) => (T)System.Enum.Parse(typeof(T), Attr(name));

        internal XElement Unit(string mechUnit)
        {
            if (!IsConnected)
                throw new RobApiException("The controller is not connected");
            return Root.Elements("MechUnit").FirstOrDefault(u => (string)u.Attribute("name") == mechUnit)
                ?? throw new RobApiException("Unknown mechanical unit " + mechUnit);
        }

        internal IEnumerable<XElement> CfgInstances(string domain, string type)
        {
            return Root.Elements("Cfg").Where(c => (string)c.Attribute("domain") == domain).Elements(type);
        }

        internal string CfgValue(string domain, string type, string instance, string attribute)
        {
            return (string)CfgInstances(domain, type).FirstOrDefault(i => (string)i.Attribute("name") == instance)?.Attribute(attribute);
        }

        internal RobControllerOperatingMode OperatingMode { get; set; }

        internal RobControllerState ControllerState { get; set; }

        public RobMotion Motion { get; }
        public RobConfiguration Configuration { get; }
        public RobData RobData { get; }
        public RobFileTransfer FileTransfer { get; }
        public RobVcPanel VcPanel { get; }
        public RobMastership Mastership { get; }
        public RobControllerInfo ControllerInfo { get; }
        public RobInfoStream InfoStream { get; } = new RobInfoStream();

        public RobVirtualTime VirtualTime => ControllerInfo.Type == RobCtrlType.VirtualController ? _virtualTime : null;

        public bool IsConnected { get; private set; } = true;

        public bool LowBandwidthConnection => (bool?)Root.Attribute("lowBandwidth") ?? false;

        public string LoggedInUser => IsConnected ? Attr("user") : null;

        public bool IsStationController => (bool?)Root.Attribute("stationController") ?? false;

        public event EventHandler ConnectionStateChanged;

        /// <summary>Connects or disconnects, and raises ConnectionStateChanged.</summary>
        public void SetConnected(bool connected)
        {
            IsConnected = connected;
            ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public Task<bool> IsOptionPresent(string option) => Task.FromResult(Root.Elements("Option").Any(o => (string)o.Attribute("name") == option));

        public RobRetained GetRetained() => new RobRetained(this);

        public Task<IEnumerable<RobChildInfo>> GetChildren(string url)
        {
            string[] parts = url.Trim('/').Split('/');
            IEnumerable<string> names;
            if (url == "/MOTIONSYSTEM/MECHUNITS")
                names = Root.Elements("MechUnit").Select(u => (string)u.Attribute("name"));
            else if (parts.Length == 3 && parts[0] == "CONFIG")
                names = CfgInstances(parts[1], parts[2]).Select(i => (string)i.Attribute("name"));
            else
                throw new RobApiException("Unknown url " + url);
            return Task.FromResult(names.Select(n => new RobChildInfo { Name = n }).ToList().AsEnumerable());
        }

        /// <summary>True when the controller's version is the given one or later.</summary>
        public bool CheckVersion(int major, int minor, int build) => new Version(Attr("version")) >= new Version(major, minor, build);

        public override string ToString() => Name;
    }
}

namespace RobotStudio.Services.RobApi.FileTransfer
{
    /// <summary>File access to the controller: (HOME$)/... and the home path map to the folder's HOME/.</summary>
    public class RobFileTransfer
    {
        private readonly RobControllerConnection _conn;

        internal RobFileTransfer(RobControllerConnection conn) { _conn = conn; }

        private string Local(string remote)
        {
            foreach (string prefix in new[] { "(HOME$)", _conn.RemoteHome })
                if (remote.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return _conn.HomeDirectory + remote.Substring(prefix.Length);
            throw new RobApiException("No access to " + remote);
        }

        public Task<bool> DirectoryExists(string path) => Task.FromResult(Directory.Exists(Local(path)));

        public Task<bool> FileExists(string path) => Task.FromResult(File.Exists(Local(path)));

        public Task CreateDirectory(string path)
        {
            Directory.CreateDirectory(Local(path));
            return Task.FromResult(0);
        }

        public Task DeleteFile(string path)
        {
            File.Delete(Local(path));
            return Task.FromResult(0);
        }

        public Task PutText(string path, string text)
        {
            File.WriteAllText(Local(path), text);
            return Task.FromResult(0);
        }

        public Task<string> GetText(string path) => Task.FromResult(File.ReadAllText(Local(path)));

        /// <summary>Copies the remote folder's contents into the local folder.</summary>
        public Task GetDirectory(string remoteDir, string localDir)
        {
            string source = Local(remoteDir);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(localDir, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            return Task.FromResult(0);
        }
    }
}

namespace RobotStudio.Services.RobApi.Io
{
    /// <summary>Only the namespace is used.</summary>
    internal static class IoNamespace { }
}

namespace RobotStudio.Services.RobApi.Retained
{
    public class RobEnvVars
    {
        public string Home { get; internal set; }
    }

    public class RobRetainedState
    {
        public RobControllerOperatingMode OperatingMode { get; internal set; }
        public RobControllerState ControllerState { get; internal set; }
    }

    public class RobRetainedCfgInstance
    {
        private readonly XElement _element;

        internal RobRetainedCfgInstance(XElement element) { _element = element; }

        public string Name => (string)_element.Attribute("name");

        public string GetValue(string attribute) => (string)_element.Attribute(attribute);
    }

    public class RobRetainedCfgInstances : IEnumerable<RobRetainedCfgInstance>
    {
        private readonly List<RobRetainedCfgInstance> _items;

        internal RobRetainedCfgInstances(IEnumerable<XElement> elements) { _items = elements.Select(e => new RobRetainedCfgInstance(e)).ToList(); }

        public RobRetainedCfgInstance this[string name] => _items.FirstOrDefault(i => i.Name == name);

        public IEnumerator<RobRetainedCfgInstance> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RobRetainedCfgType
    {
        internal RobRetainedCfgType(IEnumerable<XElement> elements) { Instances = new RobRetainedCfgInstances(elements); }

        public RobRetainedCfgInstances Instances { get; }
    }

    public class RobRetainedCfgTypes
    {
        private readonly RobControllerConnection _conn;
        private readonly string _domain;

        internal RobRetainedCfgTypes(RobControllerConnection conn, string domain) { _conn = conn; _domain = domain; }

        public RobRetainedCfgType this[string type] => new RobRetainedCfgType(_conn.CfgInstances(_domain, type));
    }

    public class RobRetainedCfgDomain
    {
        internal RobRetainedCfgDomain(RobControllerConnection conn, string domain) { Types = new RobRetainedCfgTypes(conn, domain); }

        public RobRetainedCfgTypes Types { get; }
    }

    public class RobRetained
    {
        private readonly RobControllerConnection _conn;

        internal RobRetained(RobControllerConnection conn) { _conn = conn; }

        public Task<RobEnvVars> EnvironmentVars => Task.FromResult(new RobEnvVars { Home = _conn.RemoteHome });

        public RobRetainedState State => new RobRetainedState { OperatingMode = _conn.OperatingMode, ControllerState = _conn.ControllerState };

        public Task<RobRetainedCfgDomain> GetCfgDomain(string domain) => Task.FromResult(new RobRetainedCfgDomain(_conn, domain));
    }
}
