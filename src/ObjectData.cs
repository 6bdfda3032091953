namespace ValleTia.OnlineMonitor
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using System.Xml;
  using ABB.Robotics.Math;
  using ABB.Robotics.RobotStudio;
  using ABB.Robotics.RobotStudio.Stations;
  using ABB.Robotics.RobotStudio.Stations.Forms;
  using ValleTia.GUISupport;
  using MeshBody = ABB.Robotics.RobotStudio.Stations.MeshBody;
  using MeshFace = ABB.Robotics.RobotStudio.Stations.MeshFace;
  using MeshPart = ABB.Robotics.RobotStudio.Stations.MeshPart;

  /// <summary>
  /// Represent an object in the XML file.
  /// </summary>
  internal class ObjectData : WrapperBase
  {
    /// <summary>
    /// The graphic component.
    /// </summary>
    private GraphicComponent _component;

    /// <summary>
    /// Graphic for the convex hull.
    /// </summary>
    private TemporaryGraphic _tempHull;

    /// <summary>
    /// Graphic for the mesh part.
    /// </summary>
    private TemporaryGraphic _tempPart;

    /// <summary>
    /// The original mesh.
    /// </summary>
    private Mesh _originalMesh;

    /// <summary>
    /// Represents the _hull mesh.
    /// </summary>
    private MeshPart _hullMesh;

    /// <summary>
    /// Cache for HomePose.
    /// </summary>
    private Matrix4? _homePose;

    /// <summary>
    /// Cache for CalibrationFrame.
    /// </summary>
    private Matrix4? _calibFrame;

    /// <summary>
    /// Cache for Attached.
    /// </summary>
    private bool? _attached;

    /// <summary>
    /// Cache for AttachMechUnit.
    /// </summary>
    private string _attachUnit;

    /// <summary>
    /// The backing field for AttachFrame attribute.
    /// </summary>
    private int _attachFrame = -1;

    /// <summary>
    /// Cache for AttachOffset.
    /// </summary>
    private Matrix4? _attachOffset;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectData"/> class.
    /// </summary>
    /// <param name="elem">XmlElement for object.</param>
    /// <param name="nsm">XmlNamespaceManager for new xml support.</param>
    public ObjectData(XmlElement elem, XmlNamespaceManager nsm) : base(elem, nsm)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectData"/> class.
    /// </summary>
    /// <param name="component">Graphic component.</param>
    /// <param name="elem">XmlElement for object.</param>
    /// <param name="nsm">XmlNamespaceManager for new xml support.</param>
    public ObjectData(GraphicComponent component, XmlElement elem, XmlNamespaceManager nsm) :
        this(elem, nsm)
    {
      this.Component = component;
    }

    /// <summary>
    /// Gets the parsed XmlElement.
    /// </summary>
    public XmlElement Element
    {
      get { return (XmlElement)_node; }
    }

    /// <summary>
    /// Gets or sets TempHull property.
    /// </summary>
    public TemporaryGraphic TempHull
    {
      get { return this._tempHull; }
      set { this._tempHull = value; }
    }

    /// <summary>
    /// Gets or sets TempPart property.
    /// </summary>
    public TemporaryGraphic TempPart
    {
      get { return this._tempPart; }
      set { this._tempPart = value; }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name
    {
      // Resolution order: an explicit name attribute, then the component name prefixed with the
      // attach unit. For example, unit "ROB_1" and component "Link3" give "ROB_1_Link3". With
      // neither, the result is an empty string.
      get
      {
        // use the name of this element if specified
        string name = this.Element.GetAttribute("name");
        if (string.IsNullOrEmpty(name))
        {
          // if not, use the name of the component with the mech unit
          if (this.Component != null)
          {
            name = this.Component.Name;
            if (!string.IsNullOrEmpty(this.AttachMechUnit))
            {
              name = this.AttachMechUnit + "_" + name;
            }
          }
        }

        return name;
      }

      set
      {
        this.Element.SetAttribute("name", value);
      }
    }

    /// <summary>
    /// Gets or sets the _type.
    /// </summary>
    public string Type
    {
      // Default type: "Tool" for tool mechanisms, "RobotLink" for children of a robot mechanism,
      // otherwise "Stationary". Only the attribute is ever written, never the default.
      get
      {
        string value = this.Element.GetAttribute("type");
        if (string.IsNullOrEmpty(value))
        {
          // calculate default value
          value = "Stationary";
          if (this.Component != null)
          {
            Mechanism robot = this.Component as Mechanism;
            if (robot != null && robot.MechanismType == MechanismType.Tool)
            {
              value = "Tool";
            }
            else if (this.Component.Parent is Mechanism && ((Mechanism)this.Component.Parent).MechanismType == MechanismType.Robot)
            {
              value = "RobotLink";
            }
          }
        }

        return value;
      }

      set
      {
        this.Element.SetAttribute("type", value);
      }
    }

    /// <summary>
    /// Gets or sets the component.
    /// </summary>
    public GraphicComponent Component
    {
      get
      {
        if (this._component == null)
        {
          string unid = this.Element.GetAttribute("guid");
          if (!string.IsNullOrEmpty(unid) && Project.ActiveProject is Station)
          {
            // The component is resolved from its guid lazily, and only while the active project is
            // a station. Until then the getter returns null and each call retries the lookup.
            this._component = Station.ActiveStation.GetObjectFromUniqueId(unid) as GraphicComponent;
          }
        }

        return this._component;
      }

      set
      {
        this._component = value;
        if (this._component != null)
        {
          // Keeps the guid attribute in step with the component, so a reload can find the same
          // component again.
          this.Element.SetAttribute("guid", this._component.UniqueId);
        }
        else
        {
          this.Element.RemoveAttribute("guid");
        }
      }
    }

    /// <summary>
    /// Gets or sets the original mesh.
    /// </summary>
    public Mesh OriginalMesh
    {
      get
      {
        // The mesh is built once from the component and cached. Later changes to the component are
        // not reflected until the property is set to null.
        if ((this._originalMesh == null) && (this.Component != null))
        {
          this._originalMesh = new Mesh();
          // Only the Medium detail level is filled, which matches the Closest(Medium) lookups
          // elsewhere.
          this._originalMesh[DetailLevels.Medium] = new MeshPart();
          Matrix4 calcMat;
          // When the component is a link, its link frame is inverted so that the composite mesh is
          // expressed relative to that frame. If the call returns false, calcMat is used as it
          // comes back.
          if (Helper.CalcLinkFrame(this.Component, false, out calcMat))
          {
            calcMat.InvertRigid();
          }

          BuildCompositeMesh(this.Component, this._originalMesh[DetailLevels.Medium], calcMat);
        }

        return this._originalMesh;
      }

      set
      {
        this._originalMesh = value;
      }
    }

    /// <summary>
    /// Gets OriginalMeshPart property.
    /// </summary>
    public MeshPart OriginalMeshPart
    {
      get
      {
        if (this.OriginalMesh == null)
        {
          return null;
        }
        else
        {
          return this.OriginalMesh.Closest(DetailLevels.Medium);
        }
      }
    }

    /// <summary>
    /// Gets or sets a list of all vertices.
    /// </summary>
    public List<Vector3> Vertices { get; set; }

    /// <summary>
    /// Loads the _hull and mesh.
    /// </summary>
    /// <param name="directory">The directory.</param>
    public void LoadHullAndMesh(string directory)
    {
      // check if we have hull file
      if (string.IsNullOrEmpty(this.HullFileName))
      {
        return;
      }

      // first, check for RobotStudio mesh file
      string fileName = Path.Combine(directory, this.HullFileName + ".rsgfx");
      // A RobotStudio mesh file takes precedence. When one exists the XML hull is never read and
      // only the original mesh is replaced.
      if (File.Exists(fileName))
      {
        this._originalMesh = Mesh.Load(fileName);
      }
      else
      {
        // check for xml _hull file
        fileName = Path.Combine(directory, this.HullFileName + ".xml");
        if (File.Exists(fileName))
        {
          XmlReaderSettings readSettings = new XmlReaderSettings();
          readSettings.NameTable = new NameTable();

          string xsd = Path.Combine(AppConfiguration.DataDirectory, @"Schemas\ConvexHull.xsd");
          // Validation against the schema happens during Load, so a file that breaks the schema
          // goes to the catch below.
          readSettings.Schemas.Add("urn:abb-robotics-collisionmodel", xsd);
          readSettings.ValidationType = ValidationType.Schema;

          XmlNamespaceManager nsm = new XmlNamespaceManager(readSettings.NameTable);
          nsm.AddNamespace("ns", "urn:abb-robotics-collisionmodel");
          // The parser context carries the same name table and the "ns" prefix used by the
          // SelectNodes queries below.
          XmlParserContext pc = new XmlParserContext(readSettings.NameTable, nsm, string.Empty, XmlSpace.Default);

          using (XmlReader reader = XmlReader.Create(fileName, readSettings, pc))
          {
            XmlDocument doc = new XmlDocument();
            try
            {
              // A parse or schema validation error is logged and the load stops. Hulls from
              // earlier elements are not involved because parsing finishes before any are read.
              doc.Load(reader);
            }
            catch (Exception ex)
            {
              Logger.AddMessage(new ExceptionLogMessage("Error parsing " + this.HullFileName + ".xml", ex));
              return;
            }

            foreach (XmlElement el in doc.DocumentElement.SelectNodes("ns:ConvexHull", nsm))
            {
              // The hull part is created on the first ConvexHull element. Every ConvexHull element
              // then adds one body, and a repeated load appends to the existing part.
              if (this._hullMesh == null)
              {
                this._hullMesh = new MeshPart();
              }

              MeshFace hullFace = new MeshFace();
              hullFace.Material = new Material(Color.White);

              // solid mesh
              foreach (XmlElement vertex in el.SelectNodes("ns:Vertex", nsm))
              {
                hullFace.Vertices.Add(new Vector3(Helper.ParseDoubleArray(vertex.GetAttribute("position"), 1)));
              }

              foreach (XmlElement face in el.SelectNodes("ns:Face", nsm))
              {
                string vertexIndices = face.GetAttribute("vertices");
                if (vertexIndices != null)
                {
                  string[] tok = vertexIndices.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                  foreach (string index in tok)
                  {
                    // The indices refer to positions in this hull's own vertex list, counted from
                    // 0 in document order.
                    hullFace.WireIndices.Add(int.Parse(index));
                  }

                  // Each face's vertex list is closed with -1 as a separator in WireIndices. For
                  // example, "0 1 2" adds 0, 1, 2, -1.
                  hullFace.WireIndices.Add(-1);
                }
              }

              this._hullMesh.Bodies.Add(new MeshBody(new MeshFace[1] { hullFace }));
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets HullMesh property.
    /// </summary>
    public MeshPart HullMesh
    {
      get
      {
        return this._hullMesh;
      }

      set
      {
        this._hullMesh = value;
        if (value == null)
        {
          // Clearing the hull also removes the ConvexHull child from this element.
          XmlElement el = this.Element.SelectSingleNode("ns:ConvexHull", _nsm) as XmlElement;
          if (el != null)
          {
            this.Element.RemoveChild(el);
          }
        }
      }
    }

    /// <summary>
    /// Gets the _hull file name.
    /// </summary>
    public string HullFileName
    {
      get
      {
        XmlElement geomEl = this.Element.SelectSingleNode("ns:Geometry", _nsm) as XmlElement;
        string filename = geomEl != null ? geomEl.GetAttribute("file") : string.Empty;
        if (!string.IsNullOrEmpty(filename))
        {
          // The extension is dropped because the loader tries both ".rsgfx" and ".xml" with the
          // same base name.
          return Path.GetFileNameWithoutExtension(filename);
        }
        else
        {
          // calculate default hull name
          if (this.Component != null)
          {
            filename = this.Component.Name;
            if (this.Component is Mechanism)
            {
              filename = ((Mechanism)this.Component).ModelName + "_" + filename;
            }
            else if (this.Component.Parent is Mechanism)
            {
              filename = ((Mechanism)this.Component.Parent).ModelName + "_" + filename;
            }
          }
          else
          {
            // Without a component the object name is used, and that may itself be empty.
            filename = this.Name;
          }

          return filename;
        }
      }
    }

    /// <summary>
    /// Gets or sets the _safety distance.
    /// </summary>
    public double SafetyDistance
    {
      get
      {
        XmlElement geomEl = this.Element.SelectSingleNode("ns:Geometry", _nsm) as XmlElement;
        if (geomEl == null || !geomEl.HasAttribute("safetyDistance"))
        {
          return 0;
        }
        else
        {
          // The file stores the distance in millimetres and the property works in metres, so 25 in
          // the file reads as 0.025.
          return 0.001 * XmlConvert.ToDouble(geomEl.GetAttribute("safetyDistance"));
        }
      }

      set
      {
        XmlElement geomEl = this.Element.SelectSingleNode("ns:Geometry", _nsm) as XmlElement;
        if (geomEl == null)
        {
          geomEl = this.CreateElement(this.Element, "Geometry");
        }

        // Zero or negative values remove the attribute instead of writing it, which makes the
        // getter fall back to 0.
        if (value > 0)
        {
          // Converts back to millimetres, so 0.025 is written as 25.
          geomEl.SetAttribute("safetyDistance", XmlConvert.ToString(value * 1000));
        }
        else
        {
          geomEl.RemoveAttribute("safetyDistance");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether active.
    /// </summary>
    public bool Active
    {
      get
      {
        string val = this.Element.GetAttribute("active");
        // A missing or empty attribute counts as active.
        return string.IsNullOrEmpty(val) ? true : XmlConvert.ToBoolean(val);
      }

      set
      {
        this.Element.SetAttribute("active", XmlConvert.ToString(value));
      }
    }

    /// <summary>
    /// Gets or sets the HomePose.
    /// </summary>
    public Matrix4 HomePose
    {
      // The value is cached on first read. An explicit HomePose element wins, then a pose derived
      // from the component, then identity.
      get
      {
        if (this._homePose == null)
        {
          XmlElement xel = this.Element.SelectSingleNode("ns:HomePose", _nsm) as XmlElement;
          if (xel != null)
          {
            this._homePose = Helper.ParseMatrix(xel);
          }
          else if (this.Component != null)
          {
            Matrix4 linkFrame;
            if (Helper.CalcLinkFrame(this.Component, true, out linkFrame))
            {
              Mechanism parentRobot = (Mechanism)this.Component.Parent;
              // For a robot link, the pose is the parent robot's global matrix times the link
              // frame.
              this._homePose = parentRobot.Transform.GlobalMatrix * linkFrame;
            }
            else
            {
              this._homePose = this.Component.Transform.GlobalMatrix;
            }
          }
          else
          {
            this._homePose = Matrix4.Identity;
          }
        }

        return this._homePose.Value;
      }

      set
      {
        this._homePose = value;
        XmlElement xel = this.Element.SelectSingleNode("ns:HomePose", _nsm) as XmlElement;
        if (xel == null)
        {
          xel = this.CreateElement(this.Element, "HomePose");
        }

        Helper.WriteMatrix(xel, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the graphic component is attached to RAPID (same mechanical unit).
    /// </summary>
    public bool Attached
    {
      get
      {
        // Counts as attached if an Attachment element exists or a default attachment can be
        // derived. The result is cached after the first read.
        if (this._attached == null)
        {
          this._attached = false;

          // check if have attachment element
          if (this.Element.SelectSingleNode("ns:Attachment", _nsm) != null)
          {
            this._attached = true;
          }
          else
          {
            string unit;
            int frame;
            Matrix4 offset;
            if (GetDefaultAttachment(this.Component, out unit, out frame, out offset))
            {
              this._attached = true;
            }
          }
        }

        return this._attached.Value;
      }

      set
      {
        this._attached = value;
        XmlElement xel = this.Element.SelectSingleNode("ns:Attachment", _nsm) as XmlElement;
        if (value)
        {
          if (xel == null)
          {
            xel = this.CreateElement(this.Element, "Attachment");
          }
        }
        else
        {
          if (xel != null)
          {
            this.Element.RemoveChild(xel);
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the mech unit.
    /// </summary>
    public string AttachMechUnit
    {
      get
      {
        // A null cache means not yet computed. The empty string marks a computed "no unit", so the
        // lookup is not repeated.
        if (this._attachUnit == null)
        {
          this._attachUnit = string.Empty;
          XmlElement el = this.Element.SelectSingleNode("ns:Attachment", _nsm) as XmlElement;
          if (el != null)
          {
            // A missing mechUnit attribute yields an empty string.
            this._attachUnit = el.GetAttribute("mechUnit");
          }
          else
          {
            string unit;
            int frame;
            Matrix4 offset;
            if (GetDefaultAttachment(this.Component, out unit, out frame, out offset))
            {
              this._attachUnit = unit;
            }
          }
        }

        return this._attachUnit;
      }

      set
      {
        this._attachUnit = value;
        XmlElement el = this.Element.SelectSingleNode("ns:Attachment", _nsm) as XmlElement;
        if (el == null)
        {
          el = this.CreateElement(this.Element, "Attachment");
        }

        el.SetAttribute("mechUnit", value);
      }
    }

    /// <summary>
    /// Gets or sets the frame.
    /// </summary>
    public int AttachFrame
    {
      get
      {
        // -1 is the "not yet read" marker, since real frame numbers start at 0.
        if (this._attachFrame == -1)
        {
          this._attachFrame = 0;
          XmlElement el = this.Element.SelectSingleNode("ns:Attachment", _nsm) as XmlElement;
          if (el != null)
          {
            // A missing frameNumber attribute leaves frame 0.
            if (el.HasAttribute("frameNumber"))
            {
              this._attachFrame = XmlConvert.ToInt32(el.GetAttribute("frameNumber"));
            }
          }
          else
          {
            string unit;
            int frame;
            Matrix4 offset;
            if (GetDefaultAttachment(this.Component, out unit, out frame, out offset))
            {
              this._attachFrame = frame;
            }
          }
        }

        return this._attachFrame;
      }

      set
      {
        this._attachFrame = value;

        XmlElement el = this.Element.SelectSingleNode("ns:Attachment", _nsm) as XmlElement;
        if (el == null)
        {
          el = this.CreateElement(this.Element, "Attachment");
        }

        el.SetAttribute("frameNumber", value.ToString());
      }
    }

    /// <summary>
    /// Gets or sets the _attach offset.
    /// </summary>
    public Matrix4 AttachOffset
    {
      get
      {
        if (this._attachOffset == null)
        {
          // Identity is the fallback when neither an element nor a default attachment exists.
          this._attachOffset = Matrix4.Identity;
          XmlElement el = this.Element.SelectSingleNode("ns:Attachment", _nsm) as XmlElement;
          if (el != null)
          {
            // The offset is read from the Attachment element itself, which also carries mechUnit
            // and frameNumber.
            this._attachOffset = Helper.ParseMatrix(el);
          }
          else
          {
            string unit;
            int frame;
            Matrix4 offset;
            if (GetDefaultAttachment(this.Component, out unit, out frame, out offset))
            {
              this._attachOffset = offset;
            }
          }
        }

        return this._attachOffset.Value;
      }

      set
      {
        this._attachOffset = value;
        XmlElement el = this.Element.SelectSingleNode("ns:Attachment", _nsm) as XmlElement;
        if (el == null)
        {
          el = this.CreateElement(this.Element, "Attachment");
        }

        Helper.WriteMatrix(el, value);
      }
    }

    /// <summary>
    /// Gets or sets the calibration frame.
    /// </summary>
    public Matrix4 CalibrationFrame
    {
      get
      {
        if (this._calibFrame == null)
        {
          // The calibration frame has no derived default, only identity.
          this._calibFrame = Matrix4.Identity;
          XmlElement el = this.Element.SelectSingleNode("ns:CalibrationFrame", _nsm) as XmlElement;
          if (el != null)
          {
            this._calibFrame = Helper.ParseMatrix(el);
          }
        }

        return this._calibFrame.Value;
      }

      set
      {
        this._calibFrame = value;
        XmlElement el = this.Element.SelectSingleNode("ns:CalibrationFrame", _nsm) as XmlElement;
        if (el == null)
        {
          el = this.CreateElement(this.Element, "CalibrationFrame");
        }

        Helper.WriteMatrix(el, value);
      }
    }

    /// <summary>
    /// Calculates the default attachment.
    /// </summary>
    /// <param name="component">The component.</param>
    /// <param name="mechUnit">The mech unit.</param>
    /// <param name="frame">The frame.</param>
    /// <param name="offset">The offset.</param>
    /// <returns>Attachment found or not.</returns>
    private static bool GetDefaultAttachment(GraphicComponent component, out string mechUnit, out int frame, out Matrix4 offset)
    {
      // defaults
      mechUnit = string.Empty;
      frame = 0;
      offset = Matrix4.Identity;

      // A missing component has no attachment, which also ends the recursion at the top of an
      // attachment chain.
      if (component == null)
      {
        return false;
      }

      // if the part is a link of KC, return info accordingly, but only if part of the RAPID program module and if the RAPID
      // module is definitely present in the task
      if (component.Parent is Mechanism)
      {
        Mechanism mech = (Mechanism)component.Parent;
        RsTask task = mech.Task;

        // check if it's in program module. However, rsTask is momentarily not known, then skip this, and try attach by
        // other means below.
        RsIrc5Controller robCtrl = task != null ? task.Parent as RsIrc5Controller : null;
        // If the task or controller is not known yet, the link-based attachment is skipped rather
        // than failing, and station attachments are tried instead.
        if (robCtrl != null)
        {
          // find unit in the mech
          RsMechanicalUnit mechUnitFound = robCtrl.MechanicalUnits.FirstOrDefault(m => m.Mechanism == mech);
          if (mechUnitFound != null)
          {
            int parentJoint = -1;

            // component[0] is base and is attached only by name
            if ((component == mech.GraphicComponents[0]) || mech.GetParentJoint(component, out parentJoint))
            {
              // it was base or found as a parent
              mechUnit = mechUnitFound.Name;
              // Frame numbers are one-based joint positions with 0 meaning the base. The base
              // keeps parentJoint at -1 and gets frame 0; a link whose parent joint index is 2
              // gets frame 3.
              frame = parentJoint + 1;
              return true;
            }
          }
        }
      }

      // continue searching for results...
      Station containingStn = component.ContainingProject as Station;
      if (containingStn != null)
      {
        Attachment attach = containingStn.Attachments.FirstOrDefault(a => a.AttachmentChild == component);
        if (attach != null)
        {
          Matrix4 parentOffset;

          // the parent could also have got some infos from closed KC or such...
          GraphicComponent componentParent = attach.AttachmentParent as GraphicComponent;
          // Recurses up the attachment chain. A component counts as attached only if something
          // above it resolves to a mechanical unit, and the unit and frame found there are passed
          // down unchanged.
          if (GetDefaultAttachment(componentParent, out mechUnit, out frame, out parentOffset))
          {
            Matrix4 linkFrame;
            // If the parent is a mechanism link, the offset is rebuilt from the inverted link
            // frame, the parent's local matrix and the attachment offset. The result is relative
            // to the link frame rather than chained from the parent's own offset.
            if (Helper.CalcLinkFrame(componentParent, true, out linkFrame))
            {
              linkFrame.InvertRigid();
              offset = linkFrame * componentParent.Transform.Matrix * attach.Offset;
            }
            else
            {
              // Otherwise offsets accumulate along the chain: the parent's offset comes first,
              // then this attachment's offset.
              offset = parentOffset * attach.Offset;
            }

            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Builds a composite mesh taking all links in a mechanism and making a new mesh.
    /// </summary>
    /// <param name="component">The component.</param>
    /// <param name="mesh">The mesh.</param>
    /// <param name="mat">The mat.</param>
    private static void BuildCompositeMesh(GraphicComponent component, MeshPart mesh, Matrix4 mat)
    {
      // check part?
      if (component is Part)
      {
        MeshPart part = ((Part)component).Mesh.Closest(DetailLevels.Medium);
        if (part != null)
        {
          foreach (MeshBody body in part.Bodies)
          {
            // Bodies are cloned before transforming so the part's own mesh is left untouched.
            MeshBody cloned = body.Clone();
            cloned.Transform(mat);
            mesh.Bodies.Add(cloned);
          }
        }
      }

      // check links?
      if (component is IHasGraphicComponents)
      {
        foreach (GraphicComponent comp in ((IHasGraphicComponents)component).GraphicComponents)
        {
          // Each child's local matrix is multiplied onto the accumulated one, so nested links land
          // in the root's coordinate system.
          BuildCompositeMesh(comp, mesh, mat * comp.Transform.Matrix);
        }
      }
    }

    /// <summary>
    /// Adds two elements as neighbors of each other.
    /// </summary>
    /// <param name="neighbors">The neighbors.</param>
    /// <param name="i1">The index 1.</param>
    /// <param name="i2">The index 2.</param>
    private void AddNeighbors(Dictionary<int, List<string>> neighbors, int i1, int i2)
    {
      // Neighbour lists are symmetric and hold each index only once, stored as strings. Adding (1,
      // 2) gives 1 → ["2"] and 2 → ["1"].
      List<string> list = null;
      if (!neighbors.TryGetValue(i1, out list))
      {
        neighbors.Add(i1, list = new List<string>());
      }

      if (!list.Contains(i2.ToString()))
      {
        list.Add(i2.ToString());
      }

      if (!neighbors.TryGetValue(i2, out list))
      {
        neighbors.Add(i2, list = new List<string>());
      }

      if (!list.Contains(i1.ToString()))
      {
        list.Add(i1.ToString());
      }
    }
  }

  /// <summary>
  /// A strongly-typed resource class, for looking up localized strings, etc.
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  internal class Resource
  {
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resource()
    {
    }

    /// <summary>
    /// Returns the cached ResourceManager instance used by this class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        // The manager is created on first use and reused afterwards.
        if (object.ReferenceEquals(resourceMan, null))
        {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ValleTia.OnlineMonitor.Resource", typeof(Resource).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    /// <summary>
    /// Overrides the current thread's CurrentUICulture property for all
    /// resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
      get
      {
        return resourceCulture;
      }
      set
      {
        resourceCulture = value;
      }
    }

    /// <summary>
    /// Looks up a localized string similar to Collision avoidance.
    /// </summary>
    internal static string CollisionAvoidance
    {
      get
      {
        // A null culture makes the lookup use the current UI culture.
        return ResourceManager.GetString("CollisionAvoidance", resourceCulture);
      }
    }

    /// <summary>
    /// Looks up a localized string similar to Collision Avoidance library is not available.
    /// </summary>
    internal static string LibraryNotAvailable
    {
      get
      {
        return ResourceManager.GetString("LibraryNotAvailable", resourceCulture);
      }
    }

    /// <summary>
    /// Looks up a localized string similar to The controller's motors must be in "manual + full speed" mode.
    /// </summary>
    internal static string MsgRequiresManualMotorsOff
    {
      get
      {
        return ResourceManager.GetString("MsgRequiresManualMotorsOff", resourceCulture);
      }
    }

    /// <summary>
    /// Looks up a localized string similar to This controller type is currently not supported.
    /// </summary>
    internal static string NotSupportedStnController
    {
      get
      {
        return ResourceManager.GetString("NotSupportedStnController", resourceCulture);
      }
    }

    /// <summary>
    /// Looks up a localized string similar to Online Collision Monitor.
    /// </summary>
    internal static string WindowCaption
    {
      get
      {
        return ResourceManager.GetString("WindowCaption", resourceCulture);
      }
    }

    /// <summary>
    /// Looks up a localized string similar to Wrist singularity.
    /// </summary>
    internal static string WristSingularity
    {
      get
      {
        return ResourceManager.GetString("WristSingularity", resourceCulture);
      }
    }
  }
}
