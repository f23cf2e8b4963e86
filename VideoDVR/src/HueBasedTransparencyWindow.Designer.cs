namespace VideoDVR
{
    partial class HueBasedTransparencyWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.sliderHue = new System.Windows.Forms.TrackBar();
            this.labelHue = new System.Windows.Forms.Label();
            this.sliderRange = new System.Windows.Forms.TrackBar();
            this.sliderAlpha = new System.Windows.Forms.TrackBar();
            this.labelRange = new System.Windows.Forms.Label();
            this.labelAlpha = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.sliderHue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sliderRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sliderAlpha)).BeginInit();
            this.SuspendLayout();
            // 
            // sliderHue
            // 
            this.sliderHue.LargeChange = 1;
            this.sliderHue.Location = new System.Drawing.Point(26, 41);
            this.sliderHue.Maximum = 360;
            this.sliderHue.Name = "sliderHue";
            this.sliderHue.Size = new System.Drawing.Size(325, 45);
            this.sliderHue.TabIndex = 0;
            this.sliderHue.TickFrequency = 10;
            this.sliderHue.Value = 180;
            this.sliderHue.Scroll += new System.EventHandler(this.sliderHue_Scroll);
            // 
            // labelHue
            // 
            this.labelHue.AutoSize = true;
            this.labelHue.Location = new System.Drawing.Point(23, 25);
            this.labelHue.Name = "labelHue";
            this.labelHue.Size = new System.Drawing.Size(30, 13);
            this.labelHue.TabIndex = 1;
            this.labelHue.Text = "Hue:";
            // 
            // sliderRange
            // 
            this.sliderRange.Location = new System.Drawing.Point(213, 116);
            this.sliderRange.Maximum = 90;
            this.sliderRange.Name = "sliderRange";
            this.sliderRange.Size = new System.Drawing.Size(105, 45);
            this.sliderRange.TabIndex = 2;
            this.sliderRange.TickFrequency = 10;
            this.sliderRange.Value = 45;
            this.sliderRange.Scroll += new System.EventHandler(this.sliderRange_Scroll);
            // 
            // sliderAlpha
            // 
            this.sliderAlpha.Location = new System.Drawing.Point(57, 116);
            this.sliderAlpha.Maximum = 100;
            this.sliderAlpha.Name = "sliderAlpha";
            this.sliderAlpha.Size = new System.Drawing.Size(105, 45);
            this.sliderAlpha.TabIndex = 3;
            this.sliderAlpha.TickFrequency = 10;
            this.sliderAlpha.Value = 100;
            this.sliderAlpha.Scroll += new System.EventHandler(this.sliderAlpha_Scroll);
            // 
            // labelRange
            // 
            this.labelRange.AutoSize = true;
            this.labelRange.Location = new System.Drawing.Point(210, 100);
            this.labelRange.Name = "labelRange";
            this.labelRange.Size = new System.Drawing.Size(42, 13);
            this.labelRange.TabIndex = 4;
            this.labelRange.Text = "Range:";
            // 
            // labelAlpha
            // 
            this.labelAlpha.AutoSize = true;
            this.labelAlpha.Location = new System.Drawing.Point(54, 100);
            this.labelAlpha.Name = "labelAlpha";
            this.labelAlpha.Size = new System.Drawing.Size(63, 13);
            this.labelAlpha.TabIndex = 5;
            this.labelAlpha.Text = "Max. Alpha:";
            // 
            // HueBasedTransparencyWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(363, 176);
            this.Controls.Add(this.labelAlpha);
            this.Controls.Add(this.labelRange);
            this.Controls.Add(this.sliderAlpha);
            this.Controls.Add(this.sliderRange);
            this.Controls.Add(this.labelHue);
            this.Controls.Add(this.sliderHue);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "HueBasedTransparencyWindow";
            this.Text = "Hue-Based Transparency";
            ((System.ComponentModel.ISupportInitialize)(this.sliderHue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sliderRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sliderAlpha)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TrackBar sliderHue;
        private System.Windows.Forms.Label labelHue;
        private System.Windows.Forms.TrackBar sliderRange;
        private System.Windows.Forms.TrackBar sliderAlpha;
        private System.Windows.Forms.Label labelRange;
        private System.Windows.Forms.Label labelAlpha;
    }
}
