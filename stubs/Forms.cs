// Stand-in for the host's 3D graphics view and its input controls. The view is no renderer: it
// records what is drawn and paints it as text lines, one per mechanism under RootObject (name,
// position, joint values, highlighted links) and one per visible temporary graphic (kind,
// position, size, colour, text). Its buttons are real buttons that run their command.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public class TemporaryGraphic
    {
        private readonly TemporaryGraphicCollection _owner;
        private Matrix4 _matrix;

        internal TemporaryGraphic(TemporaryGraphicCollection owner, string kind, Matrix4 matrix, string detail, Color color)
        {
            _owner = owner;
            Kind = kind;
            _matrix = matrix;
            Detail = detail;
            Color = color;
        }

        public string Kind { get; }
        public string Detail { get; }
        public Color Color { get; }
        public bool Visible { get; set; } = true;
        public bool Topmost { get; set; }
        public Color? HighlightColor { get; private set; }

        public Matrix4 Matrix
        {
            get { return _matrix; }
            set { _matrix = value; }
        }

        public void Highlight(bool highlight, Color color) { HighlightColor = highlight ? color : (Color?)null; }

        public void Delete() { _owner.Items.Remove(this); }

        public override string ToString()
        {
            return Kind + " at " + _matrix.Translation + " " + Detail + " " + Color.Name + (HighlightColor.HasValue ? " highlighted " + HighlightColor.Value.Name : "");
        }
    }

    public class TemporaryGraphicCollection
    {
        public List<TemporaryGraphic> Items { get; } = new List<TemporaryGraphic>();

        private TemporaryGraphic Add(string kind, Matrix4 matrix, string detail, Color color)
        {
            var graphic = new TemporaryGraphic(this, kind, matrix, detail, color);
            Items.Add(graphic);
            return graphic;
        }

        private static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        public TemporaryGraphic DrawBox(Matrix4 matrix, Vector3 size, Color color) => Add("Box", matrix, "size " + size, color);

        public TemporaryGraphic DrawCone(Matrix4 matrix, double radius, double height, Color color) => Add("Cone", matrix, "axis " + new Vector3(matrix.z) + " radius " + F(radius) + " height " + F(height), color);

        public TemporaryGraphic DrawMesh(Matrix4 matrix, MeshPart mesh)
        {
            var faces = mesh.Bodies.SelectMany(b => b.Faces).ToList();
            return Add("Mesh", matrix, "vertices " + faces.Sum(f => f.Vertices.Count), faces.FirstOrDefault()?.Material?.Color ?? Color.Gray);
        }

        /// <summary>
        /// This stub ignores the width and only records the line; RobotStudio draws it with that
        /// width.
        /// </summary>
        public TemporaryGraphic DrawLine(Vector3 from, Vector3 to, double width, Color color) => Add("Line", new Matrix4(from), "to " + to, color);

        public TemporaryGraphic DrawText(Vector3 position, string text) => Add("Text", new Matrix4(position), "\"" + text + "\"", Color.Black);

        public TemporaryGraphic DrawSurfaceRectangle(Matrix4 matrix, double width, double height, Color color) => Add("Rectangle", matrix, "normal " + new Vector3(matrix.z) + " size " + F(width) + " x " + F(height), color);
    }

    public class GraphicView
    {
        private static int _next;

        public int ViewID { get; } = ++_next;
    }

    public class GraphicButtonCollection
    {
        private readonly GraphicControl _control;
        private readonly List<Button> _buttons = new List<Button>();

        internal GraphicButtonCollection(GraphicControl control) { _control = control; }

        internal IEnumerable<Button> Buttons => _buttons;

        public Button Add(string id, int x, int y, Bitmap image)
        {
            var button = new Button { Name = id, Text = id, Width = TextRenderer.MeasureText("[x] " + id, _control.Font).Width + 16 };
            button.Location = new Point(_buttons.Count == 0 ? x : _buttons[_buttons.Count - 1].Right + 4, y);
            button.Click += (s, e) => CommandBarButton.FromID(id)?.Execute();
            _buttons.Add(button);
            _control.Controls.Add(button);
            return button;
        }

        public void Clear()
        {
            foreach (Button button in _buttons)
            {
                _control.Controls.Remove(button);
                button.Dispose();
            }
            _buttons.Clear();
        }
    }

    public class GraphicControl : Control
    {
        private readonly GraphicView _view = new GraphicView();
        private readonly Timer _timer = new Timer { Interval = 250 };

        public GraphicControl()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            Font = new Font(FontFamily.GenericMonospace, 9);
            TemporaryGraphics = new TemporaryGraphicCollection();
            Buttons = new GraphicButtonCollection(this);
            _timer.Tick += (s, e) => { UpdateButtons(); Invalidate(); };
            _timer.Start();
        }

        public TemporaryGraphicCollection TemporaryGraphics { get; }

        public GraphicButtonCollection Buttons { get; }

        public ProjectObject RootObject { get; set; }

        /// <summary>
        /// These flags are only stored here, and the text view ignores them; in RobotStudio they
        /// turn the floor, the grid and the user coordinate frame on and off in the 3D view.
        /// </summary>
        public bool ShowButtons { get; set; }
        public bool ShowFloor { get; set; }
        public bool ShowUCSGrid { get; set; }
        public bool ShowUCSFrame { get; set; }

        /// <summary>
        /// Does nothing in this stub; in RobotStudio it applies the user's graphics options to the
        /// view.
        /// </summary>
        public void LoadOptions(bool resetView = false) { }

        /// <summary>
        /// Only repaints in this stub; in RobotStudio it moves the camera so that every object fits
        /// in the view with the given margin.
        /// </summary>
        public void ViewAll(float margin) { Invalidate(); }

        public GraphicView GetView() => _view;

        /// <summary>Shows each button's command state: enabled, and [x] when checked.</summary>
        private void UpdateButtons()
        {
            foreach (Button button in Buttons.Buttons)
            {
                UpdateCommandUIEventArgs state = CommandBarButton.FromID(button.Name)?.QueryUpdate();
                button.Visible = ShowButtons;
                button.Enabled = state != null && state.Enabled;
                button.Text = (state != null && state.Checked ? "[x] " : "") + button.Name;
            }
        }

        /// <summary>The text lines this view paints.</summary>
        public string[] GetViewText()
        {
            var lines = new List<string>();
            IEnumerable<GraphicComponent> components = RootObject is Mechanism rootMech ? new[] { rootMech }
                : (RootObject as IHasGraphicComponents)?.GraphicComponents ?? Enumerable.Empty<GraphicComponent>();
            foreach (Mechanism mech in components.OfType<Mechanism>())
            {
                JointType[] types = mech.GetJointTypes();
                double[] values = mech.GetJointValues();
                lines.Add("Mechanism " + mech.Name + " at " + mech.Transform.GlobalMatrix.Translation + " joints [" +
                    string.Join(", ", values.Select((v, i) => (types[i] == JointType.Linear ? v * 1000 : Globals.RadToDeg(v)).ToString("0.##", CultureInfo.InvariantCulture))) + "]");
                foreach (GraphicComponent link in mech.GraphicComponents)
                    if (link.Gfx.Highlights.TryGetValue(_view.ViewID, out Color color))
                        lines.Add("  link " + link.Name + " highlighted " + color.Name);
            }
            lines.AddRange(TemporaryGraphics.Items.Where(g => g.Visible).Select(g => g.ToString()));
            return lines.ToArray();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float y = 50;
            foreach (string line in GetViewText())
            {
                e.Graphics.DrawString(line, Font, Brushes.Black, 4, y);
                y += Font.Height;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A text box showing an SI value in its display unit.</summary>
    public class NumericTextBox : UserControl
    {
        private readonly Label _label = new Label { Dock = DockStyle.Left, AutoSize = true };
        private readonly TextBox _box = new TextBox { Dock = DockStyle.Fill };
        private double _value;

        public NumericTextBox()
        {
            Controls.Add(_box);
            Controls.Add(_label);
            Height = 22;
            _box.Leave += (s, e) => OnTextEdited();
        }

        public event EventHandler ValueChanged;

        public ErrorProvider ErrorProviderControl { get; set; }
        public string ExpressionErrorString { get; set; }
        public string LabelText { get { return _label.Text; } set { _label.Text = value; } }
        public double MaxValue { get; set; } = double.MaxValue;
        public string MaxValueErrorString { get; set; }
        public double MinValue { get; set; } = double.MinValue;
        public string MinValueErrorString { get; set; }
        public BuiltinQuantity Quantity { get; set; }
        public bool ReadOnly { get { return _box.ReadOnly; } set { _box.ReadOnly = value; } }
        public bool ShowLabel { get { return _label.Visible; } set { _label.Visible = value; } }
        public double StepSize { get; set; }
        public bool UserEdited { get; set; }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _box.Text = (value * DisplayFactor(Quantity)).ToString("0.###", CultureInfo.InvariantCulture);
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Takes the typed text as a new value in display units.</summary>
        public void OnTextEdited()
        {
            // Only a plain invariant-culture number is accepted here, and an out-of-range value is
            // clamped without a message, so the error strings and ErrorProviderControl are never
            // used; RobotStudio's box reports such input through its error provider.
            if (double.TryParse(_box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
            {
                UserEdited = true;
                Value = System.Math.Max(MinValue, System.Math.Min(MaxValue, v / DisplayFactor(Quantity)));
            }
        }

        /// <summary>
        /// Fixed to millimetres and degrees here, whereas RobotStudio's control converts with the
        /// active units from the user's options.
        /// </summary>
        internal static double DisplayFactor(BuiltinQuantity quantity) => quantity == BuiltinQuantity.Length ? 1000 : quantity == BuiltinQuantity.Angle ? 180 / System.Math.PI : 1;
    }

    /// <summary>Three text boxes for a position, shown in the display unit.</summary>
    public class PositionControl : UserControl
    {
        private readonly NumericTextBox[] _boxes = new NumericTextBox[3];
        private readonly Label _label = new Label { Dock = DockStyle.Top, AutoSize = true };

        public PositionControl()
        {
            for (int i = 2; i >= 0; i--)
            {
                _boxes[i] = new NumericTextBox { Dock = DockStyle.Left, Width = 60, Quantity = BuiltinQuantity.Length, LabelText = "xyz".Substring(i, 1) };
                _boxes[i].ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
                Controls.Add(_boxes[i]);
            }
            Controls.Add(_label);
        }

        public event EventHandler ValueChanged;

        public ErrorProvider ErrorProviderControl { get; set; }
        public string ExpressionErrorString { get; set; }
        public BuiltinQuantity LabelQuantity { get; set; }
        public string LabelText { get { return _label.Text; } set { _label.Text = value; } }
        public string MaxValueErrorString { get; set; }
        public string MinValueErrorString { get; set; }
        /// <summary>
        /// This stub only stores these settings and always shows three editable boxes side by side;
        /// in RobotStudio they set the box count, editing and layout.
        /// </summary>
        public int NumTextBoxes { get; set; } = 3;
        public bool ReadOnly { get; set; }
        public object RefCoordSys { get; set; }
        public bool ShowLabel { get { return _label.Visible; } set { _label.Visible = value; } }
        public bool VerticalLayout { get; set; }

        public Vector3 Value
        {
            get { return new Vector3(_boxes[0].Value, _boxes[1].Value, _boxes[2].Value); }
            set { _boxes[0].Value = value.x; _boxes[1].Value = value.y; _boxes[2].Value = value.z; }
        }
    }
}
