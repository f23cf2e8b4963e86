/*
 * Plots one value per frame as a line on a fixed grid and lets a click pick a frame. The
 * constructor does all the layout up front: each value becomes a point whose x advances by a step
 * size and whose y is scaled so the rounded-up maximum reaches the top of the grid. The panel is
 * then sized to the grid plus a margin on every side. Painting draws the grid, the stored points
 * and a marker for the selected column, and a click stores that column, repaints and raises
 * SliceChanged.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using OpenTK;

namespace VideoDVR
{
    public partial class GraphWindow : Form
    {
        #region Private Variables

        Half[] _means = null;
        string _yCaption = "";
        string _xCaption = "";
        string _title = "";

        /// <summary>
        /// Margin in pixels on every side of the grid, which also leaves room for tick labels,
        /// captions and the title.
        /// </summary>
        int _offset;
        int _gridHeight;
        int _xStepSize;
        int _yStepSize;
        int _gridWidth;
        float _yScale;
        Point[] _pointsToDraw;
        int _selectedSlice;

        #endregion

        #region Public Properties

        public string YAxisCaption { get { return _yCaption; } set { _yCaption = value; } }
        public string XAxisCaption { get { return _xCaption; } set { _xCaption = value; } }
        public string GraphTitle { get { return _title; } set { _title = value; } }
        
        #endregion

        #region Construction and Destruction

        public GraphWindow(Half[] means)
        {
            _means = means;

            _offset = 70;
            _gridHeight = 150;
            _gridWidth = 250; 
            // This gives five bands of 150 / 5 = 30 pixels each.
            _yStepSize = _gridHeight / 5;
            // Fewer than 200 values get 2 pixels each to widen the plot, so 120 values make a
            // 240-pixel grid while 300 values make a 300-pixel grid.
            if (_means.Length < 200)
                _xStepSize = 2;
            else                
                _xStepSize = 1;
            _gridWidth = _means.Length * _xStepSize;
            _selectedSlice = 0;

            _pointsToDraw = new Point[_means.Length];

            // means must be non-null and non-empty, because Max throws on an empty array.
            Half max = _means.Max();
            // Rounds the maximum up to two decimals so the top gridline is a round value: 0.4231
            // becomes 0.43, and with the 150-pixel grid _yScale is then about 348.8 pixels per
            // unit. All-zero values get a top of 0.01, so that the scale stays finite.
            float nmax = Math.Max((float)Math.Ceiling((float)max * 100.0f) / 100, 0.01f);
            _yScale = _gridHeight / nmax;
            int x = _offset;
            for (int i = 0; i < _means.Length; i++)
            {
                // Adding 0.5 before Floor rounds to the nearest pixel, and the next line flips it
                // because screen y grows downward. A value of 0.43 gives y = 150 and lands on the
                // top gridline at 70.
                int y = (int)Math.Floor((float)_means[i] * _yScale + 0.5);
                int ny = _gridHeight + _offset - y;
                _pointsToDraw[i] = new Point(x, ny);
                x += _xStepSize;
            }

            InitializeComponent();
            // This must come after InitializeComponent, which creates panelGraph and gives it its
            // designer size.
            panelGraph.Height = _gridHeight + 2 * _offset;
            panelGraph.Width = _gridWidth + 2 * _offset;
            this.Width = panelGraph.Width;
            this.Height = panelGraph.Height + 30;
        }

        #endregion
        
        #region Events

        public class GraphEventArgs : EventArgs
        {
            public int SliceNumber { get; private set; }

            public GraphEventArgs(int sliceNumber)
            {
                SliceNumber = sliceNumber;
            }
        }

        public event EventHandler<GraphEventArgs> SliceChanged;

        #endregion
        #region Event Handlers

        private void panelGraph_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (_means == null)
            {
                MessageBox.Show(this, @"Error", "Nothing to draw.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                g.Clear(this.BackColor);
            }
            else
            {
                Pen gridPen = new Pen(Color.Gray, 1.0f);
                gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                Pen axisPen = new Pen(Color.Black, 1.0f);
                Font font = new Font("Microsoft Sans Serif", 9.0f, FontStyle.Regular);
                Font smallFont = new Font("Microsoft Sans Serif", 7.0f, FontStyle.Regular);
                Font titleFont = new Font("Microsoft Sans Serif", 10.0f, FontStyle.Bold);
                Brush brush = new SolidBrush(Color.Black);

                // Walks the grid from top (70) to bottom (220) in 30-pixel steps. The top and
                // bottom lines are drawn solid, the inner ones dashed, and each gets a 5-pixel
                // tick to its left.
                for (int y = _offset; y <= _offset + _gridHeight; y += _yStepSize)
                {
                    if (y == _offset || y == _offset + _gridHeight)
                        g.DrawLine(axisPen, new Point(_offset, y), new Point(_gridWidth + _offset, y));
                    else
                        g.DrawLine(gridPen, new Point(_offset, y), new Point(_gridWidth + _offset, y));
                    g.DrawLine(axisPen, new Point(_offset - 5, y), new Point(_offset, y));
                    if (y == _offset + _gridHeight)
                        g.DrawString("0", smallFont, brush, new Point(_offset - 13, y));
                    else
                        g.DrawString(String.Format("{0:f}",(_offset+_gridHeight-y)/_yScale), smallFont, brush, new Point(_offset - 28, y - 5));
                }
                g.DrawLine(axisPen, new Point(_offset, _offset), new Point(_offset, _offset + _gridHeight));
                g.DrawLine(axisPen, new Point(_offset + _gridWidth, _offset), new Point(_offset + _gridWidth, _offset + _gridHeight));

                // A line needs two points, so a single frame's value is left out.
                if (_pointsToDraw.Length > 1)
                    g.DrawLines(axisPen, _pointsToDraw);
                
                // Slice 0 also stands for no selection, so a click in the first column draws no
                // marker.
                if (_selectedSlice > 0)
                {
                    Pen selectPen = new Pen(Color.Red, 1.0f);
                    g.DrawLine(selectPen, new Point(_offset + _selectedSlice * _xStepSize, _offset), new
                           Point(_offset + _selectedSlice * _xStepSize, _offset + _gridHeight));
                    selectPen.Dispose();
                }
                
                // Ticks are placed by pixel offset, every 4 pixels with step 2 and every 10 with
                // step 1. Only multiples of 10 get a long tick and a frame label x / _xStepSize,
                // so with step 2 the labels read 0, 10, 20.
                int xFinish = _xStepSize > 1? _means.Length * _xStepSize : _means.Length;
                int iStep =  _xStepSize > 1 ? 2 * _xStepSize : 10;
                for (int x = 0; x <= xFinish; x += iStep)
                {
                    if (x % 10 == 0)
                    {
                        g.DrawLine(axisPen, new Point(_offset + x, _offset + _gridHeight - 2), new Point(_offset + x, _offset + _gridHeight + 7));
                        g.DrawString((x / _xStepSize).ToString(), smallFont, brush, new Point(_offset + x - 5, _offset + _gridHeight + 10));
                    }
                    else
                        g.DrawLine(axisPen, new Point(_offset + x, _offset + _gridHeight - 2), new Point(_offset + x, _offset + _gridHeight + 3));
                }
                // Captions are roughly centred by moving them left 3 pixels per character. The y
                // caption runs vertically 10 pixels from the left edge, and the title sits a third
                // of the way down the top margin.
                g.DrawString(XAxisCaption, font, brush, new Point(_offset + _gridWidth / 2 - XAxisCaption.Length*3, _gridHeight + _offset + 30));
                StringFormat drawFormat = new StringFormat(StringFormatFlags.DirectionVertical);
                g.DrawString(YAxisCaption, font, brush, new Point(10, _offset + _gridHeight / 2 - YAxisCaption.Length * 3), drawFormat);
                g.DrawString(GraphTitle, titleFont, brush, new Point(_offset + _gridWidth / 2 - GraphTitle.Length * 3, _offset / 3));
                gridPen.Dispose(); axisPen.Dispose(); brush.Dispose(); drawFormat.Dispose();
                font.Dispose(); smallFont.Dispose(); titleFont.Dispose();
            }
        }

        private void panelGraph_MouseClick(object sender, MouseEventArgs e)
        {
            Rectangle rect = new Rectangle(_offset, _offset, _gridWidth, _gridHeight);
            if (rect.Contains(e.X, e.Y))
            {
                // Converts the pixel to a zero-based column: with step 2, a click at x = 111 gives
                // (111 - 70) / 2 = 20. The event carries 21, a one-based slice number, so 0 can
                // mean a click outside the grid.
                int x = (e.X - _offset) / _xStepSize;
                _selectedSlice = x;
                // Refresh repaints the form and its panel at once, so the marker has moved before
                // subscribers run.
                this.Refresh();
                if (SliceChanged != null)
                    SliceChanged(this, new GraphEventArgs(x + 1));
            }
            else
            {
                // A click outside the grid clears the marker and raises SliceChanged with 0.
                _selectedSlice = 0;
                this.Refresh();
                if (SliceChanged != null)
                    SliceChanged(this, new GraphEventArgs(0));
            }
        }

        #endregion
    }
}
