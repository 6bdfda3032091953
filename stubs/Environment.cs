// Stand-in for the host program's shell: the main window (a toolbar button per registered add-in
// command, enabled per its handler, a Connect/Disconnect toggle and a tab per document window),
// the command registry and command handler bases, the controller list, and the host's dialog
// box, progress pane, folders and mechanism builder dialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Controller.Commands;

namespace ABB.Robotics.RobotStudio.Environment
{
    public class CommandBarControl
    {
        public CommandBarControl(string id, string caption)
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }

        public string Caption { get; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        public Task CompletionTask { get; set; }
    }

    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

    public class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id) { Id = id; }

        public string Id { get; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
    }

    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);

    /// <summary>A registered command; creating one registers it under its id.</summary>
    public class CommandBarButton : CommandBarControl
    {
        private static readonly Dictionary<string, CommandBarButton> _registry = new Dictionary<string, CommandBarButton>();

        public CommandBarButton(string id, string caption) : base(id, caption)
        {
            _registry[id] = this;
        }

        public static CommandBarButton FromID(string id) => _registry.TryGetValue(id, out CommandBarButton button) ? button : null;

        public event ExecuteCommandEventHandler ExecuteCommand;

        public event UpdateCommandUIEventHandler UpdateCommandUI;

        /// <summary>Runs the command, as a click on it does.</summary>
        public Task Execute()
        {
            var args = new ExecuteCommandEventArgs();
            ExecuteCommand?.Invoke(this, args);
            return args.CompletionTask ?? Task.FromResult(0);
        }

        public UpdateCommandUIEventArgs QueryUpdate()
        {
            var args = new UpdateCommandUIEventArgs(Id);
            UpdateCommandUI?.Invoke(this, args);
            return args;
        }
    }

    public class Window
    {
        private readonly Dictionary<string, bool> _tabVisibility = new Dictionary<string, bool>();

        public static Window ActiveWindow
        {
            get { return UIEnvironment.MainWindow.ActiveDocument; }
            set { UIEnvironment.MainWindow.ActiveDocument = value; }
        }

        public Control Control { get; set; }

        public bool DefaultTabVisibility { get; set; } = true;

        /// <summary>
        /// In this stub the value is only stored and nothing reads it, so no tab changes; in
        /// RobotStudio this decides whether the ribbon tab with that id is shown while the window
        /// is active.
        /// </summary>
        public void SetTabVisibility(string tabId, bool visible) { _tabVisibility[tabId] = visible; }

        internal object Root { get; set; }

        internal TabPage Page { get; set; }
    }

    public class DocumentWindow : Window
    {
    }

    /// <summary>The host's main window.</summary>
    public class HostWindow : Form
    {
        private readonly ToolStrip _toolbar = new ToolStrip { Dock = DockStyle.Top };
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ToolStripButton _connect = new ToolStripButton("Disconnect") { Name = "Connect" };
        private readonly List<Window> _windows = new List<Window>();
        private readonly Dictionary<ToolStripButton, ControllerCommandHandlerBase> _commands = new Dictionary<ToolStripButton, ControllerCommandHandlerBase>();
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 300 };

        public HostWindow()
        {
            Text = "Robot programming host (stand-in)";
            Size = new Size(1000, 700);
            Controls.Add(_tabs);
            Controls.Add(_toolbar);
            _toolbar.Items.Add(_connect);
            _connect.Click += (s, e) => Controller?.RobControllerConnection.SetConnected(!Controller.RobControllerConnection.IsConnected);
            var close = new ToolStripButton("Close tab") { Name = "CloseTab" };
            close.Click += (s, e) => CloseWindow(ActiveDocument);
            _toolbar.Items.Add(close);
            _timer.Tick += (s, e) => UpdateCommands();
            _timer.Start();
        }

        /// <summary>The selected controller: the last one the host added.</summary>
        public ControllerObjectReference Controller => ControllerManager.Controllers.LastOrDefault();

        /// <summary>Registers a command; one with a handler gets a toolbar button.</summary>
        public void AddCommand(string id, string caption, ControllerCommandHandlerBase handler = null)
        {
            new CommandBarButton(id, caption);
            if (handler == null)
                return;
            var button = new ToolStripButton(caption) { Name = id };
            button.Click += async (s, e) =>
            {
                try
                {
                    await handler.ExecuteAsync(id, Controller);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogException(ex);
                }
            };
            _commands[button] = handler;
            _toolbar.Items.Add(button);
            UpdateCommands();
        }

        public ToolStripButton GetButton(string id) => _toolbar.Items.OfType<ToolStripButton>().FirstOrDefault(b => b.Name == id);

        /// <summary>Enables each command per its handler, with the disabled reason as tooltip.</summary>
        public void UpdateCommands()
        {
            _connect.Text = Controller != null && Controller.RobControllerConnection.IsConnected ? "Disconnect" : "Connect";
            foreach (var command in _commands)
            {
                string reason = null;
                command.Key.Enabled = Controller != null && command.Value.UpdateUi(command.Key.Name, Controller, out reason);
                command.Key.ToolTipText = reason;
            }
        }

        public IEnumerable<Window> Windows => _windows;

        public Window ActiveDocument
        {
            get { return _windows.FirstOrDefault(w => w.Page == _tabs.SelectedTab); }
            set { if (value != null) _tabs.SelectedTab = value.Page; }
        }

        /// <summary>Adds a document window as a tab and shows it at once.</summary>
        internal void AddWindow(Window window, object root, string caption)
        {
            window.Root = root;
            window.Page = new TabPage(caption);
            window.Control.Dock = DockStyle.Fill;
            window.Page.Controls.Add(window.Control);
            _windows.Add(window);
            _tabs.TabPages.Add(window.Page);
            if (!Visible)
                Show();
            _tabs.SelectedTab = window.Page;
            window.Control.CreateControl();
        }

        public void CloseWindow(Window window)
        {
            if (window == null)
                return;
            _windows.Remove(window);
            // Under Mono, removing a page that holds the focus selects a control in the emptied tabs.
            ActiveControl = _tabs;
            _tabs.TabPages.Remove(window.Page);
            window.Page.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }

    public static class UIEnvironment
    {
        private static HostWindow _mainWindow;

        public static HostWindow MainWindow
        {
            get
            {
                if (_mainWindow == null || _mainWindow.IsDisposed)
                    _mainWindow = new HostWindow();
                return _mainWindow;
            }
        }
    }
}

namespace ABB.Robotics.RobotStudio.Controllers
{
    public class ControllerObjectReference
    {
        public ControllerObjectReference(RobControllerConnection connection) { RobControllerConnection = connection; }

        public RobControllerConnection RobControllerConnection { get; }

        public bool IsStationController => RobControllerConnection.IsStationController;

        public ControllerObjectReference Root => this;

        public Guid SystemId => Guid.Parse(RobControllerConnection.ControllerInfo.SystemId);
    }

    public class ControllerReferenceChangedEventArgs : EventArgs
    {
        public ControllerReferenceChangedEventArgs(ControllerObjectReference controller) { Controller = controller; }

        public ControllerObjectReference Controller { get; }
    }

    public static class ControllerManager
    {
        public static List<ControllerObjectReference> Controllers { get; } = new List<ControllerObjectReference>();

        public static event EventHandler<ControllerReferenceChangedEventArgs> ControllerAdded;

        /// <summary>The host adds a controller and tells the add-ins.</summary>
        public static void AddController(ControllerObjectReference controller)
        {
            Controllers.Add(controller);
            ControllerAdded?.Invoke(null, new ControllerReferenceChangedEventArgs(controller));
        }
    }
}

namespace RobotStudio.UI.Controller
{
    using ABB.Robotics.RobotStudio.Environment;

    public static class ControllerCommandHelper
    {
        /// <summary>Answers from the connection state: a connected controller is available.</summary>
        public static bool CheckCtrlAvailability(RobControllerConnection conn, object selection, bool a, bool b, bool c, out string disabledReason, bool d, bool e)
        {
            disabledReason = conn != null && conn.IsConnected ? null : "The controller is not connected";
            return disabledReason == null;
        }
    }

    public static class ControllerWindowManager
    {
        public static Window FindControllerWindowByControlType<T>(ControllerObjectReference root) where T : Control
        {
            return UIEnvironment.MainWindow.Windows.FirstOrDefault(w => w.Root == root && w.Control is T);
        }

        public static void AddControllerWindow(Window window, ControllerObjectReference root, string caption)
        {
            UIEnvironment.MainWindow.AddWindow(window, root, caption);
        }
    }
}

namespace RobotStudio.UI.Controller.Commands
{
    /// <summary>What the host calls on an add-in's command handler.</summary>
    public abstract class ControllerCommandHandlerBase
    {
        public bool UpdateUi(string id, ControllerObjectReference sel, out string disabledReason)
        {
            disabledReason = null;
            bool btnChecked = false;
            return OnUpdateUi(id, sel, sel.RobControllerConnection, ref disabledReason, ref btnChecked);
        }

        public abstract Task ExecuteAsync(string id, ControllerObjectReference sel);

        protected abstract bool OnUpdateUi(string id, ControllerObjectReference sel, RobControllerConnection conn, ref string disabledReason, ref bool btnChecked);
    }

    public abstract class ControllerCommandHandlerBaseAsync : ControllerCommandHandlerBase
    {
        public override Task ExecuteAsync(string id, ControllerObjectReference sel) => OnExecuteAsync(id, sel, sel.RobControllerConnection, CancellationToken.None);

        protected abstract Task OnExecuteAsync(string id, ControllerObjectReference sel, RobControllerConnection conn, CancellationToken cancellationToken);
    }

    public abstract class ControllerCommandHandlerBaseSync : ControllerCommandHandlerBase
    {
        public override Task ExecuteAsync(string id, ControllerObjectReference sel)
        {
            OnExecute(id, sel, sel.RobControllerConnection);
            return Task.FromResult(0);
        }

        protected abstract void OnExecute(string id, ControllerObjectReference sel, RobControllerConnection conn);
    }
}

namespace ValleTia.GUISupport
{
    public interface IDialogPageAsync
    {
        Task<bool> ApplyAsync();
        event EventHandler CanApplyChanged;
        bool CanApply { get; }
        string Caption { get; }
    }

    /// <summary>The host's dialog box: a modal form around a page, with OK, Apply and Cancel.</summary>
    public static class DialogBox
    {
        public static DialogResult Show(IDialogPageAsync page)
        {
            using (var form = new Form { Text = page.Caption, Size = new Size(600, 520), Name = "DialogBox" })
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
                var cancel = new Button { Text = "Cancel", Name = "Cancel", DialogResult = DialogResult.Cancel };
                var apply = new Button { Text = "Apply", Name = "Apply", Enabled = page.CanApply };
                var ok = new Button { Text = "OK", Name = "OK" };
                buttons.Controls.AddRange(new Control[] { cancel, apply, ok });
                var control = (Control)page;
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
                form.Controls.Add(buttons);
                EventHandler canApplyChanged = (s, e) => form.BeginInvoke(new MethodInvoker(() => apply.Enabled = page.CanApply));
                page.CanApplyChanged += canApplyChanged;
                apply.Click += async (s, e) =>
                {
                    apply.Enabled = false;
                    await page.ApplyAsync();
                    apply.Enabled = page.CanApply;
                };
                ok.Click += async (s, e) =>
                {
                    if (page.CanApply)
                        await page.ApplyAsync();
                    form.DialogResult = DialogResult.OK;
                };
                DialogResult result = form.ShowDialog();
                page.CanApplyChanged -= canApplyChanged;
                return result;
            }
        }
    }

    public static class ProgressPane
    {
        public static void SetupProgressBar(string text, bool marquee) { Console.WriteLine("[Progress] " + text); }

        public static void RemoveProgressBar() { }
    }

    public static class AppConfiguration
    {
        /// <summary>The program's base folder, which holds Schemas/ and LibraryMapping/.</summary>
        public static string DataDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The mechanism library folder.</summary>
        public static string ABBLibraryDirectory => Path.Combine(DataDirectory, "Library");
    }
}

namespace ValleTia.Controller
{
    using ABB.Robotics.RobotStudio.Stations;
    using ValleTia.GUISupport;

    /// <summary>
    /// Plain stand-in for the host's dialog that builds a linear-axis 6620LX robot: it shows its
    /// arguments with OK and Cancel, and builds the mechanism from its library file with the
    /// first axis limited to the given bounds.
    /// </summary>
    public class BuildMechanismDialog : Form
    {
        private readonly double _min, _max;
        private Mechanism _mechanism;

        public BuildMechanismDialog(string robotType, double min, double max, bool localBase, string mechUnit, RsIrc5Controller controller)
        {
            _min = min;
            _max = max;
            Name = "BuildMechanismDialog";
            Text = "Build mechanism";
            Size = new Size(400, 200);
            var ok = new Button { Text = "OK", Name = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Name = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = string.Format(CultureInfo.InvariantCulture, "Robot type: {0}\nMechanical unit: {1}\nFirst axis: {2} m to {3} m\nLocal base: {4}", robotType, mechUnit, min, max, localBase),
            });
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Builds the mechanism and adds it to the station, as a library is loaded.</summary>
        public Task Execute(Station stn)
        {
            XElement root = XDocument.Load(Path.Combine(AppConfiguration.ABBLibraryDirectory, "IRB6620LX", "IRB6620LX_150_190.rslib")).Root;
            XElement rail = root.Element("Joint");
            rail.SetAttributeValue("min", _min);
            rail.SetAttributeValue("max", _max);
            _mechanism = Mechanism.FromXml(root);
            stn.GraphicComponents.Add(_mechanism);
            return Task.FromResult(0);
        }

        public Mechanism GetMechanism() => _mechanism;
    }
}

namespace ValleTia.StudioAppFramework
{
    /// <summary>Only the namespace is used.</summary>
    internal static class StudioAppFrameworkNamespace { }
}

namespace RobotStudio.API
{
    /// <summary>Only the namespace is used.</summary>
    internal static class ApiNamespace { }
}

namespace Controller
{
    /// <summary>Only the namespace is used.</summary>
    internal static class ControllerNamespace { }
}
