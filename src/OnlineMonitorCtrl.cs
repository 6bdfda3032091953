/*
 * Shows a live 3D view of a robot controller's mechanical units and its collision-avoidance
 * objects inside a private station hosted in a graphic control. InitializeAsync loads the
 * mechanical units, downloads the controller's CA_Models folder to a temporary directory and
 * parses ca_configuration.xml from it (or falls back to an embedded template), then either starts
 * the update timer or, on low-bandwidth connections, refreshes once. Each RefreshAsync polls joint
 * values through UpdateMechanism, moves robots to their track positions, updates tool cones and
 * redraws kinematic limitations, with _ctrlAlive and _updating gating the work. OnHandleDestroyed
 * unsubscribes every handler, deletes temporary graphics and disposes mechanisms, and it nulls the
 * connection so that late async continuations return early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using ValleTia.StudioAppFramework;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.FileTransfer;
using RobotStudio.Services.RobApi.Io;
using System.Xml;

namespace ValleTia.OnlineMonitor
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class OnlineMonitorCtrl : UserControl
    {

        #region Private members

        /// <summary>
        /// Schema-validating reader settings, the parser context and the namespace manager are
        /// shared by every instance and built once in the static constructor. DownloadComplete
        /// reads ca_configuration.xml through the settings and context, and SystemData receives the
        /// namespace manager.
        /// </summary>
        private static XmlReaderSettings _settings;
        private static XmlParserContext _ctx;
        private static XmlNamespaceManager _nsm;
        /// <summary>
        /// Collision-avoidance configuration. Null until InitializeAsync assigns it, either from
        /// the downloaded file or from the embedded template. It stays null if the CA_Models folder
        /// exists but holds no ca_configuration.xml.
        /// </summary>
        private SystemData _data;
        private RobControllerConnection _conn;
        /// <summary>
        /// Toggled by the OnlineMonitorShowKinLimitations button and passed to
        /// _kinematicLimitations.Update on each refresh. Starts off.
        /// </summary>
        private bool _kinematicLimitationsVisible;
        /// <summary>
        /// Toggled by the OnlineMonitorShowCAObjects button. Starts on, matching the freshly drawn
        /// meshes.
        /// </summary>
        private bool _collisionObjectsVisible = true;
        /// <summary>
        /// Every command button this control subscribed to, kept so that OnHandleDestroyed can
        /// detach the same handlers.
        /// </summary>
        private List<CommandBarButton> buttons;
        /// <summary>
        /// Random subfolder under the system temp path. CA_Models is downloaded here, and
        /// DownloadComplete deletes it recursively once hulls and meshes are loaded.
        /// </summary>
        private string _tmpDir;
        private GraphicControl _graphicControl = null;
        /// <summary>
        /// Created in OnHandleCreated rather than in the constructor, so it is null until the
        /// control has a window handle. It is closed and nulled again in OnHandleDestroyed.
        /// </summary>
        private Station _stn = null;
        private ScreenTipManager _screenTipManager;
        private KinematicLimitations _kinematicLimitations;
        /// <summary>
        /// True while the controller is treated as reachable. It is set false by a failed refresh,
        /// a disconnect or handle destruction. RefreshAsync sets it true again once the connection
        /// is up with a logged-in user.
        /// </summary>
        private bool _ctrlAlive;
        /// <summary>
        /// Reentrancy guard for RefreshAsync: a timer tick that arrives while a previous refresh is
        /// still awaiting skips the mechanism update.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Chooses between polling the controller and reading the information stream. It also sets
        /// the minimum interval in UpdateRate: 24 ms with the stream, 50 ms without.
        /// </summary>
        private bool _supportsInformationStream;
        #endregion

        /// <summary>
        /// The same NameTable is used by the settings, the namespace manager and the parser
        /// context, so the reader created from the settings and context in DownloadComplete works
        /// against a single table.
        /// </summary>
        static OnlineMonitorCtrl()
        {
            _settings = new XmlReaderSettings()
            {
                NameTable = new NameTable()
            };
            string schemaLocation = Path.Combine(AppConfiguration.DataDirectory, "Schemas\\CollisionAvoidance.xsd");
            // Schemas.Add loads the schema file now. A missing or invalid schema file therefore
            // fails the type initializer, and no instance can be constructed.
            _settings.Schemas.Add("urn:abb-robotics-collisionavoidance", schemaLocation);
            // With schema validation on, a ca_configuration.xml that breaks the schema throws
            // during doc.Load and ends up in the general catch in DownloadComplete.
            _settings.ValidationType = ValidationType.Schema;
            _nsm = new XmlNamespaceManager(_settings.NameTable);
            // Registers the prefix "ns" for the collision-avoidance namespace. The same manager
            // goes to every SystemData.
            _nsm.AddNamespace("ns", "urn:abb-robotics-collisionavoidance");
            _ctx = new XmlParserContext(_settings.NameTable, _nsm, "", XmlSpace.Default);
        }

        /// <summary>Initializes a new instance of the <see cref="OnlineMonitorCtrl"/> class</summary>
        public OnlineMonitorCtrl(RobControllerConnection conn)
        {
            // Creates panelGfx and timerUpdate. It must run first because everything below uses
            // them.
            InitializeComponent();

            buttons = new List<CommandBarButton>();

            _conn = conn;

            // Only the path is computed here; nothing is created on disk by this line.
            this._tmpDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            _graphicControl = new GraphicControl();
            _graphicControl.Dock = DockStyle.Fill;

            panelGfx.Controls.Add(_graphicControl);

            // Applies the current graphics options. Options_SectionChanged calls it again whenever
            // the graphics or appearance options change.
            _graphicControl.LoadOptions();
            _graphicControl.ShowButtons = true;

            _screenTipManager = new ScreenTipManager(_graphicControl);

            // Add kin limitations button
            int x = 20, y =  20;
            // Buttons are laid out left to right at y = 20. Each button that is actually added
            // moves x right by 26, so the first sits at 20, the second at 46 and a third at 72. A
            // command that is not registered takes no slot.
            AddGraphicButton("OnlineMonitorShowKinLimitations", ref x, y, Images.Robot, true);
            AddGraphicButton("OnlineMonitorShowCAObjects", ref x, y, Images.Robot, true);

            // The option queries block on .Result inside the constructor. The VisualSafeMove
            // button is offered only when one of the four safety options is present and the
            // command exists.
            if (_conn.IsOptionPresent("PSC").Result ||
                _conn.IsOptionPresent("SAFEMOVEPRO").Result ||
                _conn.IsOptionPresent("SAFEMOVEBASIC").Result ||
                _conn.IsOptionPresent("PROFISAFEFD").Result)
            {
                if (CommandBarButton.FromID("VisualSafeMove") != null)
                {
                    // This button is added directly rather than through AddGraphicButton. It gets
                    // no handlers from this control and is not tracked in buttons, so x is
                    // advanced by hand on the next line.
                    _graphicControl.Buttons.Add("VisualSafeMove", x, y, Images.Robot);
                    x += 26;
                }
            }

            // Only low-bandwidth connections get a manual refresh button, because for them
            // InitializeAsync never starts the timer.
            if (_conn.LowBandwidthConnection)
            {
                AddGraphicButton("OnlineMonitorRefresh", ref x, y, Images.Refresh, false);
            }

            // The option is in seconds and the timer works in milliseconds. For example, 0.5 gives
            // 500 ms, while 0.02 gives 20, which the UpdateRate setter raises to 50.
            this.UpdateRate = (int)(1000 * Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.UpdateRate")));
            Options.Changed += new EventHandler(Options_Changed);

            // Stays disabled until the collision-avoidance data is ready. InitializeAsync enables
            // the control on the template path, and DownloadComplete enables it after a successful
            // download.
            this.Enabled = false;
            // The lambda defers evaluation, so KinematicLimitations always sees the current robot
            // set, including robots that InitializeAsync loads after construction.
            _kinematicLimitations = new KinematicLimitations(_graphicControl, () => RobotMechanisms);
        }

        /// <summary>
        /// LoadMechanicalUnits hands _stn to RobotMechanismInfo.LoadRobot. InitializeAsync
        /// therefore has to run after this override, or the robots get a null station.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this._stn = new Station(false);
            _graphicControl.RootObject = _stn;
        }

        #region Public members

        /// <summary>
        /// Filters the name-to-mechanism map by runtime type. Order follows the dictionary's
        /// enumeration.
        /// </summary>
        internal IEnumerable<RobotMechanismInfo> RobotMechanisms => _mechUnitToMechanism.Values.Where(m => m is RobotMechanismInfo).Select(m => m as RobotMechanismInfo);

        private IEnumerable<TrackMechanismInfo> TrackMechanisms => _mechUnitToMechanism.Values.Where(m => m is TrackMechanismInfo).Select(m => m as TrackMechanismInfo);

        /// <summary>
        /// Keyed by mechanical unit name. It is filled by LoadMechanicalUnits with robots first and
        /// tracks second, and it is disposed and cleared on handle destruction.
        /// </summary>
        private Dictionary<string, MechanismInfo> _mechUnitToMechanism = new Dictionary<string, MechanismInfo>();

        /// <summary>
        /// Order matters: mechanical units are loaded before the collision data, and event
        /// subscriptions and the timer start only after _data has been set on the template path.
        /// </summary>
        public async Task InitializeAsync()
        {
            await LoadMechanicalUnits(this._conn);

            // The controller's HOME environment variable locates the CA_Models folder, which is
            // optional.
            string remoteHome = (await _conn.GetRetained().EnvironmentVars).Home;

            string remotePath = remoteHome + "/CA_Models";

            // Without a CA_Models folder, the embedded template supplies an empty configuration
            // and the control is enabled immediately. With the folder present, enabling waits for
            // DownloadComplete.
            if (await _conn.FileTransfer.DirectoryExists(remotePath))
            {
                Cursor.Current = Cursors.WaitCursor;

                // The whole remote folder is copied into _tmpDir before DownloadComplete parses
                // it.
                await _conn.FileTransfer.GetDirectory(remotePath, this._tmpDir);

                DownloadComplete();
            }
            else
            {
                this.Enabled = true;

                XmlDocument doc = new XmlDocument();

                doc.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream("ValleTia.OnlineMonitor.Template.xml"));

                this._data = new SystemData(this._conn, doc, OnlineMonitorCtrl._nsm);
            }

            Options.SectionChanged += new SectionChangedEventHandler(Options_SectionChanged);

            // subscribe to controller state changed event 
            _conn.ConnectionStateChanged += new EventHandler(_conn_ConnectionStateChanged);

            // Starting as alive lets the first RefreshAsync skip the re-arm branch and go straight
            // to updating.
            _ctrlAlive = true; //first update will be forced
            // Frames everything loaded so far in the view.
            this._graphicControl.ViewAll(0.5f);

            // With the flag false, polling through UpdateMechanism is used and the rate stays as
            // read from the options.
            _supportsInformationStream = false;

            if (_supportsInformationStream)
            {
                //No reason to query the controller more frequently, the "information stream" will send more frequent updates to us 
                this.UpdateRate = 24;
            }

            // Normal connections poll on the timer. A low-bandwidth connection gets one immediate
            // refresh, and later refreshes come from the refresh button.
            if (!_conn.LowBandwidthConnection)
            {
                timerUpdate.Start();
            }
            else
            {
                await RefreshAsync();
            }

            // Exceptions from subscribers of the static event are logged rather than propagated,
            // so a failing listener does not fail initialization.
            try
            {
                this.IsLoaded = true;
                OnlineMonitorCtrl.NewOnlineMonitorLoaded(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
            }
        }

        /// <summary>
        /// Timer interval in milliseconds. The setter clamps writes to a minimum of 50 ms, or 24 ms
        /// with the information stream; for example, 10 becomes 50, while 10000 is kept as is.
        /// </summary>
        private int UpdateRate
        {
            get => this.timerUpdate.Interval;
            set
            {
                if (this.timerUpdate.Interval != value)
                {
                    var minimumRate = this._supportsInformationStream ? 24 : 50;

                    this.timerUpdate.Interval = value < minimumRate ? minimumRate : value;
                }
            }
        }

        /// <summary>
        /// Teardown order: announce closure, stop the flags, detach events, delete temporary
        /// graphics, detach buttons, empty and close the station, dispose mechanisms, then drop the
        /// connection. Any exception is logged, and base.OnHandleDestroyed still runs.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            try
            {
                this.IsLoaded = false;
                OnlineMonitorClosed(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }

            try
            {
                //kill _ctrlAlive flag inorder to get object scnhronization and kinematic limitation drawing to stop
                _ctrlAlive = false;

                // Removing a newly created delegate works because delegate equality compares
                // target and method, not instance.
                Options.SectionChanged -= new SectionChangedEventHandler(Options_SectionChanged);

                this._conn.ConnectionStateChanged -= new EventHandler(_conn_ConnectionStateChanged);

                // Temporary hulls and parts live in the graphic control's temporary graphics, so
                // they are deleted explicitly rather than through the station.
                if (_data != null)
                {
                    foreach (ObjectData obj in this._data.GetObjects())
                    {
                        if (obj.TempHull != null)
                        {
                            obj.TempHull.Delete();
                            obj.TempHull = null;
                        }

                        if (obj.TempPart != null)
                        {
                            obj.TempPart.Delete();
                            obj.TempPart = null;
                        }
                    }
                }

                foreach (var btn in buttons)
                {
                    btn.ExecuteCommand -= btn_ExecuteCommand;
                    btn.UpdateCommandUI -= btn_UpdateCommandUI;
                }

                this._graphicControl.Buttons.Clear();

                Options.Changed -= new EventHandler(Options_Changed);

                // ToArray snapshots the collection so that items can be removed without changing
                // the collection being enumerated.
                foreach (GraphicComponent gc in this._stn.GraphicComponents.ToArray())
                {
                    this._stn.GraphicComponents.Remove(gc);
                }

                this._stn.Close();
                this._stn = null;

                try
                {
                    // The mechanism disposals run between AppendToUndoStep and EndUndoStep.
                    // EndUndoStep sits in finally, so the undo step is closed even if a Dispose
                    // throws.
                    Project.UndoContext.AppendToUndoStep(null);
                    foreach (var mechInfo in _mechUnitToMechanism.Values)
                    {
                        mechInfo.Dispose();
                    }
                }
                finally
                {
                    Project.UndoContext.EndUndoStep();
                }

                _mechUnitToMechanism.Clear();

                // A null connection makes a pending UpdateTool or UpdateMechanismInformationStream
                // continuation return at its null check.
                this._conn = null;
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Gets the system guid.
        /// </summary>
        /// <value>The system guid.</value>
        public Guid SystemId => Guid.Parse(this._conn.ControllerInfo.SystemId);

        /// <summary>Gets graphic view control</summary>
        public GraphicControl GraphicControl => this._graphicControl;

        /// <summary>
        /// True from the end of InitializeAsync until the handle is destroyed.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Both static events start with an empty handler, so raising them never meets null.
        /// Because they are static, a subscriber hears about every instance, with the control as
        /// sender.
        /// </summary>
        public static event EventHandler NewOnlineMonitorLoaded = (o, a) => { };

        public static event EventHandler OnlineMonitorClosed = (o, a) => { };

        #endregion

        #region Event handlers

        /// <summary>
        /// Only graphics and appearance sections affect the view, so other sections are ignored.
        /// </summary>
        private void Options_SectionChanged(object sender, SectionChangedEventArgs e)
        {
            if (e.Section == "RobotStudio.Graphics" ||
                e.Section == "RobotStudio.Appearance")
            {
                this._graphicControl.LoadOptions();
            }
        }

        /// <summary>
        /// When the information stream is active, the rate stays pinned at 24 ms and option changes
        /// are ignored.
        /// </summary>
        private void Options_Changed(object sender, EventArgs e)
        {
            if (!_supportsInformationStream)
            {
                this.UpdateRate = (int)(1000 * Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.UpdateRate")));
            }
        }

        /// <summary>
        /// The connection event may arrive on another thread, so BeginInvoke moves the timer and
        /// flag changes onto the control's thread. A disconnect stops polling, and a reconnect
        /// restarts it.
        /// </summary>
        private void _conn_ConnectionStateChanged(object sender, EventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
                this.timerUpdate.Enabled = this._conn.IsConnected;
                //kill _ctrlAlive flag inorder to get object scnhronization and kinematic limitation drawing to restart
                this._ctrlAlive = this._conn.IsConnected;
            }));
        }

        /// <summary>
        /// shut down plugin when Station is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _stn_Closed(object sender, EventArgs e)
        {
            base.Dispose();
        }

        /// <summary>
        /// Does nothing, and leaves x unchanged, when the command id is not registered. Otherwise
        /// it places the button at (x, y), subscribes both handlers and shifts x by 26 for the next
        /// button.
        /// </summary>
        private void AddGraphicButton(String id, ref int x, int y, System.Drawing.Bitmap bmp, bool isChecked)
        {
            CommandBarButton btn = CommandBarButton.FromID(id);
            if (btn == null)
            {
                return;
            }

            this._graphicControl.Buttons.Add(id, x, y, bmp);

            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);

            x += 26;

            buttons.Add(btn);   //Add to list of buttons, for cleanup at exit.
        }


        /// <summary>
        /// Dispatches on the button id. Both toggles flip their flag and apply it at once. The
        /// refresh task is handed to the event args rather than awaited here.
        /// </summary>
        private void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            CommandBarButton btn = (CommandBarButton)sender;

            if (btn != null)
            {
                if (btn.Id == "OnlineMonitorShowCAObjects")
                {
                    _collisionObjectsVisible = !_collisionObjectsVisible;
                    ShowCollisionObjects(_collisionObjectsVisible);
                }
                else if (btn.Id == "OnlineMonitorShowKinLimitations")
                {
                    _kinematicLimitationsVisible = !_kinematicLimitationsVisible;
                    _kinematicLimitations.Update(_kinematicLimitationsVisible);
                }
                else if (btn.Id == "OnlineMonitorRefresh")
                {
                    e.CompletionTask = this.RefreshAsync();
                }
            }
        }

        /// <summary>
        /// Updates the command user interface.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="UpdateCommandUIEventArgs"/> instance containing the event data.</param>
        private void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Every button is always enabled. Only the kinematic-limitations button reports a
            // checked state from this handler.
            e.Enabled = true;

            if (e.Id == "OnlineMonitorShowKinLimitations")
            {
                e.Checked = _kinematicLimitationsVisible;
            }
        }

        /// <summary>
        /// Gets the mechanism of a robot mechanical unit if it exists.
        /// </summary>
        /// <param name="mechanicalUnitName">Name of the mechanical unit.</param>
        /// <param name="mechanism">The mechanism.</param>
        /// <returns></returns>
        public bool TryGetMechanism(string mechanicalUnitName, out Mechanism mechanism)
        {
            // Returns false, with mechanism null, for unknown names and for tracks, since only
            // robot entries carry a Mechanism.
            mechanism = null;

            if (_mechUnitToMechanism.TryGetValue(mechanicalUnitName, out MechanismInfo mechanismInfo) && mechanismInfo is RobotMechanismInfo)
            {
                mechanism = ((RobotMechanismInfo)mechanismInfo).Mechanism;
                return true;
            }
            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A missing ca_configuration.xml only logs a warning and returns, leaving _data null and
        /// the control disabled. A FileNotFoundException during load falls back to the template
        /// silently. Any other error, including a schema violation, is logged first and then falls
        /// back to the template.
        /// </summary>
        private void DownloadComplete()
        {
            if (!File.Exists(Path.Combine(this._tmpDir, "ca_configuration.xml")))
            {
                Logger.AddMessage(new LogMessage("The ca_configuration.xml file does not exist!", LogMessageSeverity.Warning));
                return;
            }

            XmlDocument doc = new XmlDocument();

            using (XmlReader reader = XmlReader.Create(Path.Combine(this._tmpDir, "ca_configuration.xml"),
                _settings, _ctx))
            {
                try
                {
                    doc.Load(reader);
                }
                catch (FileNotFoundException)
                {
                    doc.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream("ValleTia.OnlineMonitor.Template.xml"));
                }
                catch (Exception e)
                {
                    Logger.AddMessage(new ExceptionLogMessage("Error parsing ca_configuration.xml", e));
                    doc.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream("ValleTia.OnlineMonitor.Template.xml"));
                }
            }

            this._data = new SystemData(this._conn, doc, OnlineMonitorCtrl._nsm);

            // Hulls and meshes must be read from _tmpDir before it is deleted further down.
            foreach (ObjectData obj in this._data.GetObjects())
            {
                obj.LoadHullAndMesh(this._tmpDir);
            }

            //Synchronize the mesh with the robot pose for non moving objects, if robot is moving on track we don't know the track position yet
            foreach (ObjectData obj in this._data.GetObjects())
                UpdateMesh(obj, false);

            // Recursive delete removes the downloaded folder together with every model file.
            Directory.Delete(this._tmpDir, true);

            Cursor.Current = Cursors.Default;
            this.Enabled = true;
        }

        /// <summary>
        /// An async void handler has no caller to receive exceptions, so everything is caught and
        /// logged here to keep it off the message loop.
        /// </summary>
        private async void timerUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Called by the timer, the refresh button and InitializeAsync. It re-arms a dead
        /// controller, resets collision-object poses, skips work while a virtual controller runs at
        /// simulation speed, then updates mechanisms and kinematic limitations under the _updating
        /// guard.
        /// </summary>
        public async Task RefreshAsync()
        {
            // Recovery path: once the connection is back and a user is logged in, the flag is set
            // true and the interval is restored from the options, undoing the 10 s backoff below.
            if (!_ctrlAlive && this._conn.IsConnected && !String.IsNullOrEmpty(_conn.LoggedInUser))
            {
                _ctrlAlive = true;
                this.UpdateRate = (int)(1000 * Convert.ToDouble(Options.GetValue("RobotStudioOnline", "OnlineMonitor.UpdateRate")));
            }

            if (this._data != null)
            {
                // GetCurrentPose returns HomePose, so every refresh puts each hull and part back
                // at its configured home pose.
                foreach (ObjectData obj in this._data.GetObjects())
                {
                    Matrix4 pose = GetCurrentPose(obj);

                    if (obj.TempHull != null)
                        obj.TempHull.Matrix = pose;

                    if (obj.TempPart != null)
                        obj.TempPart.Matrix = pose;
                }
            }

            try
            {
                if (!_supportsInformationStream)
                {
                    // The mode check applies only to virtual controllers that expose virtual time.
                    // In simulation-speed mode the whole mechanism update is skipped, though the
                    // poses above are already set.
                    if (this._conn.ControllerInfo.Type == RobCtrlType.VirtualController && this._conn.VirtualTime != null)
                    {
                        RobVirtualTimeMode mode = await this._conn.VirtualTime.GetVirtualTimeMode();

                        //If we are running in simulation-speed mode, skip the update
                        if (mode == RobVirtualTimeMode.SimulationSpeed)
                            return;
                    }
                }

                if (!_updating && this._conn.IsConnected)
                //See if no update operation is currently in progress first.
                //Since the OnlineMonitorCtrl_Timer event may not wait until
                //the operation is finished before entering and not exiting 
                //early.
                {
                    try
                    {
                        _updating = true;
                        //Synchronize the graphical system with the robot controller system
                        if (!_supportsInformationStream) //Otherwise will this be done by the UpdateMechanismInformationStream fcn
                        {
                            await UpdateMechanism();
                        }

                        //Kinematic limitations will be updated on a per call basis
                        _kinematicLimitations.Update(_kinematicLimitationsVisible);

                        // DoEvents pumps pending messages, which can include further timer ticks.
                        // Those ticks find _updating true and skip the mechanism update.
                        Application.DoEvents();
                    }
                    finally
                    {
                        _updating = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure marks the controller as dead and slows polling to 10000 ms. The
                // re-arm branch at the top of the next tick restores the normal rate when
                // possible.
                _ctrlAlive = false;
                UpdateRate = 10000;
            }
        }

        /// <summary>
        /// Deletes any previous temporary hull and part before drawing new ones, so repeated calls
        /// do not stack graphics. The hull is tinted red only when highlight is true, and the
        /// callers shown pass false.
        /// </summary>
        private void UpdateMesh(ObjectData obj, Boolean highlight)
        {
            if (obj.TempHull != null)
            {
                obj.TempHull.Delete();
                obj.TempHull = null;
            }
            if (obj.HullMesh != null)
            {
                obj.TempHull = _graphicControl.TemporaryGraphics.DrawMesh(GetCurrentPose(obj), obj.HullMesh);
                if (highlight)
                    obj.TempHull.Highlight(true, System.Drawing.Color.Red);
            }

            if (obj.TempPart != null)
            {
                obj.TempPart.Delete();
                obj.TempPart = null;
            }
            if (obj.OriginalMesh != null)
            {
                obj.TempPart = _graphicControl.TemporaryGraphics.DrawMesh(GetCurrentPose(obj), obj.OriginalMeshPart);
            }
        }

        /// <summary>
        /// Every object is placed at its home pose.
        /// </summary>
        private Matrix4 GetCurrentPose(ObjectData obj)
        {
            //No support for attachment of SafeRobot to robot on controller
            return obj.HomePose;
        }

        /// <summary>
        /// This function shows or hide the collision objects (both the hull and mesh).
        /// Used to show or hides the CA in the graphics
        /// </summary>
        /// <param name="visible">Determines if the CA objects should be made visible.</param>
        private void ShowCollisionObjects(Boolean visible)
        {
            // Changes visibility only; nothing is redrawn or deleted.
            foreach (ObjectData obj in this._data.GetObjects())
            {
                if (obj.TempHull != null)
                    obj.TempHull.Visible = visible;

                if (obj.TempPart != null)
                    obj.TempPart.Visible = visible;
            }
        }

        /// <summary>
        /// Robots are loaded and recorded as they are found. Multiaxis, None and unrecognized units
        /// are skipped with a warning. A Track unit breaks out with mi still null, so it is not
        /// added during the first loop.
        /// </summary>
        private async Task LoadMechanicalUnits(RobControllerConnection conn)
        {
            var objects = await _conn.GetChildren("/MOTIONSYSTEM/MECHUNITS");
            string[] mechUnits = objects.Select(o => o.Name).ToArray();

            List<string> tracks = new List<string>();

            foreach (string mu in mechUnits)
            {
                MechanismInfo mi = null;

                switch (await _conn.Motion.GetMechUnitType(mu))
                {
                    case RobMechUnitType.Robot:
                        // LoadRobot receives the full list of unit names. A null result leaves the
                        // robot out of the map.
                        mi = await RobotMechanismInfo.LoadRobot(conn, _stn, mu, mechUnits);

                        if (mi != null)
                        {
                            string trackMechUnit = ((RobotMechanismInfo)mi).BaseFrameMovedBy;
                            if (!string.IsNullOrEmpty(trackMechUnit))
                            {
                                tracks.Add(trackMechUnit);
                            }
                        }
                        break;

                    case RobMechUnitType.Multiaxis:
                        Logger.AddMessage(new LogMessage("MultiAxis robots not supported by OnlineMonitor, skipping robot: " + mu, "OnlineMonitor", LogMessageSeverity.Warning));
                        continue;

                    case RobMechUnitType.None:
                        Logger.AddMessage(new LogMessage("Unknown Mechanical unit " + mu + " skipping it", "OnlineMonitor", LogMessageSeverity.Warning));
                        continue;

                    case RobMechUnitType.Track:
                        break;

                    default:
                        Logger.AddMessage(new LogMessage("Unrecognized Mechanical unit " + mu + " skipping it", "OnlineMonitor", LogMessageSeverity.Warning));
                        continue;
                }

                if (mi != null)
                {
                    this._mechUnitToMechanism.Add(mu, mi);
                }
            }

            // Tracks are loaded only after all robots, because only a robot's BaseFrameMovedBy
            // names the track that carries it. A track that carries several robots is loaded once.
            foreach (string trackName in tracks.Distinct())
            {
                // Tracks are loaded into the graphic control rather than the station. A null
                // result leaves the track out of the map, and a robot on that track is then not
                // translated by UpdateMechanism.
                var track = await TrackMechanismInfo.LoadTrack(conn, _graphicControl, trackName);
                if (track != null)
                {
                    this._mechUnitToMechanism.Add(trackName, track);
                }
            }
        }

        /// <summary>
        /// Called without await from UpdateMechanism, so it runs alongside the remaining robots,
        /// and its exceptions are logged here. The cone is rebuilt when the tool declaration
        /// changed (compared case-insensitively) or none was stored yet; otherwise an existing cone
        /// is only moved to the current tool pose.
        /// </summary>
        private async void UpdateTool(RobotMechanismInfo mi)
        {
            try
            {
                if (_conn == null)
                    return; //We got disposed

                //Short time to sync data from controller
                string tooldata = await Helper.GetToolData(_conn, mi.Name, null);

                if (String.IsNullOrEmpty(mi.Tooldata) || !mi.Tooldata.Equals(tooldata, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (mi.Tool != null)
                    {
                        mi.Tool.Delete();
                        mi.Tool = null;
                    }

                    mi.Tooldata = tooldata;

                    // The first element of the parsed tool declaration decides whether a cone is
                    // drawn. A null declaration deletes the old cone and stores null, so the next
                    // call takes this branch again.
                    if (tooldata != null && (bool)((object[])RapidExpressionHelper.ToolDataDeclToArray(tooldata))[0]) //if tool exists
                    {
                        mi.UpdateMechanismTool(tooldata);
                        Matrix4 toolMatrix = RapidExpressionHelper.ToolDataDeclToMatrix(tooldata);

                        var toolPose = await Helper.GetToolMatrix(_conn, mi.Name, toolMatrix);
                        if (toolPose != null)
                            mi.Tool = _graphicControl.TemporaryGraphics.DrawCone((Matrix4)toolPose, 0.01, toolMatrix.Translation.Length(), System.Drawing.Color.Azure);
                    }
                }
                else if (mi.Tool != null)
                {
                    Matrix4 toolMatrix = RapidExpressionHelper.ToolDataDeclToMatrix(tooldata);
                    var toolPose = await Helper.GetToolMatrix(_conn, mi.Name, toolMatrix);
                    if (toolPose != null)
                        mi.Tool.Matrix = (Matrix4)toolPose;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns the zero vector for a null track. Otherwise it reads the track's first axis,
        /// divides by 1000 (for example 1500 becomes 1.5), applies it to the track and returns the
        /// resulting carrier position.
        /// </summary>
        private async Task<Vector3> UpdateTrack(TrackMechanismInfo track)
        {
            if (track == null)
                return new Vector3(0, 0, 0);

            //Get the current mechanism state
            var jt = await _conn.Motion.GetJointValues3(track.Name);
            track.SetJointValues(new double[] { jt.robax.rax_1 / 1000d }, 0.00);

            return track.CarrierPosition;
        }

        //update mechanisms based on short polling
        private async Task UpdateMechanism()
        {
            // Robots with any active joint index above 7 are skipped. Each remaining robot costs
            // one joint read, plus one for an integrated unit and one for a carrying track.
            foreach (var rmi in RobotMechanisms)
            {
                var activeJoints = rmi.Mechanism.GetActiveJoints();

                if (activeJoints.Any(i => i > 7))
                {
                    continue;
                }

                //Short time to sync data from controller
                RobJointTarget jt = await _conn.Motion.GetJointValues3(rmi.Name);

                double[] jointvalues = new double[activeJoints.Length];

                // With active joint 7 and an integrated unit, the array is filled as rax_1, rax_2,
                // the integrated unit's eax_a, then rax_3 to rax_6. This assumes seven active
                // joints.
                if (activeJoints.ToList().IndexOf(7) >= 0 && rmi.IntegratedMechUnit != null)
                {
                    //integrated track has active joint at index 7
                    RobJointTarget jt2 = await _conn.Motion.GetJointValues3(rmi.IntegratedMechUnit);

                    jointvalues[0] = Globals.DegToRad(jt.robax.rax_1);
                    jointvalues[1] = Globals.DegToRad(jt.robax.rax_2);
                    jointvalues[2] = Globals.DegToRad(jt2.extax.eax_a);
                    jointvalues[3] = Globals.DegToRad(jt.robax.rax_3);
                    jointvalues[4] = Globals.DegToRad(jt.robax.rax_4);
                    jointvalues[5] = Globals.DegToRad(jt.robax.rax_5);
                    jointvalues[6] = Globals.DegToRad(jt.robax.rax_6);
                }
                else
                {
                    // Each active joint index from 1 to 6 picks its rax value. Linear joints are
                    // scaled by 0.001 (for example 1500 gives 1.5), and rotational joints are
                    // converted from degrees to radians (90 gives about 1.5708). A joint 7 without
                    // an integrated unit stays 0.
                    float[] allJtVals = { jt.robax.rax_1, jt.robax.rax_2, jt.robax.rax_3, jt.robax.rax_4, jt.robax.rax_5, jt.robax.rax_6 };
                    var jointTypes = rmi.Mechanism.GetJointTypes();
                    for (int i = 0; i < activeJoints.Length; i++)
                    {
                        if (activeJoints[i] <= 6)
                        {
                            float val = allJtVals[activeJoints[i] - 1];
                            jointvalues[i] = jointTypes[i] == JointType.Linear ? val * 0.001 : Globals.DegToRad(val);
                        }
                    }
                }

                //Move visual object
                rmi.Mechanism.SetJointValues(jointvalues, false);

                // When the robot's base frame is moved by a loaded track, the track is read and
                // the robot is translated to the track's carrier position.
                if (!string.IsNullOrWhiteSpace(rmi.BaseFrameMovedBy) && _mechUnitToMechanism.ContainsKey(rmi.BaseFrameMovedBy))
                {
                    var track = _mechUnitToMechanism[rmi.BaseFrameMovedBy] as TrackMechanismInfo;

                    //Track is mounted
                    if (track != null)
                    {
                        //Move the robot to the propper track position
                        var trackPos = await UpdateTrack(track);

                        rmi.Mechanism.Transform.Translation = trackPos;
                    }
                }

                // Not awaited, so the tool update may finish after the loop has moved on.
                UpdateTool(rmi);
            }
        }

        #region RobInformationStream
        /// <summary>
        /// Returns false, and logs the error, if the stream cannot be initialized or the
        /// subscription fails.
        /// </summary>
        private async Task<bool> InitializeInformationStream()
        {
            bool result = true;
            try
            {
                await _conn.InfoStream.GetInfoStreamHelper().Initialize();

                await UpdateMechUnitInfoStreamSubscription();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Subscribe to  mechanical units "Moc signals", reset the subscribed signals and add new signals based on the loaded mechanical units.
        /// </summary>
        private Task UpdateMechUnitInfoStreamSubscription()
        {
            // Signals are gathered from every mechanism, tracks included, and subscribed under the
            // name "OnlineMonitor".
            List<RobInfoStreamMocSignal> infoStreamSignals = new List<RobInfoStreamMocSignal>();
            foreach (var mInfo in _mechUnitToMechanism.Values)
            {
                infoStreamSignals.AddRange(mInfo.InformationStreamSignals);
            }
            // Subscribe these signals
            return _conn.InfoStream.GetInfoStreamHelper().SubscribeMocSignals("OnlineMonitor", infoStreamSignals);
        }

        /// <summary> Update the the mechanism based on the "information stream" </summary>
        private async void UpdateMechanismInformationStream()
        {
            // Reads the latest stream values for every mechanism. Tracks are applied before robots
            // so that robots can take their track's carrier position. Tool cones are then created
            // if missing and moved to the current tool pose.
            if (_conn == null)
                return; //Dispose has been called after the asynchrounus call completed..                

            //Dictionary<mechanicalUnitName,MechanicalUnitInfo>
            var newJointValuesDict = new Dictionary<string, double[]>();

            var infoStreamHelper = _conn.InfoStream.GetInfoStreamHelper();
            foreach (var kvp in _mechUnitToMechanism)
            {
                var mi = kvp.Value;
                var rmi = mi as RobotMechanismInfo;
                var jointValues = mi.GetJointValues();

                bool newJointValues = false;
                foreach (var signal in mi.InformationStreamSignals)
                {
                    //  get the signal value and timestamp
                    if (infoStreamHelper.GetCurrentMocValue(signal, out var value, out var timeStamp))
                    {

                        //Process the value
                        if (signal.Type == RobInformationStream.SignalType.JointPosition || signal.Type == RobInformationStream.SignalType.MechUnitLoadOffsets) //joint position
                        {
                            // Only a timestamp newer than the stored one marks the mechanism as
                            // changed. The value is still written into jointValues either way, so
                            // it only takes effect when some signal of that mechanism is newer.
                            if (timeStamp > mi.JointStreamTimeStamp)
                            {
                                newJointValues = true;
                                mi.JointStreamTimeStamp = timeStamp;
                            }

                            // Invariant culture keeps the decimal point independent of the user's
                            // locale. Each axis value is scaled by that axis's stream factor.
                            var jointvalue = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            jointValues[signal.Axis] = jointvalue * mi.InfoStreamJointFactors[signal.Axis];
                        }
                        else if (signal.Type == RobInformationStream.SignalType.Tool && rmi != null)
                        {
                            //Tool pose change
                            if (value != rmi.ToolName)
                            {
                                // A changed tool name reloads the tool declaration and deletes the
                                // old cone. The robot loop below draws a new cone once joint
                                // values change.
                                rmi.ToolName = value;
                                //Update tool geometry
                                rmi.Tooldata = await Helper.GetToolData(_conn, kvp.Key, rmi.ToolName);

                                if (rmi.Tool != null)
                                {
                                    rmi.Tool.Delete();
                                    rmi.Tool = null;
                                }
                            }
                        }
                    }
                }

                if (newJointValues)
                    newJointValuesDict[kvp.Key] = jointValues;
            }

            //Apply updates to all tracks first, since cooupled robot moves depend on them
            foreach (var track in TrackMechanisms)
            {
                if (newJointValuesDict.TryGetValue(track.Name, out var jointValues))
                    track.SetJointValues(jointValues, 0);
            }

            //Then apply the robot values
            foreach (var rmi in RobotMechanisms)
            {
                //Check if we have updated values for this robot
                var hasNewValues = newJointValuesDict.TryGetValue(rmi.Name, out var newMechValues);
                //Check if there is a new value on its instant track
                var trackHasNewValues = !string.IsNullOrWhiteSpace(rmi.BaseFrameMovedBy) && newJointValuesDict.ContainsKey(rmi.BaseFrameMovedBy);

                // A robot is redrawn when either its own joints or its carrying track produced new
                // values.
                if (hasNewValues || trackHasNewValues)
                {
                    //Update position
                    if (hasNewValues)
                        rmi.SetJointValues(newMechValues, 0);

                    //Update offset inte cqase it is on a track 
                    if (trackHasNewValues && _mechUnitToMechanism.TryGetValue(rmi.BaseFrameMovedBy, out var mech) && mech is TrackMechanismInfo)
                    {
                        var track = (TrackMechanismInfo)mech;

                        rmi.Mechanism.Transform.Translation = track.CarrierPosition;
                    }

                    //Update tool position
                    if (rmi.Tooldata != null)
                    {
                        Matrix4 toolMatrix = RapidExpressionHelper.ToolDataDeclToMatrix(rmi.Tooldata);
                        var toolPose = Helper.GetToolMatrix(rmi.Mechanism, toolMatrix);
                        // A null tool pose skips only the cone update for this robot.
                        if (toolPose == null)
                            continue;
                        if (rmi.Tool == null)
                        {
                            rmi.Tool = _graphicControl.TemporaryGraphics.DrawCone((Matrix4)toolPose, 0.01, toolMatrix.Translation.Length(), System.Drawing.Color.Azure);
                        }
                        rmi.Tool.Matrix = (Matrix4)toolPose;
                    }
                }
            }

        }

        #endregion

        #endregion
    }
}
