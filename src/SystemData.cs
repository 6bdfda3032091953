using System.Linq;
using System.Xml;

namespace ValleTia.OnlineMonitor
{
    /// <summary>
    /// Encapsulates information on the target mechanism configuration.
    /// </summary>
    /// <remarks>
    /// It contains the list of objects in the system read from the CollisionAvoidance document.
    /// </remarks>
    internal class SystemData : WrapperBase
    {
        private RobotStudio.Services.RobApi.RobControllerConnection _conn;
        private System.Collections.Generic.Dictionary<string, ObjectData>   _objects = new System.Collections.Generic.Dictionary<string, ObjectData>();

        public SystemData(RobotStudio.Services.RobApi.RobControllerConnection conn, XmlDocument doc, XmlNamespaceManager nsm)
            : base(doc, nsm)
        {
            _conn = conn;
            // The XPath uses the "ns" prefix, so the namespace manager must map it to the
            // document's namespace or no objects are found.
            foreach (XmlElement xelem in Document.SelectNodes("/ns:CollisionAvoidance/ns:Object", _nsm))
            {
                ObjectData obj = new ObjectData(xelem, _nsm);
                // Object names must be unique in the document; Dictionary.Add throws on a
                // duplicate name, which aborts construction.
                _objects.Add(obj.Name, obj);
            }
        }

        public System.Collections.Generic.IEnumerable<ObjectData> GetObjects()
        {
            foreach (var item in _objects.Values)
            {
                yield return item;
            }
        }
    }
}
