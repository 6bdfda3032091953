/*
 * Lets the user choose, separately for the two arms ROB_L and ROB_R, whether the gripper base and
 * the gripper fingers take part in the controller's collision-avoidance model, and edit the finger
 * box. OnLoad runs Init, which reads any existing configuration XML from the controller into the
 * two HandData objects; the arm radio buttons then move values between those objects and the
 * shared controls through LoadValues and SaveValues. Edits start a 500 ms timer whose tick redraws
 * a translucent preview of the finger geometry. ApplyAsync stores the shown arm, may switch the
 * controller to motors off, then either deletes the configuration or rewrites it together with one
 * hull file per arm with fingers, and asks the controller to reload its models. CanApply gates
 * this on the connection and controller state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Path = System.IO.Path;

using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;

using ValleTia.GUISupport;

namespace ValleTia.OnlineMonitor
{
  /// <summary>
  /// Dialog page for configuring which geometry to include, base and/or fingers.
  /// </summary>
  public partial class CAHandCfg : System.Windows.Forms.UserControl, ValleTia.GUISupport.IDialogPageAsync
  {
    /// <summary>
    /// Creates the dialog page.
    /// </summary>
    public CAHandCfg(RobControllerConnection conn)
    {
      InitializeComponent();
      _conn = conn;
      // Lets the hosting dialog re-read CanApply whenever the connection goes up or down.
      _conn.ConnectionStateChanged += _conn_ConnectionStateChanged;
    }


    /// <summary>
    /// Check the current setting. If changed, upload in XML file.
    /// </summary>
    public async Task<bool> ApplyAsync()
    {
      // The arm not shown was already saved when its radio button was unchecked, but the shown
      // arm's edits live only in the controls until this call.
      SaveValues(CurHand);
      try
      {
        ProgressPane.SetupProgressBar(Resource.CollisionAvoidance, true);

        // Under LockController the page prepares the controller itself: up to three rounds of
        // manual full speed, motors off and a wait for MotorsOff, leaving early on the first
        // success; the method goes on to write files whatever the outcome.
        if (_conn.Mastership.Policy == RobMastershipPolicy.LockController)
        {
          for (int i = 0; i < 3; i++)
          {
            await _conn.VcPanel.SetOperatingMode(RobControllerOperatingMode.ManualFullSpeed);
            await _conn.VcPanel.SetMotorState(false);
            if (await _conn.VcPanel.WaitForControllerState(RobControllerState.MotorsOff))
              break;
          }
        }

        // If no changes we can remove any existing file
        if (_left.includeBase && !_left.includeFingers && _right.includeBase && !_right.includeFingers)
        {
          // Both existence checks are needed because a base-only setup for both arms is
          // represented by the absence of the file.
          if (await _conn.FileTransfer.DirectoryExists(_caModelsDir)
            && await _conn.FileTransfer.FileExists(_caConfigPath))
          {
            await _conn.FileTransfer.DeleteFile(_caConfigPath);
          }
        }
        // Otherwise we must create/update the configuration XML file
        else
        {
          // The directory must exist before any hull or configuration file is written into it.
          await _conn.FileTransfer.CreateDirectory(_caModelsDir);

          XDocument cfgDoc = new XDocument(
            new XElement(_ns + "CollisionAvoidance",
              new XAttribute("xmlns", _ns.NamespaceName),
              new XAttribute("version", "1.0")
            ));
          // Nodes are gathered in three lists so the root lists every Object first, then every
          // Pair, then the single Override block.
          var objects = new List<XNode>();
          var pairs = new List<XNode>();
          var overrides = new List<XNode>();
          foreach (var hand in new HandData[] { _left, _right })
          {
            var other = hand == _left ? _right : _left;
            // For ROB_L this gives ROB_L_Fingers.xml at (HOME$)/CA/ROB_L_Fingers.xml; only the
            // bare file name goes into the Geometry attribute, and Init joins it back onto
            // _caModelsDir.
            var hullFileName = hand.fingersName + ".xml";
            string hullFilePath = _caModelsDir + "/" + hullFileName;
            if (hand.includeFingers)
            {
              // Attachment frame number and offset quaternion are fixed strings, the same for both
              // arms.
              var obj = new XElement(_ns + "Object", new XAttribute("name", hand.fingersName),
                new XElement(_ns + "Geometry", new XAttribute("file", hullFileName)),
                new XElement(_ns + "Attachment", new XAttribute("mechUnit", hand.mechUnit), new XAttribute("frameNumber", "7"),
                  new XElement(_ns + "Offset", new XAttribute("quat", "0.707107 0 0.707107 0"))));
              objects.Add(obj);
              var hullDoc = new XDocument(
                new XElement(_modelNs + "CollisionModel",
                  new XAttribute("xmlns", _modelNs.NamespaceName),
                  new XAttribute("version", "1.0")
                ));
              var hull = new XElement(_modelNs + "ConvexHull");
              // Offset and size are kept as XML comments inside ConvexHull because Init recovers
              // them by finding comments containing "offset:" and "size:" and parsing the text
              // after the colon; the two formats must change together. InvariantCulture keeps a
              // dot as decimal separator.
              hull.Add(new XComment(string.Format(CultureInfo.InvariantCulture,
                        "offset: {0} {1} {2}", hand.fingerOffset.x, hand.fingerOffset.y, hand.fingerOffset.z)));
              hull.Add(new XComment(string.Format(CultureInfo.InvariantCulture,
                        "size: {0} {1} {2}", hand.fingerBox.x, hand.fingerBox.y, hand.fingerBox.z)));

              // With the defaults, min is (-0.036, -0.01, 0.091) and max is (-0.036+0.072,
              // -0.01+0.02, 0.091+0.045) = (0.036, 0.01, 0.136).
              var min = hand.fingerOffset;
              var max = hand.fingerOffset + hand.fingerBox;
              // Zero offsets make CreateShape emit a plain box for user-defined geometry.
              double xoffs = 0, yoffs = 0;

              // Cut corner?
              if (hand.defaultFingers)
              {
                xoffs = _fingerTipOffsetX;
                yoffs = _fingerTipOffsetY;
              }
              CreateShape(min, max, xoffs, yoffs, 
                          (v, s) => AddVertex(hull, v, s),
                          (i) => AddFace(hull, i));

              hullDoc.Root.Add(hull);
              await _conn.FileTransfer.PutText(hullFilePath, hullDoc.ToString());

              // The fingers are paired with links 1 and 2 of their own arm, links 1 to 6 of the
              // other arm, and the other arm's gripper base only when that base is included.
              pairs.Add(new XComment("Possible collisions for " + hand.fingersName));
              pairs.Add(CreatePair(hand.fingersName, hand.mechUnit + "_Link1"));
              pairs.Add(CreatePair(hand.fingersName, hand.mechUnit + "_Link2"));
              pairs.Add(CreatePair(hand.fingersName, other.mechUnit + "_Link1"));
              pairs.Add(CreatePair(hand.fingersName, other.mechUnit + "_Link2"));
              pairs.Add(CreatePair(hand.fingersName, other.mechUnit + "_Link3"));
              pairs.Add(CreatePair(hand.fingersName, other.mechUnit + "_Link4"));
              pairs.Add(CreatePair(hand.fingersName, other.mechUnit + "_Link5"));
              pairs.Add(CreatePair(hand.fingersName, other.mechUnit + "_Link6"));
              if (other.includeBase)
                pairs.Add(CreatePair(hand.fingersName, other.baseName, 0.001));
            }
            else
            {
              // Removes a hull file left from an earlier apply when this arm's fingers are now
              // excluded.
              if (await _conn.FileTransfer.FileExists(hullFilePath))
                await _conn.FileTransfer.DeleteFile(hullFilePath);
            }
          }
          if (_left.includeFingers && _right.includeFingers)
            pairs.Add(CreatePair(_right.fingersName, _left.fingersName, 0.0002));

          // An excluded base is written as an Override Object with active="false", which Init
          // recognises through IsInactive.
          foreach (var hand in new HandData[] { _left, _right })
          {
            if (!hand.includeBase)
              overrides.Add(CreateOverride(hand.baseName, false));
          }

          cfgDoc.Root.Add(objects.ToArray());
          cfgDoc.Root.Add(pairs.ToArray());

          // An empty Override element is never written.
          if (overrides.Any())
            cfgDoc.Root.Add(new XElement(_ns + "Override", overrides));

          await _conn.FileTransfer.PutText(_caConfigPath, cfgDoc.ToString());
        }

        try
        {
          // A failed reload is only logged, so the method still returns true; exceptions from the
          // file transfers above are not caught and reach the caller after the progress bar is
          // removed.
          await _conn.Motion.CollisionAvoidanceLoadModels();
        }
        catch(Exception e)
        {
          ApplicationLogger.LogException(e);
        }
      }
      finally
      {
        ProgressPane.RemoveProgressBar();
      }
      return true;
    }

    private void _conn_ConnectionStateChanged(object sender, EventArgs e)
    {
      if (CanApplyChanged != null)
        CanApplyChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// The control stays disabled while Init awaits controller I/O, so nothing can be edited before
    /// the stored values are loaded; a failure is logged and the control is enabled again.
    /// </summary>
    protected override async void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      this.Enabled = false;
      try
      {
        await Init();
      }
      catch(Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
      this.Enabled = true;
    }

    private async Task Init()
    {
      // Initialize graphical control
      _gc = new GraphicControl();
      _gc.Dock = DockStyle.Fill;
      panelGfx.Controls.Add(_gc);

      // Floor, grid and frame are hidden so the preview shows only the gripper and the finger
      // shape.
      _gc.LoadOptions(true);
      _gc.ShowFloor       = false;
      _gc.ShowUCSGrid     = false;
      _gc.ShowUCSFrame    = false;

      // Load gripper library
      var gripperLib = Path.Combine(AppConfiguration.ABBLibraryDirectory, "Tools", "ABB_Smart_Gripper_Servo_Fingers.rslib");
      // Without the library file no gripper model is shown, but the finger preview still draws.
      if (File.Exists(gripperLib))
      {
        _hand = GraphicComponentLibrary.Load(gripperLib, true);
        _gc.RootObject = _hand.RootComponent;
      }
      _gc.ViewAll(0.5f);

      // Load coll model config, if any
      try
      {
        // Any missing element or attribute, or malformed XML, lands in the catch below; arms not
        // reached keep their defaults.
        if (await _conn.FileTransfer.DirectoryExists(_caModelsDir) && await _conn.FileTransfer.FileExists(_caConfigPath))
        {
          var text = await _conn.FileTransfer.GetText(_caConfigPath);
          XDocument cfgDoc = XDocument.Parse(text);
          foreach(var hand in new HandData[] { _left, _right })
          {
            // An Object named like ROB_L_Fingers is enough to mark fingers as included, even if
            // its hull cannot be read back.
            var obj = cfgDoc.Root.Elements(_ns + "Object").FirstOrDefault(e => e.Attribute("name").Value == hand.fingersName);
            if (obj != null)
            {
              hand.includeFingers = true;
              var file = obj.Element(_ns + "Geometry").Attribute("file").Value;
              var modelText = await _conn.FileTransfer.GetText(_caModelsDir + "/" + file);
              XDocument modelDoc = XDocument.Parse(modelText);
              var hull = modelDoc.Root.Element(_modelNs + "ConvexHull");
              if (hull != null)
              {
                var offsCom = hull.Nodes().OfType<XComment>().FirstOrDefault(c => c.Value.Contains("offset:"));
                var sizeCom = hull.Nodes().OfType<XComment>().FirstOrDefault(c => c.Value.Contains("size:"));
                if (offsCom != null && sizeCom != null)
                {
                  Vector3.TryParse(offsCom.Value.Substring(offsCom.Value.IndexOf(':') + 1), out hand.fingerOffset);
                  Vector3.TryParse(sizeCom.Value.Substring(sizeCom.Value.IndexOf(':') + 1), out hand.fingerBox);
                }
              }
              // Only an exact match of both vectors with the defaults counts as default geometry;
              // any other stored shape opens as user defined.
              hand.defaultFingers = hand.fingerBox == _defaultFingerBox && hand.fingerOffset == _defaultFingerOffset;
            }
            // The base counts as included unless some Override Object names it with a false active
            // attribute.
            var overs = cfgDoc.Root.Elements(_ns + "Override").Elements(_ns + "Object").Where(e => IsInactive(e, hand.baseName));
            hand.includeBase = !overs.Any();
          }
        }
      }
      catch (Exception e)
      {
        ApplicationLogger.LogException(e);
      }

      // The designer leaves both arm buttons unchecked, so this assignment raises
      // radioButtonLeft_CheckedChanged, which calls LoadValues(_left).
      radioButtonLeft.Checked = true; // Triggers write of UI values
    }

    /// <summary>
    /// Gets the HandData based on the radio buttons.
    /// </summary>
    private HandData CurHand
    {
      // Left wins when its button is checked; otherwise, including before Init selects an arm, the
      // right arm is returned.
      get { return radioButtonLeft.Checked ? _left : _right; }
    }

    /// <summary>
    /// Loads values from the specified hand data into the UI controls.
    /// </summary>
    private void LoadValues(HandData hand)
    {
      // The flag makes radioButtonDefault_CheckedChanged ignore the changes below, so loading a
      // hand does not overwrite its stored box with the defaults.
      _isUpdating = true;
      checkBoxHand.Checked = hand.includeBase;
      checkBoxFingers.Checked = hand.includeFingers;

      radioButtonDefault.Checked = hand.defaultFingers;
      radioButtonUserDefined.Checked = !hand.defaultFingers;

      positionControl1.Value = hand.fingerOffset;
      numericTextBoxL.Value = hand.fingerBox.x;
      numericTextBoxW.Value = hand.fingerBox.y;
      numericTextBoxH.Value = hand.fingerBox.z;

      _isUpdating = false;
    }

    /// <summary>
    /// Saves values from the UI controls to the specified hand data.
    /// </summary>
    private void SaveValues(HandData hand)
    {
      hand.includeBase = checkBoxHand.Checked;
      hand.includeFingers = checkBoxFingers.Checked;
      hand.defaultFingers = radioButtonDefault.Checked;
      hand.fingerOffset = positionControl1.Value;
      // Length, width and height map to x, y and z, the same order LoadValues and UpdateFingerGfx
      // use.
      hand.fingerBox = new Vector3(numericTextBoxL.Value, numericTextBoxW.Value, numericTextBoxH.Value);
    }

    /// <summary>
    /// Updates the graphic view of the proposed finger geometry.
    /// </summary>
    private void UpdateFingerGfx()
    {
      // The graphic control is created in Init, so edits made before it exist draw nothing.
      if (_gc == null)
        return;

      // Only one preview exists at a time; the previous one is removed before any redraw, and
      // nothing is drawn again when fingers are unchecked.
      if (_fingerGfx != null)
        _fingerGfx.Delete();

      if (checkBoxFingers.Checked)
      {
        // The offset becomes a transform, so the shape itself is built from the origin to the box
        // size.
        Matrix4 m = new Matrix4(positionControl1.Value);
        Vector3 size = new Vector3(numericTextBoxL.Value, numericTextBoxW.Value, numericTextBoxH.Value);
        var col = Color.FromArgb(128, Color.White);
        // Default geometry draws the same cut-tip solid that ApplyAsync writes to the hull file,
        // while user-defined geometry is a plain box.
        if (radioButtonDefault.Checked)
        {
          // Draw custom shape
          var mf = new MeshFace();
          CreateShape(Vector3.ZeroVector, size, _fingerTipOffsetX, _fingerTipOffsetY, 
                      (v, s) => mf.Vertices.Add(v),
                      (i) => mf.TriangleIndices.AddRange(i));
          mf.GenerateNormals(0);
          mf.Material = new Material(col);
          var mp = new MeshPart(new[] { new MeshBody(new[] { mf }) });
          _fingerGfx = _gc.TemporaryGraphics.DrawMesh(m, mp);
        }
        else
        {
          // Draw box
          _fingerGfx = _gc.TemporaryGraphics.DrawBox(m, size, col);
        }
      }
    }

    private XElement CreatePair(string obj1, string obj2)
    {
      return new XElement(_ns + "Pair", new XAttribute("object1", obj1), new XAttribute("object2", obj2));
    }

    /// <summary>
    /// Used for base and finger-to-finger pairs, which carry a safety distance.
    /// </summary>
    private XElement CreatePair(string obj1, string obj2, double safetyDistance)
    {
      return new XElement(_ns + "Pair", new XAttribute("object1", obj1), new XAttribute("object2", obj2),
                                        new XAttribute("safetyDistance", safetyDistance));
    }

    private XElement CreateOverride(string obj, bool active)
    {
      // XAttribute writes the bool as "true" or "false", which XmlConvert.ToBoolean in IsInactive
      // reads back.
      return new XElement(_ns + "Object", new XAttribute("name", obj), new XAttribute("active", active));
    }

    private XElement CreateOverride(string obj, double safetyDistance)
    {
      return new XElement(_ns + "Object", new XAttribute("name", obj), new XAttribute("safetyDistance", safetyDistance));
    }

    private bool IsInactive(XElement el, string obj)
    {
      // Elements for other objects, and elements with no active attribute, never count as
      // inactive; a value XmlConvert cannot read throws into Init's catch.
      if (el.Attribute("name").Value != obj)
        return false;
      var activeAttr = el.Attribute("active");
      if (activeAttr == null)
        return false;
      return !XmlConvert.ToBoolean(activeAttr.Value);
    }

    private void AddVertex(XElement hull, Vector3 v, string neighbors)
    {
      // Coordinates are written with six decimals in invariant culture; neighbors is a
      // space-separated list of vertex indices.
      hull.Add(new XElement(_modelNs + "Vertex", 
              new XAttribute("position", string.Format(CultureInfo.InvariantCulture, "{0:F6} {1:F6} {2:F6}", v.x, v.y, v.z)),
              new XAttribute("neighbors", neighbors)));
    }

    private void AddFace(XElement hull, int[] vertices)
    {
      hull.Add(new XElement(_modelNs + "Face", new XAttribute("vertices", string.Join(" ", vertices))));
    }

    private void CreateShape(Vector3 min, Vector3 max, double xoffs, double yoffs, 
                             Action<Vector3, string> addVertex, Action<int[]> addFace)
    {
      // Vertices 0 to 3 are the bottom face at min.z and 4 to 7 the top face at max.z, inset by
      // xoffs and yoffs on each side. For the default box the top spans 0.072-2*0.005 = 0.062 in x
      // and 0.02-2*0.004 = 0.012 in y. The neighbor strings and the twelve triangles, two per
      // side, refer to these indices, so any reordering must change all three together.
      addVertex(new Vector3(min.x,        min.y,          min.z  ), "1 2 4 6");
      addVertex(new Vector3(max.x,        min.y,          min.z  ), "0 2 3 4 5");
      addVertex(new Vector3(min.x,        max.y,          min.z  ), "0 1 3 6 7");
      addVertex(new Vector3(max.x,        max.y,          min.z  ), "1 2 5 7");
      // With tip cut off
      addVertex(new Vector3(min.x+xoffs, min.y+yoffs,    max.z   ), "0 1 5 6");
      addVertex(new Vector3(max.x-xoffs, min.y+yoffs,    max.z   ), "1 3 4 6 7");
      addVertex(new Vector3(min.x+xoffs, max.y-yoffs,    max.z   ), "0 2 4 5 7");
      addVertex(new Vector3(max.x-xoffs, max.y-yoffs,    max.z   ), "2 3 5 6");

      addFace(new int[] { 0, 2, 1 });
      addFace(new int[] { 1, 2, 3 });
      addFace(new int[] { 0, 1, 4 });
      addFace(new int[] { 1, 5, 4 });
      addFace(new int[] { 1, 3, 5 });
      addFace(new int[] { 3, 7, 5 });
      addFace(new int[] { 2, 6, 7 });
      addFace(new int[] { 2, 7, 3 });
      addFace(new int[] { 0, 4, 6 });
      addFace(new int[] { 0, 6, 2 });
      addFace(new int[] { 4, 5, 6 });
      addFace(new int[] { 6, 5, 7 });
    }

    /// <summary>
    /// Only one arm button stays checked: the one being checked loads its HandData into the
    /// controls and the one being unchecked saves the controls into its own HandData.
    /// </summary>
    private void radioButtonLeft_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonLeft.Checked)
        LoadValues(_left);
      else
        SaveValues(_left);
    }

    private void radioButtonRight_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButtonRight.Checked)
        LoadValues(_right);
      else
        SaveValues(_right);
    }

    private void checkBoxFingers_CheckedChanged(object sender, EventArgs e)
    {
      groupBoxFingers.Enabled = checkBoxFingers.Checked;
      // Each change starts the timer, so edits made before the next tick are drawn by a single
      // redraw.
      timer1.Start();
    }

    private void radioButtonDefault_CheckedChanged(object sender, EventArgs e)
    {
      // Ignores changes made by LoadValues; a user selection of default geometry resets the
      // controls to the default box.
      if (_isUpdating)
        return;

      if (radioButtonDefault.Checked)
      {
        // Set default values in gui
        positionControl1.Value = _defaultFingerOffset;
        numericTextBoxL.Value = _defaultFingerBox.x;
        numericTextBoxW.Value = _defaultFingerBox.y;
        numericTextBoxH.Value = _defaultFingerBox.z;
      }
      timer1.Start();
    }

    private void radioButtonUserDefined_CheckedChanged(object sender, EventArgs e)
    {
      // The dimension controls can only be edited for user-defined geometry.
      panelUserDef.Enabled = radioButtonUserDefined.Checked;
      timer1.Start();
    }

    private void positionControl1_ValueChanged(object sender, EventArgs e)
    {
      timer1.Start();
    }

    private void numericTextBoxLWH_ValueChanged(object sender, EventArgs e)
    {
      timer1.Start();
    }

    private void timer1_Tick(object sender, EventArgs e)
    {
      // Stopping first makes each start produce exactly one redraw.
      timer1.Stop();
      UpdateFingerGfx();
    }

    // Event raised when can apply status changes
    public event EventHandler CanApplyChanged;
    public event EventHandler Activated;

    /// <summary>
    /// Returns true: the host waits for ApplyAsync.
    /// </summary>
    public bool WaitForApply { get { return true; } }

    public string Caption
    {
      get { return Resource.CollisionAvoidance + ": " + _conn; }
    }

    public Bitmap Icon
    {
      get { return null; }
    }

    /// <summary>
    /// True if we have write access and the robot is in no motion mode
    /// </summary>
    public bool CanApply
    {
      // Returns false while disconnected. Under the Default mastership policy, Auto mode or motors
      // on also block applying; other policies allow it because ApplyAsync itself tries to switch
      // to manual and motors off under LockController.
      get
      {
        if (!_conn.IsConnected)
          return false;
        var retained = _conn.GetRetained();
        if (_conn.Mastership.Policy == RobMastershipPolicy.Default)
        {
          if (retained.State.OperatingMode == RobControllerOperatingMode.Auto || retained.State.ControllerState == RobControllerState.MotorsOn)
            return false;
        }
        return true;
      }
    }

    /// <summary>
    /// The first namespace belongs to the configuration file, the second to each hull file.
    /// </summary>
    private XNamespace _ns = "urn:abb-robotics-collisionavoidance";
    private XNamespace _modelNs = "urn:abb-robotics-collisionmodel";

    /// <summary>
    /// New HandData starts with these values, the default radio button writes them into the
    /// controls, and Init compares stored values against them.
    /// </summary>
    private static readonly Vector3 _defaultFingerOffset = new Vector3(-0.036, -0.01, 0.091);
    private static readonly Vector3 _defaultFingerBox = new Vector3(0.072, 0.02, 0.045);
    /// <summary>
    /// Inset applied on each side of the top face of the default finger shape.
    /// </summary>
    private static readonly double _fingerTipOffsetX = 0.005;
    private static readonly double _fingerTipOffsetY = 0.004;
    
    /// <summary>
    /// Per-arm settings; the base and fingers names are built from mechUnit, for example
    /// ROB_L_GripperBase and ROB_L_Fingers, and must match the names in the configuration file.
    /// </summary>
    private class HandData
    {
      public string mechUnit;
      public string baseName { get { return mechUnit + "_GripperBase"; } }
      public string fingersName { get { return mechUnit + "_Fingers"; } }
      public bool includeFingers;
      /// <summary>
      /// These start values describe an arm with base only and default geometry, the same state
      /// that ApplyAsync saves by deleting the configuration.
      /// </summary>
      public bool includeBase = true;
      public bool defaultFingers = true; // or User defined
      public Vector3 fingerOffset = _defaultFingerOffset;
      public Vector3 fingerBox = _defaultFingerBox;
    }
    
    private const string _caModelsDir = "(HOME$)/CA";
    private const string _caConfigPath = "(HOME$)/CA/ca_configuration.xml";
    private RobControllerConnection _conn;
    private GraphicControl _gc;
    private GraphicComponentLibrary _hand;
    /// <summary>
    /// Current preview shape, replaced on every redraw.
    /// </summary>
    private TemporaryGraphic _fingerGfx;
    private HandData _left = new HandData { mechUnit = "ROB_L" };
    private HandData _right = new HandData { mechUnit = "ROB_R" };
    /// <summary>
    /// True only while LoadValues copies stored values into the controls.
    /// </summary>
    private bool _isUpdating = false;
  }
}
