/*
 * A small tool window with three trackbars for hue, hue range and maximum alpha. Each user scroll
 * refreshes that slider's label and raises SliderChanged with the slider kind and its raw integer
 * value, leaving any image work to subscribers.
 */
using System;
using System.Windows.Forms;

namespace VideoDVR
{
    public partial class HueBasedTransparencyWindow : Form
    {
        #region Construction and Destruction

        public HueBasedTransparencyWindow()
        {
            InitializeComponent();
            // The designer's label text carries no values, so without these lines the labels would
            // show no value until the first scroll.
            labelHue.Text = "Hue: " + sliderHue.Value.ToString() + "°";
            labelRange.Text = "Range: " + sliderRange.Value.ToString();
            // Alpha is shown as a fraction of 100, so the default 100 displays 1 and 45 would
            // display 0.45, while SliderChanged still carries the raw 0 to 100 value.
            labelAlpha.Text = "Max. Alpha: " + (sliderAlpha.Value / 100.0f).ToString();
        }

        #endregion
        
        #region Events

        public class SliderChangedEventArgs : EventArgs
        {
            #region Properties

            public SliderType Slider { get; private set; }
            public int Value { get; private set; }

            #endregion

            #region Constructors

            public SliderChangedEventArgs(SliderType slider, int value)
            {
                Slider = slider;
                Value = value;
            }

            #endregion
        }

        /// <summary>
        /// Raised only from the Scroll handlers, and TrackBar raises Scroll for user input only, so
        /// setting a slider's Value in code does not fire this event.
        /// </summary>
        public event EventHandler<SliderChangedEventArgs> SliderChanged;

        #endregion

        #region Enums

        public enum SliderType
        {
            Hue,
            Alpha,
            Range,
        }

        #endregion

        #region Event Handlers
        
        /// <summary>
        /// The designer limits hue to 0 to 360, range to 0 to 90 and alpha to 0 to 100.
        /// </summary>
        private void sliderHue_Scroll(object sender, EventArgs e)
        {
            labelHue.Text = "Hue: " + sliderHue.Value.ToString() + "°";
            if (SliderChanged != null)
                SliderChanged(this, new SliderChangedEventArgs(SliderType.Hue, sliderHue.Value));
        }

        private void sliderRange_Scroll(object sender, EventArgs e)
        {
            labelRange.Text = "Range: " + sliderRange.Value.ToString();
            if (SliderChanged != null)
                SliderChanged(this, new SliderChangedEventArgs(SliderType.Range, sliderRange.Value));
        }

        private void sliderAlpha_Scroll(object sender, EventArgs e)
        {
            labelAlpha.Text = "Max. Alpha: " + (sliderAlpha.Value / 100.0f).ToString();
            if (SliderChanged != null)
                SliderChanged(this, new SliderChangedEventArgs(SliderType.Alpha, sliderAlpha.Value));
        }

        #endregion
    }
}
