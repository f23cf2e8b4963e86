namespace VideoDVR
{
    partial class MainWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.glControl = new OpenTK.GLControl();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.buttonOpen = new System.Windows.Forms.ToolStripButton();
            this.buttonStatic = new System.Windows.Forms.ToolStripButton();
            this.buttonHue = new System.Windows.Forms.ToolStripButton();
            this.buttonReference = new System.Windows.Forms.ToolStripDropDownButton();
            this.itemReferenceYDIF = new System.Windows.Forms.ToolStripMenuItem();
            this.itemReferenceYMSE = new System.Windows.Forms.ToolStripMenuItem();
            this.itemReferenceUVDIF = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonPredecessor = new System.Windows.Forms.ToolStripDropDownButton();
            this.itemPredecessorYDIF = new System.Windows.Forms.ToolStripMenuItem();
            this.itemPredecessorYMSE = new System.Windows.Forms.ToolStripMenuItem();
            this.itemPredecessorUVDIF = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonTransfer = new System.Windows.Forms.ToolStripButton();
            this.buttonGraph = new System.Windows.Forms.ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // glControl
            // 
            this.glControl.BackColor = System.Drawing.Color.Black;
            this.glControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.glControl.Location = new System.Drawing.Point(0, 25);
            this.glControl.Name = "glControl";
            this.glControl.Size = new System.Drawing.Size(640, 455);
            this.glControl.TabIndex = 0;
            this.glControl.VSync = false;
            this.glControl.Paint += new System.Windows.Forms.PaintEventHandler(this.glControl_Paint);
            this.glControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseDown);
            this.glControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseMove);
            this.glControl.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseWheel);
            this.glControl.Resize += new System.EventHandler(this.glControl_Resize);
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonOpen,
            this.buttonStatic,
            this.buttonHue,
            this.buttonReference,
            this.buttonPredecessor,
            this.buttonTransfer,
            this.buttonGraph});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(640, 25);
            this.toolStrip.TabIndex = 1;
            // 
            // buttonOpen
            // 
            this.buttonOpen.Image = global::VideoDVR.Properties.Resources.folder_arrow;
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Text = "Open folder";
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // buttonStatic
            // 
            this.buttonStatic.Enabled = false;
            this.buttonStatic.Image = global::VideoDVR.Properties.Resources.layers_stack;
            this.buttonStatic.Name = "buttonStatic";
            this.buttonStatic.Text = "Static";
            this.buttonStatic.Click += new System.EventHandler(this.buttonStatic_Click);
            // 
            // buttonHue
            // 
            this.buttonHue.Enabled = false;
            this.buttonHue.Image = global::VideoDVR.Properties.Resources.spectrum;
            this.buttonHue.Name = "buttonHue";
            this.buttonHue.Text = "Hue";
            this.buttonHue.Click += new System.EventHandler(this.buttonHue_Click);
            // 
            // buttonReference
            // 
            this.buttonReference.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.itemReferenceYDIF,
            this.itemReferenceYMSE,
            this.itemReferenceUVDIF});
            this.buttonReference.Enabled = false;
            this.buttonReference.Image = global::VideoDVR.Properties.Resources.contrast_low;
            this.buttonReference.Name = "buttonReference";
            this.buttonReference.Text = "Difference to reference";
            // 
            // itemReferenceYDIF
            // 
            this.itemReferenceYDIF.Name = "itemReferenceYDIF";
            this.itemReferenceYDIF.Tag = VideoDVR.DVRRenderer.DifferenceMetric.YDIF;
            this.itemReferenceYDIF.Text = "YDIF";
            this.itemReferenceYDIF.Click += new System.EventHandler(this.itemReference_Click);
            // 
            // itemReferenceYMSE
            // 
            this.itemReferenceYMSE.Name = "itemReferenceYMSE";
            this.itemReferenceYMSE.Tag = VideoDVR.DVRRenderer.DifferenceMetric.YMSE;
            this.itemReferenceYMSE.Text = "YMSE";
            this.itemReferenceYMSE.Click += new System.EventHandler(this.itemReference_Click);
            // 
            // itemReferenceUVDIF
            // 
            this.itemReferenceUVDIF.Name = "itemReferenceUVDIF";
            this.itemReferenceUVDIF.Tag = VideoDVR.DVRRenderer.DifferenceMetric.UVDIF;
            this.itemReferenceUVDIF.Text = "UVDIF";
            this.itemReferenceUVDIF.Click += new System.EventHandler(this.itemReference_Click);
            // 
            // buttonPredecessor
            // 
            this.buttonPredecessor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.itemPredecessorYDIF,
            this.itemPredecessorYMSE,
            this.itemPredecessorUVDIF});
            this.buttonPredecessor.Enabled = false;
            this.buttonPredecessor.Image = global::VideoDVR.Properties.Resources.layers_stack_3;
            this.buttonPredecessor.Name = "buttonPredecessor";
            this.buttonPredecessor.Text = "Difference to predecessor";
            // 
            // itemPredecessorYDIF
            // 
            this.itemPredecessorYDIF.Name = "itemPredecessorYDIF";
            this.itemPredecessorYDIF.Tag = VideoDVR.DVRRenderer.DifferenceMetric.YDIF;
            this.itemPredecessorYDIF.Text = "YDIF";
            this.itemPredecessorYDIF.Click += new System.EventHandler(this.itemPredecessor_Click);
            // 
            // itemPredecessorYMSE
            // 
            this.itemPredecessorYMSE.Name = "itemPredecessorYMSE";
            this.itemPredecessorYMSE.Tag = VideoDVR.DVRRenderer.DifferenceMetric.YMSE;
            this.itemPredecessorYMSE.Text = "YMSE";
            this.itemPredecessorYMSE.Click += new System.EventHandler(this.itemPredecessor_Click);
            // 
            // itemPredecessorUVDIF
            // 
            this.itemPredecessorUVDIF.Name = "itemPredecessorUVDIF";
            this.itemPredecessorUVDIF.Tag = VideoDVR.DVRRenderer.DifferenceMetric.UVDIF;
            this.itemPredecessorUVDIF.Text = "UVDIF";
            this.itemPredecessorUVDIF.Click += new System.EventHandler(this.itemPredecessor_Click);
            // 
            // buttonTransfer
            // 
            this.buttonTransfer.CheckOnClick = true;
            this.buttonTransfer.Enabled = false;
            this.buttonTransfer.Image = global::VideoDVR.Properties.Resources.color_pencil;
            this.buttonTransfer.Name = "buttonTransfer";
            this.buttonTransfer.Text = "Transfer function";
            this.buttonTransfer.CheckedChanged += new System.EventHandler(this.buttonTransfer_CheckedChanged);
            // 
            // buttonGraph
            // 
            this.buttonGraph.Enabled = false;
            this.buttonGraph.Image = global::VideoDVR.Properties.Resources.chart;
            this.buttonGraph.Name = "buttonGraph";
            this.buttonGraph.Text = "Graph";
            this.buttonGraph.Click += new System.EventHandler(this.buttonGraph_Click);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.glControl);
            this.Controls.Add(this.toolStrip);
            this.Name = "MainWindow";
            this.Text = "VideoDVR";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private OpenTK.GLControl glControl;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton buttonOpen;
        private System.Windows.Forms.ToolStripButton buttonStatic;
        private System.Windows.Forms.ToolStripButton buttonHue;
        private System.Windows.Forms.ToolStripDropDownButton buttonReference;
        private System.Windows.Forms.ToolStripMenuItem itemReferenceYDIF;
        private System.Windows.Forms.ToolStripMenuItem itemReferenceYMSE;
        private System.Windows.Forms.ToolStripMenuItem itemReferenceUVDIF;
        private System.Windows.Forms.ToolStripDropDownButton buttonPredecessor;
        private System.Windows.Forms.ToolStripMenuItem itemPredecessorYDIF;
        private System.Windows.Forms.ToolStripMenuItem itemPredecessorYMSE;
        private System.Windows.Forms.ToolStripMenuItem itemPredecessorUVDIF;
        private System.Windows.Forms.ToolStripButton buttonTransfer;
        private System.Windows.Forms.ToolStripButton buttonGraph;
    }
}
