namespace ValleTia.OnlineMonitor
{
  partial class CAHandCfg
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.checkBoxHand = new System.Windows.Forms.CheckBox();
      this.checkBoxFingers = new System.Windows.Forms.CheckBox();
      this.groupBoxFingers = new System.Windows.Forms.GroupBox();
      this.radioButton1 = new System.Windows.Forms.RadioButton();
      this.panelGfx = new System.Windows.Forms.Panel();
      this.panelUserDef = new System.Windows.Forms.Panel();
      this.numericTextBoxH = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.panel4 = new System.Windows.Forms.Panel();
      this.numericTextBoxW = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.panel3 = new System.Windows.Forms.Panel();
      this.numericTextBoxL = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
      this.panel2 = new System.Windows.Forms.Panel();
      this.positionControl1 = new ABB.Robotics.RobotStudio.Stations.Forms.PositionControl();
      this.radioButtonUserDefined = new System.Windows.Forms.RadioButton();
      this.radioButtonDefault = new System.Windows.Forms.RadioButton();
      this.radioButtonLeft = new System.Windows.Forms.RadioButton();
      this.radioButtonRight = new System.Windows.Forms.RadioButton();
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.label1 = new System.Windows.Forms.Label();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.groupBoxFingers.SuspendLayout();
      this.panelUserDef.SuspendLayout();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // checkBoxHand
      // 
      this.checkBoxHand.AutoSize = true;
      this.checkBoxHand.Location = new System.Drawing.Point(21, 39);
      this.checkBoxHand.Name = "checkBoxHand";
      this.checkBoxHand.Size = new System.Drawing.Size(122, 17);
      this.checkBoxHand.TabIndex = 0;
      this.checkBoxHand.Text = "Include gripper base";
      this.checkBoxHand.UseVisualStyleBackColor = true;
      // 
      // checkBoxFingers
      // 
      this.checkBoxFingers.AutoSize = true;
      this.checkBoxFingers.Location = new System.Drawing.Point(21, 62);
      this.checkBoxFingers.Name = "checkBoxFingers";
      this.checkBoxFingers.Size = new System.Drawing.Size(130, 17);
      this.checkBoxFingers.TabIndex = 1;
      this.checkBoxFingers.Text = "Include gripper fingers";
      this.checkBoxFingers.UseVisualStyleBackColor = true;
      this.checkBoxFingers.CheckedChanged += new System.EventHandler(this.checkBoxFingers_CheckedChanged);
      // 
      // groupBoxFingers
      // 
      this.groupBoxFingers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxFingers.Controls.Add(this.radioButton1);
      this.groupBoxFingers.Controls.Add(this.panelGfx);
      this.groupBoxFingers.Controls.Add(this.panelUserDef);
      this.groupBoxFingers.Controls.Add(this.radioButtonUserDefined);
      this.groupBoxFingers.Controls.Add(this.radioButtonDefault);
      this.groupBoxFingers.Enabled = false;
      this.groupBoxFingers.Location = new System.Drawing.Point(13, 63);
      this.groupBoxFingers.Name = "groupBoxFingers";
      this.groupBoxFingers.Size = new System.Drawing.Size(514, 323);
      this.groupBoxFingers.TabIndex = 2;
      this.groupBoxFingers.TabStop = false;
      // 
      // radioButton1
      // 
      this.radioButton1.AutoSize = true;
      this.radioButton1.Enabled = false;
      this.radioButton1.Location = new System.Drawing.Point(14, 239);
      this.radioButton1.Name = "radioButton1";
      this.radioButton1.Size = new System.Drawing.Size(149, 17);
      this.radioButton1.TabIndex = 4;
      this.radioButton1.TabStop = true;
      this.radioButton1.Text = "TODO: Custom geometry?";
      this.radioButton1.UseVisualStyleBackColor = true;
      this.radioButton1.Visible = false;
      // 
      // panelGfx
      // 
      this.panelGfx.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelGfx.Location = new System.Drawing.Point(220, 19);
      this.panelGfx.Name = "panelGfx";
      this.panelGfx.Size = new System.Drawing.Size(284, 294);
      this.panelGfx.TabIndex = 3;
      // 
      // panelUserDef
      // 
      this.panelUserDef.Controls.Add(this.numericTextBoxH);
      this.panelUserDef.Controls.Add(this.panel4);
      this.panelUserDef.Controls.Add(this.numericTextBoxW);
      this.panelUserDef.Controls.Add(this.panel3);
      this.panelUserDef.Controls.Add(this.numericTextBoxL);
      this.panelUserDef.Controls.Add(this.panel2);
      this.panelUserDef.Controls.Add(this.positionControl1);
      this.panelUserDef.Enabled = false;
      this.panelUserDef.Location = new System.Drawing.Point(14, 71);
      this.panelUserDef.Name = "panelUserDef";
      this.panelUserDef.Size = new System.Drawing.Size(196, 162);
      this.panelUserDef.TabIndex = 2;
      // 
      // numericTextBoxH
      // 
      this.numericTextBoxH.Dock = System.Windows.Forms.DockStyle.Top;
      this.numericTextBoxH.ErrorProviderControl = null;
      this.numericTextBoxH.ExpressionErrorString = "Bad Expression";
      this.numericTextBoxH.LabelText = "Height";
      this.numericTextBoxH.Location = new System.Drawing.Point(0, 126);
      this.numericTextBoxH.MaxValue = 1000000000D;
      this.numericTextBoxH.MaxValueErrorString = "Value exceeds maximum";
      this.numericTextBoxH.MinValue = 0.001D;
      this.numericTextBoxH.MinValueErrorString = "Value is below minimum";
      this.numericTextBoxH.Name = "numericTextBoxH";
      this.numericTextBoxH.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
      this.numericTextBoxH.ReadOnly = false;
      this.numericTextBoxH.ShowLabel = true;
      this.numericTextBoxH.Size = new System.Drawing.Size(196, 34);
      this.numericTextBoxH.StepSize = 1D;
      this.numericTextBoxH.TabIndex = 6;
      this.numericTextBoxH.Text = "numericTextBox3";
      this.numericTextBoxH.UserEdited = false;
      this.numericTextBoxH.Value = 0D;
      this.numericTextBoxH.ValueChanged += new System.EventHandler(this.numericTextBoxLWH_ValueChanged);
      // 
      // panel4
      // 
      this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel4.Location = new System.Drawing.Point(0, 118);
      this.panel4.Name = "panel4";
      this.panel4.Size = new System.Drawing.Size(196, 8);
      this.panel4.TabIndex = 5;
      // 
      // numericTextBoxW
      // 
      this.numericTextBoxW.Dock = System.Windows.Forms.DockStyle.Top;
      this.numericTextBoxW.ErrorProviderControl = null;
      this.numericTextBoxW.ExpressionErrorString = "Bad Expression";
      this.numericTextBoxW.LabelText = "Width";
      this.numericTextBoxW.Location = new System.Drawing.Point(0, 84);
      this.numericTextBoxW.MaxValue = 1000000000D;
      this.numericTextBoxW.MaxValueErrorString = "Value exceeds maximum";
      this.numericTextBoxW.MinValue = 0.001D;
      this.numericTextBoxW.MinValueErrorString = "Value is below minimum";
      this.numericTextBoxW.Name = "numericTextBoxW";
      this.numericTextBoxW.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
      this.numericTextBoxW.ReadOnly = false;
      this.numericTextBoxW.ShowLabel = true;
      this.numericTextBoxW.Size = new System.Drawing.Size(196, 34);
      this.numericTextBoxW.StepSize = 1D;
      this.numericTextBoxW.TabIndex = 4;
      this.numericTextBoxW.Text = "numericTextBoxW";
      this.numericTextBoxW.UserEdited = false;
      this.numericTextBoxW.Value = 0D;
      this.numericTextBoxW.ValueChanged += new System.EventHandler(this.numericTextBoxLWH_ValueChanged);
      // 
      // panel3
      // 
      this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel3.Location = new System.Drawing.Point(0, 76);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(196, 8);
      this.panel3.TabIndex = 3;
      // 
      // numericTextBoxL
      // 
      this.numericTextBoxL.Dock = System.Windows.Forms.DockStyle.Top;
      this.numericTextBoxL.ErrorProviderControl = null;
      this.numericTextBoxL.ExpressionErrorString = "Bad Expression";
      this.numericTextBoxL.LabelText = "Length";
      this.numericTextBoxL.Location = new System.Drawing.Point(0, 42);
      this.numericTextBoxL.MaxValue = 1000000000D;
      this.numericTextBoxL.MaxValueErrorString = "Value exceeds maximum";
      this.numericTextBoxL.MinValue = 0.001D;
      this.numericTextBoxL.MinValueErrorString = "Value is below minimum";
      this.numericTextBoxL.Name = "numericTextBoxL";
      this.numericTextBoxL.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
      this.numericTextBoxL.ReadOnly = false;
      this.numericTextBoxL.ShowLabel = true;
      this.numericTextBoxL.Size = new System.Drawing.Size(196, 34);
      this.numericTextBoxL.StepSize = 1D;
      this.numericTextBoxL.TabIndex = 2;
      this.numericTextBoxL.Text = "numericTextBox1";
      this.numericTextBoxL.UserEdited = false;
      this.numericTextBoxL.Value = 0D;
      this.numericTextBoxL.ValueChanged += new System.EventHandler(this.numericTextBoxLWH_ValueChanged);
      // 
      // panel2
      // 
      this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel2.Location = new System.Drawing.Point(0, 34);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(196, 8);
      this.panel2.TabIndex = 1;
      // 
      // positionControl1
      // 
      this.positionControl1.Dock = System.Windows.Forms.DockStyle.Top;
      this.positionControl1.ErrorProviderControl = null;
      this.positionControl1.ExpressionErrorString = "Bad Expression";
      this.positionControl1.LabelQuantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
      this.positionControl1.LabelText = "Corner point";
      this.positionControl1.Location = new System.Drawing.Point(0, 0);
      this.positionControl1.MaxValueErrorString = "Value exceeds maximum";
      this.positionControl1.MinValueErrorString = "Value is below minimum";
      this.positionControl1.Name = "positionControl1";
      this.positionControl1.NumTextBoxes = 3;
      this.positionControl1.ReadOnly = false;
      this.positionControl1.RefCoordSys = null;
      this.positionControl1.ShowLabel = true;
      this.positionControl1.Size = new System.Drawing.Size(196, 34);
      this.positionControl1.TabIndex = 0;
      this.positionControl1.Text = "positionControl1";
      this.positionControl1.VerticalLayout = false;
      this.positionControl1.ValueChanged += new System.EventHandler(this.positionControl1_ValueChanged);
      // 
      // radioButtonUserDefined
      // 
      this.radioButtonUserDefined.AutoSize = true;
      this.radioButtonUserDefined.Location = new System.Drawing.Point(14, 47);
      this.radioButtonUserDefined.Name = "radioButtonUserDefined";
      this.radioButtonUserDefined.Size = new System.Drawing.Size(88, 17);
      this.radioButtonUserDefined.TabIndex = 1;
      this.radioButtonUserDefined.TabStop = true;
      this.radioButtonUserDefined.Text = "User defined:";
      this.radioButtonUserDefined.UseVisualStyleBackColor = true;
      this.radioButtonUserDefined.CheckedChanged += new System.EventHandler(this.radioButtonUserDefined_CheckedChanged);
      // 
      // radioButtonDefault
      // 
      this.radioButtonDefault.AutoSize = true;
      this.radioButtonDefault.Location = new System.Drawing.Point(14, 23);
      this.radioButtonDefault.Name = "radioButtonDefault";
      this.radioButtonDefault.Size = new System.Drawing.Size(105, 17);
      this.radioButtonDefault.TabIndex = 0;
      this.radioButtonDefault.TabStop = true;
      this.radioButtonDefault.Text = "Default geometry";
      this.radioButtonDefault.UseVisualStyleBackColor = true;
      this.radioButtonDefault.CheckedChanged += new System.EventHandler(this.radioButtonDefault_CheckedChanged);
      // 
      // radioButtonLeft
      // 
      this.radioButtonLeft.AutoSize = true;
      this.radioButtonLeft.Location = new System.Drawing.Point(72, 3);
      this.radioButtonLeft.Name = "radioButtonLeft";
      this.radioButtonLeft.Size = new System.Drawing.Size(63, 17);
      this.radioButtonLeft.TabIndex = 3;
      this.radioButtonLeft.TabStop = true;
      this.radioButtonLeft.Text = "Left arm";
      this.radioButtonLeft.UseVisualStyleBackColor = true;
      this.radioButtonLeft.CheckedChanged += new System.EventHandler(this.radioButtonLeft_CheckedChanged);
      // 
      // radioButtonRight
      // 
      this.radioButtonRight.AutoSize = true;
      this.radioButtonRight.Location = new System.Drawing.Point(141, 3);
      this.radioButtonRight.Name = "radioButtonRight";
      this.radioButtonRight.Size = new System.Drawing.Size(70, 17);
      this.radioButtonRight.TabIndex = 4;
      this.radioButtonRight.TabStop = true;
      this.radioButtonRight.Text = "Right arm";
      this.radioButtonRight.UseVisualStyleBackColor = true;
      this.radioButtonRight.CheckedChanged += new System.EventHandler(this.radioButtonRight_CheckedChanged);
      // 
      // flowLayoutPanel1
      // 
      this.flowLayoutPanel1.AutoSize = true;
      this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.flowLayoutPanel1.Controls.Add(this.label1);
      this.flowLayoutPanel1.Controls.Add(this.radioButtonLeft);
      this.flowLayoutPanel1.Controls.Add(this.radioButtonRight);
      this.flowLayoutPanel1.Location = new System.Drawing.Point(13, 7);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      this.flowLayoutPanel1.Size = new System.Drawing.Size(214, 23);
      this.flowLayoutPanel1.TabIndex = 5;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(3, 0);
      this.label1.Name = "label1";
      this.label1.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
      this.label1.Size = new System.Drawing.Size(63, 17);
      this.label1.TabIndex = 0;
      this.label1.Text = "Settings for:";
      // 
      // timer1
      // 
      this.timer1.Interval = 500;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // CAHandCfg
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.flowLayoutPanel1);
      this.Controls.Add(this.checkBoxFingers);
      this.Controls.Add(this.groupBoxFingers);
      this.Controls.Add(this.checkBoxHand);
      this.Name = "CAHandCfg";
      this.Size = new System.Drawing.Size(538, 397);
      this.groupBoxFingers.ResumeLayout(false);
      this.groupBoxFingers.PerformLayout();
      this.panelUserDef.ResumeLayout(false);
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.CheckBox checkBoxHand;
    private System.Windows.Forms.CheckBox checkBoxFingers;
    private System.Windows.Forms.GroupBox groupBoxFingers;
    private System.Windows.Forms.RadioButton radioButtonUserDefined;
    private System.Windows.Forms.RadioButton radioButtonDefault;
    private System.Windows.Forms.Panel panelGfx;
    private System.Windows.Forms.Panel panelUserDef;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBoxH;
    private System.Windows.Forms.Panel panel4;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBoxW;
    private System.Windows.Forms.Panel panel3;
    private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBoxL;
    private System.Windows.Forms.Panel panel2;
    private ABB.Robotics.RobotStudio.Stations.Forms.PositionControl positionControl1;
    private System.Windows.Forms.RadioButton radioButtonLeft;
    private System.Windows.Forms.RadioButton radioButtonRight;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Timer timer1;
    private System.Windows.Forms.RadioButton radioButton1;
  }
}
