/*
 * Gives the tests their shared setup and access. It copies sample controller folders to temp,
 * edits their controller.xml, starts the host and opens the monitor. It also captures console
 * output and reaches private fields and methods by reflection. Test parallelization is switched
 * off for the assembly, which matters because Log swaps the process-wide Console.Out and tests
 * change shared options and static events.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.OnlineMonitor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Sample controllers, the host joined as the example joins it, and reflection access.</summary>
    static class Sample
    {
        /// <summary>A fresh copy of a sample controller folder, which a test may edit.</summary>
        public static string Copy(string name, Action<XElement> edit = null)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until one holds stubs/controllers. At a
            // drive root GetDirectoryName gives null, and Path.Combine then throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "controllers")))
                dir = Path.GetDirectoryName(dir);
            string source = Path.Combine(dir, "stubs", "controllers", name);
            // A random temp folder per call keeps copies apart, and the sample's own name is the
            // last part of the path.
            string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), name);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Appends the rest of the path after the source root, leading separator included.
                // For example, .../track/controller.xml becomes the target folder plus
                // /controller.xml.
                string copy = target + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            if (edit != null)
                Edit(target, edit);
            return target;
        }

        /// <summary>Edits controller.xml, as a person would while the program runs.</summary>
        public static void Edit(string controllerDir, Action<XElement> edit)
        {
            string file = Path.Combine(controllerDir, "controller.xml");
            XDocument doc = XDocument.Load(file);
            edit(doc.Root);
            doc.Save(file);
            // Sets the write time a random 1 to 999 seconds ahead, so back-to-back edits usually
            // leave different timestamps even within one clock tick.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddSeconds(new Random().Next(1, 1000)));
        }

        /// <summary>
        /// First throws InvalidOperationException when no MechUnit has that name. Cfg below does
        /// the same for a missing entry of the given type.
        /// </summary>
        public static XElement Unit(XElement root, string name) => root.Elements("MechUnit").First(u => (string)u.Attribute("name") == name);

        public static XElement Cfg(XElement root, string type, string name) => root.Element("Cfg").Elements(type).First(u => (string)u.Attribute("name") == name);

        /// <summary>The host with the add-in's commands and one controller, joined by the example's Program, shown.</summary>
        public static HostWindow Host(string controllerDir)
        {
            HostWindow host = Program.Start(controllerDir);
            host.Show();
            host.UpdateCommands();
            return host;
        }

        /// <summary>Clicks the Online Monitor button and gives the monitor it shows.</summary>
        public static OnlineMonitorCtrl OpenMonitor(HostWindow host)
        {
            // Takes the last entry of host.Windows as the one just shown. The cast throws if that
            // window's control is not an OnlineMonitorCtrl.
            host.GetButton("OnlineMonitor").PerformClick();
            return (OnlineMonitorCtrl)host.Windows.Last().Control;
        }

        public static string[] View(OnlineMonitorCtrl monitor) => monitor.GraphicControl.GetViewText();

        /// <summary>What the action prints on standard output (the host's log).</summary>
        public static string Log(Action action)
        {
            TextWriter old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            // The old writer is restored in finally, so later output reaches the console again
            // even when the action throws; the exception still propagates.
            try { action(); }
            finally { Console.SetOut(old); }
            return writer.ToString();
        }

        public static T Get<T>(object obj, string field)
        {
            // Only fields declared on the object's runtime type are found. An unknown name gives
            // null and then a NullReferenceException.
            return (T)obj.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        public static object Call(Type type, string method, object target, params object[] args)
        {
            try
            {
                return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the invoked method's own exception, so tests see its type instead of
                // TargetInvocationException.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Blocks until the task ends; a faulted task surfaces as an AggregateException.
        /// </summary>
        public static T Result<T>(object task) => ((System.Threading.Tasks.Task<T>)task).Result;
    }
}
