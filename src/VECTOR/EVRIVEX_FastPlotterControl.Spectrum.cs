/*
 * Draws a frequency plot inside a WinForms control. Lines are written straight into a byte buffer,
 * and GDI+ fills and text are then laid on top. Each Paint runs InitGrid and then DrawData.
 * InitGrid rebuilds the background, grid and left-axis labels into rgbGridValues, and caches the
 * scale factors that CalculatePoint uses, but only while SetGrid is raised. DrawData copies that
 * snapshot into rgbValues, rasterizes the reference, main, MH and Xdata2 traces plus markers and
 * indicator lines through ClipAndDrawLine and DrawLine1, blits the buffer through b_data1, and
 * then draws rectangles and strings. Resize, RedrawGrid and RedrawBG only raise flags, so new
 * sizes, ranges and grid colours appear at the next paint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;


namespace VECTOR
{
    public partial class EVRIVEX_FastPlotterControl : UserControl
    {
        /// <summary>
        /// Mode stores one of these values; DrawData draws line traces on the frequency grid and
        /// DrawDataConstellation draws one star per point.
        /// </summary>
        public enum PlotMode
        {
            Spectrum,
            Constellation,
        };

        public EVRIVEX_FastPlotterControl()
        {
            InitializeComponent();

            // set double buffering to improve performance
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor  | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Pads both marker string lists to eight entries and sets every MkIdxVector slot to
            // -1, the value DrawMkLabel treats as no marker. The loop count matches the
            // eight-element MkIdxVector; a larger count would run past its end.
            for (int i = 0; i < 8; i++)
            {
                MKStringListMeas1.Add("");
                MKStringListMeas2.Add("");
                MkIdxVector[i] = -1;
            }

            // The first paint must build the grid, because DrawData copies rgbGridValues and uses
            // b_data1 and bmpData1, which only InitGrid creates.
            SetGrid = true;
        }

        /// <summary>
        /// Added to every Xdata1 value in the main trace loop and the fill-under path; DrawMk and
        /// the other traces map their x values without it.
        /// </summary>
        public double Xoffset;
        #region public properties

        [Category("Axis")]
        public int DivX
        {
            get
            {
                return this.divX;
            }
            set
            {
                this.divX = value;
            }
        }

        /// <summary>
        /// Number of horizontal grid intervals: InitGrid and DrawLabels both walk DivY + 1 levels
        /// from YStart at the bottom to YStop at the top. It must be positive, since both divide by
        /// it, and a change shows only after the grid is rebuilt.
        /// </summary>
        [Category("Axis")]
        public int DivY
        {
            get
            {
                return this.divY;
            }
            set
            {
                this.divY = value;
            }
        }

        /// <summary>
        /// InitGrid copies this into bound_left, so the plot's left edge moves only at the next
        /// grid rebuild.
        /// </summary>
        [Category("Axis")]
        public int BorderLeft
        {
            get
            {
                return this.borderLeft;
            }
            set
            {
                this.borderLeft = value;
            }
        }

        /// <summary>
        /// InitGrid sets bound_right = Width - BorderRight, which is the right clipping limit and
        /// the x position of the right frame line.
        /// </summary>
        [Category("Axis")]
        public int BorderRight
        {
            get
            {
                return this.borderRight;

            }
            set
            {
                this.borderRight = value;
            }
        }

        /// <summary>
        /// InitGrid sets b_bottom = Height - BorderBottom. The bottom labels are centred vertically
        /// inside this margin.
        /// </summary>
        [Category("Axis")]
        public int BorderBottom
        {
            get
            {
                return this.borderBottom;

            }
            set
            {
                this.borderBottom = value;
            }
        }

        /// <summary>
        /// Read directly by the clipping and frame code, so it is the top pixel row of the plot
        /// area with no cached copy.
        /// </summary>
        [Category("Axis")]
        public int BorderTop
        {
            get
            {
                return this.borderTop;

            }
            set
            {
                this.borderTop = value;
            }
        }

        /// <summary>
        /// InitGrid writes this into every pixel of the grid buffer unless EnableBitmapBkg is set,
        /// so a change needs a grid rebuild to appear.
        /// </summary>
        [Category("Colors")]
        public Color BkgColor
        {
            get
            {
                return this.bkgColor;

            }
            set
            {
                this.bkgColor = value;
            }
        }

        /// <summary>
        /// Read on every paint as the main trace colour when ShowMH is false, and as the colour of
        /// trace 1 marker labels.
        /// </summary>
        [Category("Colors")]
        public Color DrawColor
        {
            get
            {
                return this.drawColor;

            }
            set
            {
                this.drawColor = value;
            }
        }

        /// <summary>
        /// Colour of the Xdata2 trace and of its marker labels, read on every paint.
        /// </summary>
        [Category("Colors")]
        public Color FilterLineColor
        {
            get
            {
                return this.filterLineColor;

            }
            set
            {
                this.filterLineColor = value;
            }
        }
        /// <summary>
        /// Used on every paint for the tuning line and for the box and text of the DemodFreqStr
        /// label.
        /// </summary>
        [Category("Colors")]
        public Color TuneLineColor
        {
            get
            {
                return this.tuneLineColor;

            }
            set
            {
                this.tuneLineColor = value;
            }
        }

        /// <summary>
        /// Reaches the screen only through filterRectBrush, which InitBrushes creates during a grid
        /// rebuild.
        /// </summary>
        [Category("Colors")]
        public Color FilterRectColor
        {
            get
            {
                return this.filterRectColor;

            }
            set
            {
                this.filterRectColor = value;
            }
        }

        /// <summary>
        /// Notch 1 line colour, rasterized every paint; it is also copied into notch1Brush and
        /// notch1Pen at grid rebuild for the notch label and its selection box.
        /// </summary>
        [Category("Colors")]
        public Color Notch1LineColor
        {
            get
            {
                return this.notch1LineColor;

            }
            set
            {
                this.notch1LineColor = value;
            }
        }

        /// <summary>
        /// Fill for the notch 1 band rectangle; it goes through notch1RectBrush, so it changes
        /// after a grid rebuild.
        /// </summary>
        [Category("Colors")]
        public Color Notch1RectColor
        {
            get
            {
                return this.notch1RectColor;

            }
            set
            {
                this.notch1RectColor = value;
            }
        }

        [Category("Colors")]
        public Color Notch2LineColor
        {
            get
            {
                return this.notch2LineColor;

            }
            set
            {
                this.notch2LineColor = value;
            }
        }

        [Category("Colors")]
        public Color Notch2RectColor
        {
            get
            {
                return this.notch2RectColor;

            }
            set
            {
                this.notch2RectColor = value;
            }
        }

        /// <summary>
        /// Colour of the reference trace held in XdataRef/YdataRef.
        /// </summary>
        [Category("Colors")]
        public Color DrawColorRef
        {
            get
            {
                return this.drawColorRef;

            }
            set
            {
                this.drawColorRef = value;
            }
        }

        /// <summary>
        /// Colour of the trace drawn from XdataMH/YdataMH.
        /// </summary>
        [Category("Colors")]
        public Color DrawColorMH
        {
            get
            {
                return this.drawColorMH;

            }
            set
            {
                this.drawColorMH = value;
            }
        }

        /// <summary>
        /// Replaces DrawColor for the main Xdata1 trace while ShowMH is true.
        /// </summary>
        [Category("Colors")]
        public Color DrawColorWMH
        {
            get
            {
                return this.drawColorWMH;

            }
            set
            {
                this.drawColorWMH = value;
            }
        }

        /// <summary>
        /// Baked into the grid pixels and into brushLabel for axis labels, so a change needs
        /// RedrawGrid.
        /// </summary>
        [Category("Colors")]
        public Color GridColor
        {
            get
            {
                return this.gridColor;

            }
            set
            {
                this.gridColor = value;
            }
        }

        /// <summary>
        /// Used for marker 1's glyph on the trace and for Mk1String at the top right.
        /// </summary>
        [Category("Colors")]
        public Color Mk1Color
        {
            get
            {
                return this.mk1Color;

            }
            set
            {
                this.mk1Color = value;
            }
        }

        [Category("Colors")]
        public Color Mk2Color
        {
            get
            {
                return this.mk2Color;

            }
            set
            {
                this.mk2Color = value;
            }
        }

        /// <summary>
        /// Colour of DeltaMkString, the third line of the top-right marker text.
        /// </summary>
        [Category("Colors")]
        public Color DeltaMkColor
        {
            get
            {
                return this.deltaMkColor;

            }
            set
            {
                this.deltaMkColor = value;
            }
        }

        /// <summary>
        /// Copied into CursorStringBrush, which draws the cursor text and the Nyq multiple label,
        /// and into contactPen.
        /// </summary>
        [Category("Colors")]
        public Color ContactColor
        {
            get
            {
                return this.contactColor;

            }
            set
            {
                this.contactColor = value;
            }
        }

        /// <summary>
        /// Copied into InfoStringBrush, which draws every bottom label.
        /// </summary>
        [Category("Colors")]
        public Color InfoColor
        {
            get
            {
                return this.infoColor;

            }
            set
            {
                this.infoColor = value;
            }
        }

        /// <summary>
        /// Brush colour for the area under the main trace. The default alpha of 128 lets the grid
        /// show through.
        /// </summary>
        [Category("Colors")]
        public Color FillerColor
        {
            get
            {
                return this.fillerColor;

            }
            set
            {
                this.fillerColor = value;
            }
        }

        [Category("Colors")]
        public Color NyqColor
        {
            get
            {
                return this.nyqColor;

            }
            set
            {
                this.nyqColor = value;
            }
        }

        /// <summary>
        /// InitGrid caches PlotSpan = XStop - XStart, so CalculatePoint keeps the old span until
        /// the next grid rebuild. The range checks in DrawMk, DrawMkLabel and the tuning code read
        /// the new value at once.
        /// </summary>
        [Category("Axis"),
        Description("The start of the data range on the x axis")]
        public double XStart
        {
            get
            {
                return this.xRangeStart;
            }
            set
            {
                this.xRangeStart = value;
            }
        }

        [Category("Axis")]
        public double XStop
        {
            get
            {
                return this.xRangeEnd;
            }
            set
            {
                this.xRangeEnd = value;
            }
        }

        /// <summary>
        /// Left-axis value mapped to b_bottom. A change shows only after the grid rebuild caches
        /// PlotAmpl again.
        /// </summary>
        [Category("Axis")]
        public double YStart
        {
            get
            {
                return this.yRangeStart;
            }
            set
            {
                this.yRangeStart = value;
            }
        }

        [Category("Axis")]
        public double YStop
        {
            get
            {
                return this.yRangeEnd;
            }
            set
            {
                this.yRangeEnd = value;
            }
        }

        /// <summary>
        /// Right-axis range. DrawMkLabel uses it for the Ydata2 bounds check and its fallback
        /// scaling, and DrawLabels uses it for its second per-level value.
        /// </summary>
        [Category("Axis")]
        public double YStartR
        {
            get
            {
                return this.yRangeStartR;
            }
            set
            {
                this.yRangeStartR = value;
            }
        }

        [Category("Axis")]
        public double YStopR
        {
            get
            {
                return this.yRangeEndR;
            }
            set
            {
                this.yRangeEndR = value;
            }
        }


        #endregion


        #region public methods

        /// <summary>
        /// Only raises a flag. The rebuild happens inside InitGrid during the next Paint event, and
        /// nothing repaints until that event arrives.
        /// </summary>
        public void RedrawGrid() {
            this.SetGrid = true;
        }
        /// <summary>
        /// Has effect only together with a grid rebuild, because InitGrid checks SetBgImage inside
        /// its SetGrid branch.
        /// </summary>
        public void RedrawBG() {
            this.SetBgImage = true;
        }

        #endregion

        #region private fields

        int divX = 10;
        int divY = 10;
        int borderLeft = 10;
        int borderRight = 10;
        int borderBottom = 10;
        int borderTop = 10;

        Color bkgColor = Color.Black;
        Color drawColor = Color.Yellow;
        Color filterLineColor = Color.Red;
        Color tuneLineColor = Color.Red;
        Color filterRectColor = Color.FromArgb(128, Color.Red);
        Color notch1LineColor = Color.Lime;
        Color notch1RectColor = Color.FromArgb(128, Color.Lime);
        Color notch2LineColor = Color.Fuchsia;
        Color notch2RectColor = Color.FromArgb(128, Color.Fuchsia);
        Color drawColorRef = Color.Beige;
        Color drawColorMH =  Color.Beige;
        Color drawColorWMH = Color.Beige;
        Color gridColor = Color.Gray;
        Color mk1Color = Color.Lime;
        Color mk2Color = Color.Cyan;
        Color deltaMkColor = Color.Fuchsia;
        Color contactColor = Color.SkyBlue;
        Color infoColor = Color.DarkOrange;
        Color fillerColor = Color.FromArgb(128, Color.SkyBlue);
        Color nyqColor = Color.SkyBlue;
        double xRangeStart;
        double xRangeEnd = 400;
        double yRangeStart = -50;
        double yRangeEnd = 50;
        double yRangeStartR = -50;
        double yRangeEndR = 50;
        Font fontAxis = new Font("DejaVu Sans Mono", 7);
        
        /// <summary>
        /// Dirty flags read by InitGrid. SetGrid rebuilds the grid buffers, scale cache and
        /// brushes; SetBgImage also regenerates b_back. Both start true, so the first paint builds
        /// everything.
        /// </summary>
        bool SetGrid = true;
        bool SetBgImage = true;

        /// <summary>
        /// Bytes per pixel in the locked buffers. A pixel sits at row * Stride + column * 4, with
        /// bytes in blue, green, red, alpha order.
        /// </summary>
        const Int32 pixelwidth = 4;
        /// <summary>
        /// Horizontal offset, in pixels, by which DrawMkLabel moves marker text left of the marker
        /// point.
        /// </summary>
        int MkSize = 5;

        #endregion

        #region public fields

        /// <summary>
        /// Number of Xdata1/Ydata1 samples that are drawn, filled and accepted as marker indexes.
        /// It must not exceed either array's length, because the fill path reads index Trace1Length
        /// - 1 directly.
        /// </summary>
        public int Trace1Length = 1024;
        public int[] MkIdxVector = new int[8];
        public bool FilterRectVisible = true;
        public bool MkOnScreen = true;
        public bool DisplayTuningLine = true;
        public List<string> MKStringListMeas1 = new List<string>(8);
        public List<string> MKStringListMeas2 = new List<string>(8);

        public string Notch1Str = "";
        public string Notch2Str = "";

        public bool Notch1Active;
        public bool Notch2Active;
        public bool Notch1Selected;
        public bool Notch2Selected;

        public int FilterRectType;

        /// <summary>
        /// Filter-rectangle edges in x units. While DisplayTuningLine is set, DrawData clamps them
        /// into XStart..XStop in place, so the stored values can change during a paint.
        /// </summary>
        public double StartTuning1;
        public double StopTuning1;        
        public double StartTuning2;
        public double StopTuning2;

        public bool DisplayTuningLabel;      
        public double Tuning;

        /// <summary>
        /// Notch band edges. DrawData draws the indicator line at their midpoint and the band
        /// rectangle between them.
        /// </summary>
        public double Notch1Start;
        public double Notch1Stop;        
        public double Notch2Start;
        public double Notch2Stop;

        public PlotMode Mode;

        /// <summary>
        /// Paired coordinates expected in 0..1. CalculatePointConstellation maps them across the
        /// start_grd/stop_grd box. Only the X array's length bounds the loop, so the Y array must
        /// be at least as long.
        /// </summary>
        public float[] ConstellationXdata, ConstellationYdata;

        public bool DrawZoomRect;
        public Point StartZoomPoint, StopZoomPoint;

        public bool Mk1Enabled, Mk2Enabled, DeltaMkActive;
        /// <summary>
        /// Sample index into Xdata1/Ydata1 for marker 1. DrawMk ignores it outside
        /// 0..Trace1Length-1, below InitialIndex, or when the sample lies outside the current
        /// ranges.
        /// </summary>
        public int Mk1Index = 128;
        public string Mk1String = "";
        public int Mk2Index = 256;
        public string Mk2String = "";
        public string DeltaMkString = "";
        /// <summary>
        /// Distance of the marker text block from bound_right and from borderTop.
        /// </summary>
        public int MkRightBorderDist = 26;
        public int MkTopBorderDist = 0;

        private Font MkFont = new Font("DejaVu Sans Mono", 8.0f);
        private Brush MkBrush = new SolidBrush(Color.Lime);
        
        public Boolean CursorStringEnabled = false;
        public String CursorString = "";
        public Point CursorStringPoint = new Point(0, 0);
        private Brush CursorStringBrush;
        private Font CursorStringFont = new Font("Arial", 8.0f);
        private Font AvgStringFont = new Font("DejaVu Sans Mono", 8.0f);

        private Brush InfoStringBrush;
        
        /// <summary>
        /// Frequency span used by CalculatePointFreq for grid lines, scale labels and Nyq lines. It
        /// is independent of XStart/XStop, which map the traces.
        /// </summary>
        public double StartFreq;
        public double StopFreq = 192000;
        /// <summary>
        /// Must be positive: the grid and scale-label while loops advance only by this step.
        /// </summary>
        public double FreqGridStep = 100000;

        public bool ShowMH = false;
       
        public String PlotAvgDepthStr = "";               
        public string SpanString = "153.61kHz";
        public string XdivString = "20kHz/div";
        public string FFtResString = "FFT Res: 11.72Hz/point";

        public string StartFreqStr = "";
        public string StopFreqStr = "";
        public string CenterFreqStr = "";
        public string DemodFreqStr = "";

        public bool DisplayStationContactList = false;
        public float StationDisplayAngle = 0;

        private Pen notch1Pen;
        private Pen notch2Pen;
        private Pen contactPen;
        private Brush notch1Brush;
        private Brush notch2Brush;
        private Brush notch1RectBrush;
        private Brush notch2RectBrush;      
        private Brush filterRectBrush;
        private Brush fillUnderRegionBrush;

        /// <summary>
        /// Set by InitStationDisplayParam to the number of cursor-font text rows that fit in the
        /// plot height.
        /// </summary>
        private int DisplayRowsCount = 3;

        public bool FillUnderTrace = true;

        /// <summary>
        /// Base value whose multiples 1 to 14 DrawData searches for inside StartFreq..StopFreq.
        /// Only the first multiple found gets a line and a label.
        /// </summary>
        public int NyqFreq = 31700000;
        /// <summary>
        /// Written by DrawData with the pixel column of the tuning line at each paint.
        /// </summary>
        public int TuningXCoord = 0; 
        public bool ShowNyqFreq = false;
        /// <summary>
        /// When true, InitGrid keeps the pixels of the resource bitmap loaded by GenerateBackground
        /// instead of filling with BkgColor.
        /// </summary>
        public bool EnableBitmapBkg = false;
        public int BackType = 0; //0-small  1-big
        public int GridType = 0; //0-fft 1-start-stop 2-central
        private IntPtr ptr_data;
        public int FreqMeasUnit = 0; // 0-kHz 1-MHz

        public int BottomLabelsMode = 0; // 0-std1, 1-std2, 2-std3

        public bool ShowHScale = false;
        public bool StationDisplayEnable = true;
        /// <summary>
        /// Set by DrawData to the height of the tuning label, or to 0 when DisplayTuningLabel is
        /// off.
        /// </summary>
        private int StatMemVertOffset = 0;

        public bool ShowYLabels = true;

        public String YUnitsStr = "dBm"; // dBm dBu V

        #endregion

        #region private methods

        /// <summary>
        /// Background image. InitGrid stretches it to the control size to start each grid buffer.
        /// </summary>
        Bitmap b_back;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion




        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Sets the default 1024x512 size and wires the Paint and Resize handlers that drive all
        /// drawing.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // EVRIVEX_FastPlotterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "EVRIVEX_FastPlotterControl";
            this.Size = new System.Drawing.Size(1024, 512);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.EVRIVEX_FastPlotterControl_Paint);
            this.Resize += new System.EventHandler(this.EVRIVEX_FastPlotterControl_Resize);
            this.ResumeLayout(false);

        }

        #endregion





        /// <summary>
        /// Pixel width and height of the plot area and the x and y value spans. InitGrid caches
        /// these for CalculatePoint.
        /// </summary>
        double PlotAreaW, PlotSpan, PlotAreaH, PlotAmpl;
        /// <summary>
        /// Pixel box that CalculatePointConstellation maps the 0..1 constellation range into.
        /// </summary>
        private int start_grd_x;
        private int stop_grd_x;
        private int start_grd_y;
        private int stop_grd_y;





		/////////
		// graphic manipulation methods
		/////////






        public Point CalculatePoint(double x, double y)
        {
            // Maps a data point to pixels with the spans cached by InitGrid; y is flipped so
            // larger values go up. Example: bound_left 10, PlotAreaW 1004, x range 0..400, x=200
            // gives X = 10 + 0.5*1004 = 512. With b_bottom 502, PlotAreaH 492, y range -50..50,
            // y=0 gives Y = 502 - 0.5*492 = 256. A zero span yields a non-finite value and
            // Convert.ToInt32 throws, which DrawData's catch absorbs.
            Point ss;
            ss = new Point();
            ss.X = Convert.ToInt32(bound_left + ((x - xRangeStart) / PlotSpan) * PlotAreaW);
            ss.Y = Convert.ToInt32(b_bottom - ((y - yRangeStart) / PlotAmpl) * PlotAreaH);
            return ss;
        }

        /// <summary>
        /// Maps constellation values 0..1 onto start_grd_x..stop_grd_x and, flipped,
        /// stop_grd_y..start_grd_y. For example, x=0.5 lands halfway across the box.
        /// </summary>
        public Point CalculatePointConstellation(float x, float y)
        {
            Point ss;
            ss = new Point();

            // Convert.ToInt32 throws on NaN or out-of-range results. Such points return
            // Point.Empty, so they are drawn at the top-left corner instead of stopping the loop.
            try
            {
                ss.X = Convert.ToInt32(start_grd_x + ((x - 0) / (1 - 0)) * (stop_grd_x - start_grd_x));
                ss.Y = Convert.ToInt32(stop_grd_y - ((y) / (1 - 0)) * (stop_grd_y - start_grd_y));
                return ss;
            }
            catch (Exception)
            {
                return Point.Empty;
            }
        }

        /// <summary>
        /// Same flipped mapping as CalculatePoint, but x is scaled over StartFreq..StopFreq and
        /// nothing is cached, so range changes apply at once. Example: StartFreq 0, StopFreq
        /// 192000, plot from 10 to 1014, x=96000 gives X = 10 + 0.5*1004 = 512. Overflowing results
        /// return Point.Empty.
        /// </summary>
        public Point CalculatePointFreq(double x, double y)
        {
            Point ss;
            ss = new Point();

            try
            {
                ss.X = Convert.ToInt32(bound_left + ((x - StartFreq) / (StopFreq - StartFreq)) * (bound_right - borderLeft));
                ss.Y = Convert.ToInt32(b_bottom - ((y - yRangeStart) / (yRangeEnd - yRangeStart)) * (b_bottom - borderTop));

                return ss;
            }
            catch (Exception)
            {
                return Point.Empty;
            }
        }

		/////////
		// Clip&Draw Line
		/////////

        private void ClipAndDrawLine(int p1X, int p1Y, int p2X, int p2Y, Color col, int stride)
        {
            // Clips a segment to the plot box, then rasterizes it. The x cases expect p1 on the
            // left and set DrawLine; a segment entirely left or right of the box leaves it false.
            // The y passes may then move the endpoints or cancel the line, and only a segment
            // still flagged reaches DrawLine1.
            bool DrawLine = false;
            if ((p1X >= bound_left) && (p2X <= bound_right))
            {
                DrawLine = true;
            }
            else if ((p1X < bound_left) && (p2X > bound_left) && (p2X <= bound_right))
            {
                // The slope is safe to compute in each x case, because p1X and p2X lie on opposite
                // sides of a bound and so differ. Example: p1=(0,100), p2=(20,140), bound_left 10
                // gives m=2, b=100, so p1 becomes (10,120).
                double m = ((double)(p2Y - p1Y)) / ((double)(p2X - p1X));
                double b = (double)p2Y - m * (double)p2X; //calculate can b after finding m using a point on the line
                p1Y = (int)(m * bound_left + b);
                p1X = bound_left;
                DrawLine = true;
            }
            else if ((p1X <= bound_right) && (p2X > bound_right) && (p1X >= bound_left))
            {

                double m = ((double)(p2Y - p1Y)) / ((double)(p2X - p1X));
                double b = (double)p2Y - m * (double)p2X; //calculate can b after finding m using a point on the line
                p2Y = (int)(m * bound_right + b);
                p2X = bound_right;
                DrawLine = true;
            }
                        else if ((p1X < bound_left) && (p2X > bound_right))
            {
                double m = ((double)(p2Y - p1Y)) / ((double)(p2X - p1X));
                double b = (double)p2Y - m * (double)p2X; //calculate can b after finding m using a point on the line
                p1Y = (int)(m * bound_left + b);
                p1X = bound_left;

                p2Y = (int)(m * bound_right + b);
                p2X = bound_right;

                DrawLine = true;
            }

            // Top edge: a crossing endpoint is moved to where the line meets row borderTop, and a
            // segment wholly above it is dropped. For vertical segments only Y is clamped, which
            // avoids dividing by a zero run.
            if ((p1Y <= borderTop) || (p2Y >= b_bottom) || (p2Y <= borderTop))
            {
                if ((p1Y >= borderTop) && (p2Y < borderTop))
                {
                    if (p1X != p2X) //not vertical
                    {
                        double m = ((double)(p2Y - p1Y)) / ((double)(p2X - p1X));
                        double b = (double)p2Y - m * (double)p2X; //calculate can b after finding m using a point on the line
                        // x = (y - b) / m solved at y = borderTop. Example: p1=(100,50),
                        // p2=(110,0), borderTop 10 gives m=-5, b=550, so p2 becomes (108,10).
                        p2X = (int)((1 / m) * (borderTop - b));
                    }
                    p2Y = borderTop;
                }
                else if ((p1Y < borderTop) && (p2Y >= borderTop))
                {
                    if (p1X != p2X) //not vertical
                    {
                        double m = ((double)(p2Y - p1Y)) / ((double)(p2X - p1X));
                        double b = (double)p2Y - m * (double)p2X; //calculate can b after finding m using a point on the line
                        p1X = (int)((1 / m) * (borderTop - b));
                    }
                    p1Y = borderTop;
                }
                else if ((p1Y < borderTop) && (p2Y < borderTop))
                {
                    DrawLine = false;
                }

            }

            // Bottom edge, handled the same way as the top. Screen y grows downward, so values
            // above b_bottom are below the plot.
            if ((p1Y <= b_bottom) && (p2Y > b_bottom))
            {
                if (p1X != p2X) //not vertical
                {
                    double m = ((double)(p2Y - p1Y)) / ((double)(p2X - p1X));
                    double b = (double)p2Y - m * (double)p2X; //calculate can b after finding m using a point on the line
                    p2X = (int)((1 / m) * (b_bottom - b));
                }
                p2Y = b_bottom;
            }
            else if ((p1Y > b_bottom) && (p2Y <= b_bottom))
            {
                if (p1X != p2X) //not vertical
                {
                    double m = ((double)(p2Y - p1Y)) / ((double)(p2X - p1X));
                    double b = (double)p2Y - m * (double)p2X; //calculate can b after finding m using a point on the line
                    p1X = (int)((1 / m) * (b_bottom - b));
                }
                p1Y = b_bottom;
            }
            else if ((p1Y > b_bottom) && (p2Y > b_bottom))
            {
                DrawLine = false;
            }

            if (DrawLine)
            {
                DrawLine1(p1X, p1Y, p2X, p2Y, col.R, col.B, col.G, col.A, stride);
            }

        }

        // Bresenham line written straight into the pixel buffer
        private void DrawLine1(int x0, int y0, int x1, int y1, byte r, byte b, byte g, byte a, int stride)
        {
            // A zero-length segment plots nothing. Consecutive samples that map to the same pixel
            // leave no mark.
            if ((x0 == x1) && (y0 == y1))
            {
                return;
            }

            int dx = x1 - x0;
            int stepX = (dx > 0) ? 1 : -1;
            if (dx < 0) dx = -dx;

            int dy = y1 - y0;
            int stepY = (dy > 0) ? 1 : -1;
            if (dy < 0) dy = -dy;

            // Doubled deltas keep the error term in integers. The shallow branch steps x once per
            // pixel and y when the error turns non-negative; the steep branch swaps the roles.
            int dx2 = dx << 1;
            int dy2 = dy << 1;
            int err;

            // Example (0,0) to (4,2): dx=4, dy=2, err starts 0. The branch plots (0,0), (1,1),
            // (2,1), (3,2) and (4,2), which is dx + 1 pixels, moving y after each non-negative
            // error.
            if (dy <= dx)
            {
                err = dy2 - dx;
                for (int c = 0; c <= dx; c++)
                {
                    int idx = y0 * stride + x0 * pixelwidth;
                    // Writes only indexes above 0 and below Length - 2. A point off the buffer is
                    // skipped instead of throwing, but a point off the left or right edge can wrap
                    // onto a neighbouring row. The alpha byte keeps the grid snapshot's value.
                    if ((idx < rgbValues.Length - 2) && (idx > 0))
                    {
                        rgbValues[idx] = b;
                        rgbValues[idx + 1] = g;
                        rgbValues[idx + 2] = r;
                    }

                    while (err >= 0)
                    {
                        y0 += stepY;
                        err -= dx2;
                    }
                    x0 += stepX;
                    err += dy2;
                }
                return;
            }

            // Steep branch: one pixel per row, with x advanced by the same error rule using the
            // swapped doubled deltas.
            err = dx2 - dy;
            for (int c = 0; c <= dy; c++)
            {
                int idx = y0 * stride + x0 * pixelwidth;
                if ((idx < rgbValues.Length - 2) && (idx > 0))
                {
                    rgbValues[idx] = b;
                    rgbValues[idx + 1] = g;
                    rgbValues[idx + 2] = r;
                }

                while (err >= 0)
                {
                    x0 += stepX;
                    err -= dy2;
                }
                y0 += stepY;
                err += dx2;
            }
        }


		/////////
		// axis and labels drawing
		/////////






        private void DrawLabels(Graphics g)
        {
            // Draws the left-axis value at each grid level onto the grid bitmap, bottom to top.
            // Each label sits on a background-coloured box at bound_left + 8, inside the gap
            // InitGrid leaves in the grid line. For GridType 2 with ShowHScale, it also writes
            // offset-from-centre frequency labels along the top edge.
            float lastLabelLocationY = 0; // avoid displaying contiguous labels
            Rectangle bkgLabelRect = new Rectangle();
            Brush bkgBrush = new SolidBrush(this.BackColor);
            int left = bound_left+8;
            lastLabelLocationY = this.ClientRectangle.Height - borderBottom;
            int yCoordDelta = (this.Height - borderBottom - borderTop) / divY;
            string sy, sy1;
            for (int i = 0; i <= divY; i++)
            {
                // Level i runs from YStart (i = 0, bottom) to YStop (i = DivY, top), the reverse
                // of InitGrid's loop order.
                double ydouble = yRangeStart + (yRangeEnd - yRangeStart) * i / (this.divY);
                int ycoord = CalculatePoint(xRangeStart, ydouble).Y;

                sy = "";
                sy = ydouble.ToString("+##0.##;-##0.##") + YUnitsStr;
                SizeF size = g.MeasureString(sy, fontAxis);
                double ydouble1 = yRangeStartR + (yRangeEndR - yRangeStartR) * i / (this.divY);
                sy1 = ydouble1.ToString("##0.##");

                // A label is drawn only when its level lies more than half a label height above
                // the last drawn one, because lastLabelLocationY is set to that label's centre
                // minus a full height. With 12-pixel text, levels 6 pixels apart or closer are
                // skipped.
                if (lastLabelLocationY > (ycoord - (size.Height/2)))
                {
                    // With Curve1Enabled false no text is drawn, but the spacing bookkeeping still
                    // advances.
                    if (this.Curve1Enabled)
                    {
                        bkgLabelRect = new Rectangle(left, (int)(ycoord - size.Height / 2), (int)size.Width, (int)size.Height);
                        g.FillRectangle(bkgBrush, bkgLabelRect);
                        g.DrawString(sy, fontAxis, brushLabel, left, ycoord - size.Height/2);
                    }

                    lastLabelLocationY = ycoord-size.Height;
                }
            }

            // Labels show offsets from the span centre in kHz, not absolute frequencies. With
            // FreqGridStep 100000 they read +0kHz at the centre, then +100kHz and -100kHz outward.
            // Each label is centred on its grid line at y = 1.
            if (this.GridType == 2)
            {
                if (this.ShowHScale == true)
                {
                    double xdouble;
                    String sx;
                    SizeF size;
                    int count;

                        xdouble = (StartFreq + StopFreq) / 2;
                        sx = (xdouble ).ToString("+##0.###;-##0.###") + "kHz";
                        size = g.MeasureString(sx, fontAxis);
                        count = 0;
                        while (xdouble <= StopFreq)
                        {
                            // The label comes from the step count, so rounding in xdouble does not
                            // drift the printed value.
                            double rslt = count * FreqGridStep / 1000;
                            sx = (rslt).ToString("+##0.##;-##0.##") + "kHz";
                            size = g.MeasureString(sx, fontAxis);
                            Point pt = CalculatePointFreq(xdouble, yRangeStart);
                            g.DrawString(sx, fontAxis, this.brushLabel, (pt.X ) - (size.Width / 2), 1);
                            xdouble += FreqGridStep;
                            count++;
                        }

                        // The left half starts one step below centre so the centre label is not
                        // written twice.
                        xdouble = (StartFreq + StopFreq) / 2 - FreqGridStep;
                        int cnt = 1;
                        while (xdouble >= StartFreq)
                        {
                            double rslt = -1 * cnt * FreqGridStep / 1000;
                            sx = (rslt).ToString("+##0.###;-##0.###") + "kHz";
                            size = g.MeasureString(sx, fontAxis);
                            Point pt = CalculatePointFreq(xdouble, yRangeStart);
                            g.DrawString(sx, fontAxis, this.brushLabel, pt.X - (size.Width / 2), 1);

                            xdouble -= FreqGridStep;

                            cnt++;
                        }
                    }

                }
            
        }

		/////////
		// marker drawing
		/////////






        private void DrawMk(int mk_idx, Color MkColor)
        {
            // Draws the marker glyph for one sample of trace 1 into the pixel buffer. It does
            // nothing unless the index is valid, trace 1 is enabled, and the sample lies inside
            // both current ranges. The glyph is drawn without clipping, so a marker near an edge
            // relies only on DrawLine1's buffer check.
            if ((mk_idx >= 0) &&
                (mk_idx < this.Trace1Length) && (mk_idx >= this.InitialIndex) &&
                (Xdata1 != null) && (Ydata1 != null) && (this.Curve1Enabled == true) &&
                (Xdata1[mk_idx] >= xRangeStart) && (Xdata1[mk_idx] <= xRangeEnd) &&
                (Ydata1[mk_idx] >= yRangeStart) && (Ydata1[mk_idx] <= yRangeEnd))
            {
                Point pt;
                pt = new Point();
                // When XStart equals XStop, CalculatePoint would divide by zero. Samples are then
                // spread evenly by index across the control width instead.
                if (xRangeEnd != xRangeStart)
                {
                    pt = this.CalculatePoint(Xdata1[mk_idx], Ydata1[mk_idx]);
                }
                else
                {
                    double TotalScreenWidth = this.Width - borderRight - borderLeft;
                    double step = TotalScreenWidth / (Ydata1.Length - 1);
                    pt.X = System.Convert.ToInt32(borderLeft + step * mk_idx);
                    pt.Y = System.Convert.ToInt32(b_bottom - ((Ydata1[mk_idx] - yRangeStart) / (yRangeEnd - yRangeStart)) * (b_bottom - borderTop));
                }

                // Glyph geometry: the tip is at the sample, the shoulders are 3 pixels either side
                // and 7 up, and the apex is 14 up, which forms an arrow pointing down at the
                // point.
                int M_X1 = pt.X + 3;//3
                int M_Y1 = pt.Y - 7;//7
                int M_X2 = pt.X - 3;//-3
                int M_Y2 = M_Y1;

                int M_X0 = pt.X;
                int M_Y0 = pt.Y - 14;//14

                DrawLine1(pt.X, pt.Y, M_X1, M_Y1, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);
                DrawLine1(M_X2, M_Y2, pt.X, pt.Y, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);
                DrawLine1(M_X1, M_Y1, M_X0, M_Y0, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);
                DrawLine1(M_X2, M_Y2, M_X0, M_Y0, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);
                DrawLine1(pt.X, pt.Y, M_X0, M_Y0, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);

                // The inner pairs, offset by 1 and 2 pixels, fill the arrow's interior.
                DrawLine1(pt.X - 1, pt.Y - 2, M_X0 - 1, M_Y0 + 2, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);
                DrawLine1(pt.X + 1, pt.Y - 2, M_X0 + 1, M_Y0 + 2, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);

                DrawLine1(pt.X - 2, pt.Y - 4, M_X0 - 2, M_Y0 + 4, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);
                DrawLine1(pt.X + 2, pt.Y - 4, M_X0 + 2, M_Y0 + 4, MkColor.R, MkColor.B, MkColor.G, MkColor.A, this.bmpData1.Stride);
            }
        }

        private void DrawMkLabel(int mk_idx, Graphics g, string mk_label)
        {
            // Draws the same label above trace 1's marker point and above trace 2's point at the
            // same index. Each label is drawn only if that trace's arrays exist and the sample
            // lies inside its ranges. Trace 2 is tested against the right-axis YStartR..YStopR
            // range and FilterCurveEnabled.
            if ((mk_idx != -1) &&
                (mk_idx < this.Trace1Length) && (mk_idx >= this.InitialIndex))
            {
                if ((Xdata1 != null) && (Ydata1 != null) && (Xdata1[mk_idx] >= xRangeStart) && (Xdata1[mk_idx] <= xRangeEnd) && (Ydata1[mk_idx] >= yRangeStart) && (Ydata1[mk_idx] <= yRangeEnd) && (Xdata1 != null) && (Ydata1 != null) && (this.Curve1Enabled == true))
                {
                    int mk_label_ymarker;

                    Point pt;
                    pt = new Point();
                    if (xRangeStart != xRangeEnd)
                    {
                        pt = this.CalculatePoint(Xdata1[mk_idx], Ydata1[mk_idx]);
                    }
                    else
                    {
                        double TotalScreenWidth = this.Width - borderRight - borderLeft;
                        double step = TotalScreenWidth / (Ydata1.Length - 1);
                        pt.X = System.Convert.ToInt32(borderLeft + step * mk_idx);
                        pt.Y = System.Convert.ToInt32(b_bottom - ((Ydata1[mk_idx] - yRangeStart) / (yRangeEnd - yRangeStart)) * (b_bottom - borderTop));
                    }

                    mk_label_ymarker = pt.Y - 5;
                    // The text sits 5 pixels plus one font height plus 3 above the point and is
                    // shifted MkSize pixels left. A new brush is created on each call.
                    g.DrawString(mk_label, fontAxis, new SolidBrush(this.drawColor), (float)(pt.X - this.MkSize), (float)(mk_label_ymarker - fontAxis.Height - 3));
                }



                // Xdata2 and Ydata2 must be at least mk_idx + 1 long, because only Trace1Length
                // bounds the index.
                if ((Xdata2 != null) && (Ydata2 != null) && (Xdata2[mk_idx] >= xRangeStart) && (Xdata2[mk_idx] <= xRangeEnd) && (Ydata2[mk_idx] >= yRangeStartR) && (Ydata2[mk_idx] <= yRangeEndR) && ((Xdata2 != null) && (Ydata2 != null) && (FilterCurveEnabled == true)))
                {
                    int mk_label2_ymarker;

                    Point pt2;
                    pt2 = new Point();
                    if (xRangeStart != xRangeEnd)
                    {
                        pt2 = this.CalculatePoint(Xdata2[mk_idx], Ydata2[mk_idx]);
                    }
                    else
                    {
                        double TotalScreenWidth = this.Width - borderRight - borderLeft;
                        double step = TotalScreenWidth / (Ydata1.Length - 1);
                        pt2.X = System.Convert.ToInt32(borderLeft + step * mk_idx);
                        pt2.Y = System.Convert.ToInt32(b_bottom - ((Ydata2[mk_idx] - yRangeStartR) / (yRangeEndR - yRangeStartR)) * (b_bottom - borderTop));
                    }

                    mk_label2_ymarker = pt2.Y - 5;
                    g.DrawString(mk_label, fontAxis, new SolidBrush(this.filterLineColor), (float)(pt2.X - this.MkSize), (float)(mk_label2_ymarker - fontAxis.Height - 3));
                }
            }
        }

		/////////
		// initial state and background drawing
		/////////





        Bitmap b_grid;
        /// <summary>
        /// b_grid holds the grid and labels, and b_data1 receives each finished frame. rgbValues is
        /// the per-frame working copy that all raster drawing writes into.
        /// </summary>
        Bitmap b_data;
        Bitmap b_data1;
        /// <summary>
        /// bmpData1 is kept after unlocking, and its Stride is passed to every DrawLine1 call until
        /// DrawData locks b_data1 again.
        /// </summary>
        BitmapData bmpGridData, bmpData1;
        byte[] rgbValues;

        /// <summary>
        /// Rebuilt by InitBrushes at each grid rebuild from DrawColor and GridColor; brushLabel
        /// draws every axis label.
        /// </summary>
        SolidBrush brushAxisL;
        SolidBrush brushLabel;
        /// <summary>
        /// Rebuilds all cached drawing state when SetGrid is raised: the plot bounds and scale
        /// cache, brushes, background, grid pixels and axis labels. It ends with rgbGridValues
        /// holding the finished background, which DrawData copies at the start of every frame.
        /// Skipping this after a resize would leave buffers sized for the old control.
        /// </summary>
        private void InitGrid(PaintEventArgs e)
        {
            if (SetGrid)
            {
                bound_left = borderLeft;
                bound_right = this.Width - borderRight;
                b_bottom = this.Height - BorderBottom;

                // PlotAreaW uses borderLeft, which equals bound_left here. These four values are
                // the only spans CalculatePoint reads.
                PlotAreaW = bound_right - borderLeft;
                PlotSpan = xRangeEnd - xRangeStart;
                PlotAreaH = b_bottom - borderTop;
                PlotAmpl = yRangeEnd - yRangeStart;

                this.InitBrushes();
                this.InitStationDisplayParam();

                if (SetBgImage == true)
                {
                    this.GenerateBackground();
                    SetBgImage = false;
                }

                // Stretches b_back to the current size. For the pixel loops below, b_back must be
                // non-null and the format 4 bytes per pixel.
                b_grid = new Bitmap(b_back, Width, Height);
                b_data = new Bitmap(Width, Height);

                bmpGridData = b_grid.LockBits(new Rectangle(0, 0, Width, Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, b_grid.PixelFormat);

                IntPtr ptr_grid = bmpGridData.Scan0;
                bytes_grid = bmpGridData.Stride * b_grid.Height;
                rgbGridValues = new byte[bytes_grid];
                // Both buffers span Stride * Height bytes, so every later Marshal.Copy and
                // Array.Copy of bytes_grid fits them.
                rgbValues = new byte[bytes_grid];

                System.Runtime.InteropServices.Marshal.Copy(ptr_grid, this.rgbGridValues, 0, bytes_grid);

                double xdouble;

                xdouble = StartFreq;

                // GridType 0 starts at a multiple of FreqGridStep: StartFreq 130000 with step
                // 100000 gives (1.3 + 0.5) rounded = 2, so lines begin at 200000. GridType 1
                // starts at StartFreq, and GridType 2 starts at the centre and later walks both
                // ways.
                if (GridType == 0)
                {
                    xdouble = Convert.ToInt32((StartFreq / FreqGridStep) + 0.5) * FreqGridStep;
                }
                if (GridType == 1)
                {
                    xdouble = StartFreq;
                }
                if (GridType == 2)
                {
                    xdouble = (StartFreq + StopFreq) / 2;
                }

                Point pt;
                pt = new Point();
                double ydouble = 0;
                string sy;

                // Overwrites every pixel with BkgColor, alpha included. With EnableBitmapBkg set,
                // the stretched bitmap pixels stay as the background.
                if (this.EnableBitmapBkg == false)
                {
                    for (int i = 0; i < rgbGridValues.Length; i += pixelwidth)
                    {
                        rgbGridValues[i] = this.bkgColor.B;
                        rgbGridValues[i + 1] = this.bkgColor.G;
                        rgbGridValues[i + 2] = this.bkgColor.R;
                        rgbGridValues[i + 3] = this.bkgColor.A;
                    }
                }

                sy = "";

                // Byte offset of the right frame column, where horizontal lines end.
                int ss = pixelwidth * bound_right;

                // Levels run top to bottom here (y = 0 is YStop). Each row index comes from
                // CalculatePoint, so the scale cache must already be set above.
                for (int y = 0; y <= this.divY; y++)
                {
                    ydouble = yRangeStart + (yRangeEnd - yRangeStart) * (this.divY - y) / (this.divY);
                    int ycoord = CalculatePoint(xRangeStart, ydouble).Y;

                    if (ShowYLabels)
                    {
                        // With labels on, each level gets a 9-pixel tick from borderLeft. The line
                        // resumes after a gap the width of the label that DrawLabels places at
                        // bound_left + 8. Example: borderLeft 10 and a 40-pixel label give a tick
                        // at pixels 10..18 and a line from pixel 58 to bound_right.
                        for (int x = (pixelwidth * borderLeft); x <= (pixelwidth * borderLeft) + pixelwidth * 8; x += pixelwidth)
                        {
                            rgbGridValues[ycoord * bmpGridData.Stride + x] = this.gridColor.B;
                            rgbGridValues[ycoord * bmpGridData.Stride + x + 1] = this.gridColor.G;
                            rgbGridValues[ycoord * bmpGridData.Stride + x + 2] = this.gridColor.R;
                        }

                        sy = ydouble.ToString("+##0.##;-##0.##") + YUnitsStr;
                        SizeF size = e.Graphics.MeasureString(sy, this.fontAxis);
                        // The label width converted from pixels to bytes, because the x loops
                        // count bytes.
                        int mm = (int)(size.Width) * pixelwidth;

                        for (int x = (pixelwidth * borderLeft) + pixelwidth * 8 + mm; x <= ss; x += pixelwidth)
                        {

                            rgbGridValues[ycoord * bmpGridData.Stride + x] = this.gridColor.B;
                            rgbGridValues[ycoord * bmpGridData.Stride + x + 1] = this.gridColor.G;
                            rgbGridValues[ycoord * bmpGridData.Stride + x + 2] = this.gridColor.R;
                        }
                    }
                    else
                    {

                        for (int x = (pixelwidth * borderLeft); x <= ss; x += pixelwidth)
                        {
                            rgbGridValues[ycoord * bmpGridData.Stride + x] = this.gridColor.B;
                            rgbGridValues[ycoord * bmpGridData.Stride + x + 1] = this.gridColor.G;
                            rgbGridValues[ycoord * bmpGridData.Stride + x + 2] = this.gridColor.R;
                        }
                    }
                }


                // Right and left frame lines, from borderTop to b_bottom inclusive.
                for (int i = borderTop; i <= b_bottom; i++)
                {
                    rgbGridValues[(pixelwidth * bound_right + i * bmpGridData.Stride)] = this.gridColor.B;
                    rgbGridValues[(pixelwidth * bound_right + i * bmpGridData.Stride) + 1] = this.gridColor.G;
                    rgbGridValues[(pixelwidth * bound_right + i * bmpGridData.Stride) + 2] = this.gridColor.R;
                }

                for (int i = borderTop; i <= b_bottom; i++)
                {
                    rgbGridValues[(pixelwidth * this.borderLeft + i * bmpGridData.Stride)] = this.gridColor.B;
                    rgbGridValues[(pixelwidth * this.borderLeft + i * bmpGridData.Stride) + 1] = this.gridColor.G;
                    rgbGridValues[(pixelwidth * this.borderLeft + i * bmpGridData.Stride) + 2] = this.gridColor.R;
                }
        

                int cc = 0;
                // One vertical grid line per step from the chosen start up to StopFreq. The column
                // comes from CalculatePointFreq, so it follows StartFreq..StopFreq and not
                // XStart..XStop.
                while (xdouble <= StopFreq)
                {
                    pt = CalculatePointFreq(xdouble, yRangeStart);
                    Point p1 = CalculatePointFreq(xdouble, yRangeEnd);

                    for (int i = borderTop; i <= b_bottom; i++)
                    {
                        rgbGridValues[(pixelwidth * pt.X + i * bmpGridData.Stride)] = this.gridColor.B;
                        rgbGridValues[(pixelwidth * pt.X + i * bmpGridData.Stride) + 1] = this.gridColor.G;
                        rgbGridValues[(pixelwidth * pt.X + i * bmpGridData.Stride) + 2] = this.gridColor.R;
                        
                    }

                    xdouble += FreqGridStep;
                    cc++;
                }


                // GridType 2 also walks down from the centre. The centre column is written a
                // second time, with no visible change.
                if (this.GridType == 2)
                {
                    xdouble = (StartFreq + StopFreq) / 2;
                    cc = 0;

                    while (xdouble >= StartFreq)
                    {
                        pt = CalculatePointFreq(xdouble, yRangeStart);
                        Point p1 = CalculatePointFreq(xdouble, yRangeEnd);
                        for (int i = borderTop; i <= b_bottom; i++)
                        {
                            rgbGridValues[(pixelwidth * pt.X + i * bmpGridData.Stride)] = this.gridColor.B;
                            rgbGridValues[(pixelwidth * pt.X + i * bmpGridData.Stride) + 1] = this.gridColor.G;
                            rgbGridValues[(pixelwidth * pt.X + i * bmpGridData.Stride) + 2] = this.gridColor.R;
                        }

                        xdouble -= FreqGridStep;
                        cc++;
                    }

                }


                
                // Writes the grid pixels back into b_grid before unlocking, so the GDI+ label
                // drawing below lands on top of them.
                System.Runtime.InteropServices.Marshal.Copy(rgbGridValues, 0, ptr_grid, bytes_grid);
                b_grid.UnlockBits(bmpGridData);




                // This draw is replaced by the full-frame blit in DrawData within the same paint.
                e.Graphics.DrawImage(b_grid, 0, 0);

                // Labels are drawn into b_grid rather than onto the screen, so the snapshot below
                // captures them with the grid.
                if (ShowYLabels)
                {
                    this.DrawLabels(Graphics.FromImage(b_grid));
                }

                

                // Copies b_grid, labels included, into b_data1 and reads it back into
                // rgbGridValues. The text then becomes part of the background that every later
                // frame starts from.
                b_data1 = new Bitmap(b_grid);
                bmpData1 = b_data1.LockBits(new Rectangle(0, 0, Width, Height),
                        System.Drawing.Imaging.ImageLockMode.ReadWrite, b_data1.PixelFormat);
                IntPtr ptr_data1 = bmpData1.Scan0;

                Marshal.Copy(ptr_data1, rgbGridValues, 0, bytes_grid);
                b_data1.UnlockBits(bmpData1);

                e.Graphics.Flush(FlushIntention.Flush);

                // Cleared last, so a paint that throws before this point retries the rebuild next
                // time.
                SetGrid = false;
            }
        }

        /// <summary>
        /// Creates every GDI+ brush and pen from the current colour fields. Changes to those
        /// colours reach the screen only through a grid rebuild.
        /// </summary>
        private void InitBrushes()
        {
            this.filterRectBrush = new SolidBrush(this.filterRectColor);
            this.notch1Brush = new SolidBrush(this.notch1LineColor);
            this.notch2Brush = new SolidBrush(this.notch2LineColor);
            this.notch1Pen = new Pen(this.notch1Brush);
            this.notch2Pen = new Pen(this.notch2Brush);
            this.notch1RectBrush = new SolidBrush(this.notch1RectColor);
            this.notch2RectBrush = new SolidBrush(this.notch2RectColor);

            this.CursorStringBrush = new SolidBrush(this.contactColor);
            this.InfoStringBrush = new SolidBrush(this.infoColor);
            this.contactPen = new Pen(this.CursorStringBrush);

            this.brushAxisL = new SolidBrush(this.drawColor);
            this.brushLabel = new SolidBrush(this.gridColor);
            this.fillUnderRegionBrush = new SolidBrush(this.fillerColor);
        }

        /// <summary>
        /// Example: 512 pixels of height, 10-pixel top and bottom borders and a 13-pixel font give
        /// 492 / 13 = 37 rows in integer division.
        /// </summary>
        private void InitStationDisplayParam()
        {
            this.DisplayRowsCount = (this.Height - this.borderTop - this.borderBottom)/CursorStringFont.Height;
        }

        /// <summary>
        /// Starts from a blank bitmap the size of the control. With EnableBitmapBkg set, BackType 0
        /// or 1 replaces it with a bitmap resource from the executing assembly; other BackType
        /// values keep the blank one.
        /// </summary>
        void GenerateBackground()
        {
            this.b_back = new Bitmap(Width, Height);
            if (this.EnableBitmapBkg == true)
            {
                ResourceManager rm;
                rm = new ResourceManager("EVRIVEXSampler.Resource1", Assembly.GetExecutingAssembly());
                if (BackType == 0)
                {
                    this.b_back = (Bitmap)rm.GetObject("SfondoSmall");
                }
                if (BackType == 1)
                {
                    this.b_back = (Bitmap)rm.GetObject("SfondoBig");
                }
            }
        }

        private void InitGridConstellation(PaintEventArgs e)
        {
            
        }














		/////////
		// data traces drawing
		/////////

        private void DrawData(PaintEventArgs e)
        {
            // Renders one frame. It restores the clean grid into rgbValues, rasterizes the tuning
            // and notch lines, reference trace, Nyq line, main trace with markers, MH trace and
            // Xdata2 trace, then blits the buffer. After that it draws with GDI+: the fill under
            // the trace, filter and notch rectangles, labels, zoom band, marker text, cursor text
            // and bottom labels. Later GDI+ layers cover earlier ones.
            Point pt, pt2;
            SizeF size;
            int mkXcoord=0, freqK=0;

            // Each frame starts from the snapshot made by InitGrid, so the previous frame's traces
            // disappear without a separate clear.
            Array.Copy(rgbGridValues, rgbValues, bytes_grid);
            
            bool DrawNotch1 = false, DrawNotch2 = false;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.HighSpeed;

            double freqNotch1 = (this.Notch1Stop + this.Notch1Start) / 2;
            double freqNotch2 = (this.Notch2Stop + this.Notch2Start) / 2;

            bool DrawNyq = false;
            
            try
            {
                // MH mode changes only the colour of the main trace; the MH arrays are drawn
                // whenever they are set.
                Color drawCol = ShowMH ? drawColorWMH : drawColor;

                #region data

				#region tuning line

				// draw tuning line
                if (DisplayTuningLine)
                {
                    // Clamping writes back into the public fields, so the filter rectangle drawn
                    // later never reaches past the x range.
                    if (this.StartTuning1 < this.xRangeStart)
                    {
                        this.StartTuning1 = this.xRangeStart;
                    }
                    if (this.StopTuning1 > this.xRangeEnd)
                    {
                        this.StopTuning1 = this.xRangeEnd;
                    }

                    if (this.StartTuning2 < this.xRangeStart)
                    {
                        this.StartTuning2 = this.xRangeStart;
                    }
                    if (this.StopTuning2 > this.xRangeEnd)
                    {
                        this.StopTuning2 = this.xRangeEnd;
                    }

                    // The line spans YStart to YStop at the Tuning value, and ClipAndDrawLine
                    // drops it when Tuning lies outside the plot box.
                    pt = this.CalculatePoint(this.Tuning, this.YStart);
                    pt2 = this.CalculatePoint(this.Tuning, this.YStop);

                    TuningXCoord = pt.X;
                    ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, this.tuneLineColor, this.bmpData1.Stride);
                }

				#endregion
				#region local notch lines
				// draw notch1 indicator line
                if (Notch1Active == true)
                {
                    pt = this.CalculatePoint(freqNotch1, this.YStart);
                    pt2 = this.CalculatePoint(freqNotch1, this.YStop);

                    // Records whether the notch column lies between borderLeft and the control
                    // width; the band rectangle and the label below are drawn only then.
                    DrawNotch1 = ((pt.X >= borderLeft) && (pt.X < Width));

                    ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, this.notch1LineColor, bmpData1.Stride);
                }
                // draw notch2 indicator line
                if (Notch2Active == true)
                {
                    pt = this.CalculatePoint(freqNotch2, this.YStart);
                    pt2 = this.CalculatePoint(freqNotch2, this.YStop);

                    DrawNotch2 = ((pt.X >= borderLeft) && (pt.X < Width));

                    ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, this.notch2LineColor, bmpData1.Stride);
                }

				#endregion

				#region reference trace

				// data Reference trace
                if ((this.XdataRef != null) && (this.YdataRef != null))
                {
                    // The reference trace starts at InitialIndex but runs to the end of its own
                    // arrays. Its length is therefore set by SetReference, not by Trace1Length.
                    for (Int32 i = InitialIndex; i < (this.XdataRef.Length - 1); i++)
                    {
                        pt = CalculatePoint(this.XdataRef[i], this.YdataRef[i]);
                        pt2 = CalculatePoint(this.XdataRef[i + 1], this.YdataRef[i + 1]);

                        ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, this.drawColorRef, bmpData1.Stride);
                    }
                }

				#endregion
				#region Nyq freq display

				if (ShowNyqFreq == true)
                {
                    double freqNyq = 0;
                    // Draws only the first multiple, 1 to 14, inside StartFreq..StopFreq, and
                    // remembers k and its column for the label later. Example: base 31700000 and a
                    // 60 to 70 MHz span skip k=1 (31.7 MHz) and draw k=2 at 63.4 MHz.
                    for (int k = 1; (k < 15) && DrawNyq == false; k++)
                    {
                        freqNyq = k * this.NyqFreq;
                        if ((freqNyq >= StartFreq) && (freqNyq <= StopFreq))
                        {
                            pt = CalculatePointFreq(freqNyq, yRangeStart);
                            pt2 = CalculatePointFreq(freqNyq, yRangeEnd);

                            ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, nyqColor, bmpData1.Stride);
                            
                            freqK = k;
                            mkXcoord = pt.X;
                            DrawNyq = true;
                        }
                    }
                }
				#endregion

                if (Xdata1 != null && Ydata1 != null)
                {
                    if (Curve1Enabled)
                    {

                        // data trace
                        for (Int32 i = InitialIndex; i < (Trace1Length - 1); i++)
                        {
                            // Consecutive samples are joined by clipped segments. Any exception,
                            // such as arrays shorter than Trace1Length, ends the rest of this
                            // block, but whatever was drawn before it is still blitted.
                            pt = CalculatePoint(Xdata1[i] + Xoffset, Ydata1[i]);
                            pt2 = CalculatePoint(Xdata1[i + 1] + Xoffset, Ydata1[i + 1]);

                            ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, drawCol, bmpData1.Stride);
                        }

                        // Markers are drawn after the trace so they stay on top of it.
                        if (Mk1Enabled)
                        {
                            DrawMk(Mk1Index, mk1Color);
                        }

                        if (Mk2Enabled)
                        {
                            DrawMk(Mk2Index, mk2Color);
                        }

                    }
                }

                // data MH trace
                if ((this.XdataMH != null) && (this.YdataMH != null))
                {
                    // The MH arrays run to their own length from InitialIndex, independent of
                    // Trace1Length.
                    for (Int32 i = InitialIndex; i < (this.XdataMH.Length - 1); i++)
                    {
                        pt = CalculatePoint(this.XdataMH[i], this.YdataMH[i]);
                        pt2 = CalculatePoint(this.XdataMH[i + 1], this.YdataMH[i + 1]);

                        ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, drawColorMH, bmpData1.Stride);
                    }
                }


                if ((Xdata2 != null) && (Ydata2 != null) && (FilterCurveEnabled == true))
                {
                    for (int i = InitialIndex; i < (this.Xdata2.Length - 1); i++)
                    {
                        pt = this.CalculatePoint(Xdata2[i], Ydata2[i]);
                        pt2 = this.CalculatePoint(Xdata2[i + 1], Ydata2[i + 1]);

                        ClipAndDrawLine(pt.X, pt.Y, pt2.X, pt2.Y, this.filterLineColor, bmpData1.Stride);
                    }

                }
                DrawTraceList();
				#endregion




            }
            catch (SystemException)
            {

            }




            // The whole client area is locked again and overwritten from rgbValues. bmpData1 is
            // reassigned here, so later DrawLine1 calls read this lock's Stride.
            bmpData1 = b_data1.LockBits(ClientRectangle,
                System.Drawing.Imaging.ImageLockMode.WriteOnly, b_data1.PixelFormat);

            this.ptr_data = bmpData1.Scan0;
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr_data, bytes_grid);
            b_data1.UnlockBits(bmpData1);

            g.DrawImage(b_data1, new Point(0, 0));

            g.Flush(FlushIntention.Flush);

            // Prints "f" for the first multiple and "kf" otherwise, then an "N" half a line lower
            // just right of it, near the bottom of the plot.
            if (ShowNyqFreq)
            {
                if (DrawNyq == true)
                {
                    String sy;
                    if (freqK == 1)
                    {
                        sy = "f";
                    }
                    else
                    {
                        sy = String.Format("{0}f", freqK);
                    }

                    g.DrawString(sy, this.fontAxis, CursorStringBrush, mkXcoord, (Height - BorderBottom - 2 * fontAxis.Height - 3));
                    size = g.MeasureString(sy, fontAxis);
                    g.DrawString("N", this.fontAxis, new SolidBrush(this.nyqColor), mkXcoord + size.Width - 2, (Height - BorderBottom - 2 * fontAxis.Height + (int)(0.5 * size.Height) - 3));
                }
            }

            // Builds a closed outline: up from the baseline at sample 0, along the trace, down to
            // the baseline at the last sample and back. It is filled with the semi-transparent
            // filler brush over the blitted frame. This code sits outside the try block, so
            // exceptions here propagate to the Paint caller.
            if (Xdata1 != null)
            {
                if (this.FillUnderTrace)
                {
                    GraphicsPath myGraphicsPath = new GraphicsPath();
                    myGraphicsPath.AddLine(CalculatePoint(Xdata1[0] + Xoffset, yRangeStart), CalculatePoint(Xdata1[0] + Xoffset, Ydata1[0]));

                    for (Int32 i = InitialIndex; i < (Trace1Length - 1); i++)
                    {
                        pt = CalculatePoint(Xdata1[i] + Xoffset, Ydata1[i]);
                        pt2 = CalculatePoint(Xdata1[i + 1] + Xoffset, Ydata1[i + 1]);

                        // Points are clamped to the plot rows instead of clipped, so out-of-range
                        // samples run the fill along the top or bottom edge.
                        if (pt.Y > b_bottom)
                        {
                            pt.Y = b_bottom;
                        }
                        if (pt2.Y > b_bottom)
                        {
                            pt2.Y = b_bottom;
                        }

                        if (pt.Y < borderTop)
                        {
                            pt.Y = borderTop;
                        }
                        if (pt2.Y < borderTop)
                        {
                            pt2.Y = borderTop;
                        }

                        // When two samples share a pixel column, the pair is added only if the
                        // second lies higher. A column of dense samples then adds just its upward
                        // strokes to the outline.
                        if (pt.X != pt2.X)
                        {
                            myGraphicsPath.AddLine(pt, pt2);
                        }
                        else
                        {
                            if (pt2.Y < pt.Y)
                            {
                                myGraphicsPath.AddLine(pt, pt2);
                            }
                        }
                    }

                    myGraphicsPath.AddLine(CalculatePoint(Xdata1[Trace1Length - 1] + Xoffset, Ydata1[Trace1Length - 1]),
                        CalculatePoint(Xdata1[Trace1Length - 1] + Xoffset, yRangeStart));

                    myGraphicsPath.AddLine(CalculatePoint(Xdata1[Trace1Length - 1] + Xoffset, yRangeStart),
                        CalculatePoint(Xdata1[0] + Xoffset, yRangeStart));

                    g.FillPath(this.fillUnderRegionBrush, myGraphicsPath);
                }
            }

			#region filter rect

			// draw central filter rect
                if (this.FilterRectVisible)
                {
                    // The top edge comes from YStop and the bottom from YStart. The fill spans
                    // from one pixel inside the left edge and is at least 2 pixels wide, so a very
                    // narrow band still shows.
                    pt = this.CalculatePoint(this.StartTuning1, this.YStart);
                    pt2 = this.CalculatePoint(this.StopTuning1, this.YStop);

                    Int32 width = pt2.X - pt.X - 1;
                    if (width < 2) width = 2;

                    g.FillRectangle(this.filterRectBrush, pt.X + 1, pt2.Y + 1, width, pt.Y - pt2.Y - 1);

                    // FilterRectType 1 draws a second band from StartTuning2..StopTuning2 with the
                    // same brush; those values were also clamped above.
                    if (this.FilterRectType == 1)
                    {
                        pt = this.CalculatePoint(this.StartTuning2, this.YStart);
                        pt2 = this.CalculatePoint(this.StopTuning2, this.YStop);

                        width = pt2.X - pt.X - 1;
                        if (width < 2) width = 2;

                        g.FillRectangle(this.filterRectBrush, pt.X + 1, pt2.Y + 1, width, pt.Y - pt2.Y - 1);
                    }

                }

				#endregion
				#region notch1 rect

				// draw notch1 rect
                if (Notch1CurveEnabled == true)
                {
                    if (DrawNotch1)
                    {
                        pt = this.CalculatePoint(Notch1Start, this.YStart);
                        pt2 = this.CalculatePoint(this.Notch1Stop, this.YStop);

                        // When both edges land in the same column, the stop edge moves one pixel
                        // right.
                        if (pt2.X == pt.X)
                            pt2.X = pt2.X + 1;
                        g.FillRectangle(this.notch1RectBrush, pt.X + 1, pt2.Y + 1, pt2.X - pt.X - 1, pt.Y - pt2.Y - 1);
                    }
                }

				#endregion
				#region notch2 rect

				// draw notch2 rect
                if (this.Notch2CurveEnabled == true)
                {
                    if (DrawNotch2)
                    {
                        pt = this.CalculatePoint(Notch2Start, YStart);
                        pt2 = this.CalculatePoint(Notch2Stop, YStop);

                        if (pt2.X == pt.X)
                            pt2.X = pt2.X + 1;
                        g.FillRectangle(this.notch2RectBrush, pt.X + 1, pt2.Y + 1, pt2.X - pt.X - 1, pt.Y - pt2.Y - 1);
                    }
                }

				#endregion


				#region notch lines labels

				// display notch1 string
                if (this.Notch1Active == true)
                {
                    pt = this.CalculatePoint(freqNotch1, YStop);
                    size = g.MeasureString(Notch1Str, this.MkFont);

                    if (DrawNotch1)
                    {
                        // Labels that would pass the right edge are pushed left to end at the
                        // control width. Notch 1 text sits 8 pixels below the top and notch 2 text
                        // 24 pixels below, so the two do not overlap.
                        if (pt.X + size.Width > Width) pt.X = Width - (int)size.Width;
                        g.DrawString(Notch1Str, MkFont, this.notch1Brush, pt.X, pt.Y + 8);
                    }

                    // display selection indicators
                    if (this.Notch1Selected == true)
                    {
                        if (DrawNotch1)
                        {
                            if (pt.X + size.Width > Width) pt.X = Width - (int)size.Width;
                            g.DrawRectangle(notch1Pen, pt.X, pt.Y + 8, size.Width, size.Height);
                        }
                    }
                }
                // display notch2 string
                if (Notch2Active == true)
                {
                    pt = this.CalculatePoint(freqNotch2, YStop);
                    size = g.MeasureString(Notch2Str, this.MkFont);

                    if (DrawNotch2)
                    {
                        if (pt.X + size.Width > Width) pt.X = Width - (int)size.Width;
                        g.DrawString(Notch2Str, this.MkFont, this.notch2Brush, pt.X, pt.Y + 24);
                    }

                    // display selection indicators
                    if (Notch2Selected == true)
                    {
                        if (DrawNotch2)
                        {
                            if (pt.X + size.Width > Width) pt.X = Width - (int)size.Width;
                            g.DrawRectangle(notch2Pen, pt.X, pt.Y + 24, size.Width, size.Height);
                        }
                    }
                }

				#endregion

				#region tuning labels

				// display central filter string
                if (this.DisplayTuningLabel)
                {
                    // The label is drawn only while Tuning is inside the x range. It sits at the
                    // top of the plot, is boxed in the tuning colour, and is pushed left to stay
                    // on screen.
                    if ((this.Tuning >= xRangeStart) && (this.Tuning <= xRangeEnd))
                    {
                        pt = this.CalculatePoint(this.Tuning, this.yRangeEnd);
                        size = g.MeasureString(this.DemodFreqStr, this.MkFont);

                        StatMemVertOffset = (int)size.Height;
                        if (pt.X + size.Width > Width) pt.X = Width - (int)size.Width;

                        using (Brush b = new SolidBrush(tuneLineColor))
                        {
                            using (Pen p = new Pen(b))
                            {
                                g.DrawRectangle(p, pt.X, pt.Y, size.Width, size.Height);
                                g.DrawString(this.DemodFreqStr, this.MkFont, b, pt.X, pt.Y);
                            }
                        }
                    }
                }
                else
                {
                    StatMemVertOffset = 0;
                }

				#endregion

				// The zoom band always spans the full plot height between the two x positions,
				// whichever way the drag went.
				if (DrawZoomRect)
                {

                    Point start, end;
                    start = this.StartZoomPoint;
                    end = this.StopZoomPoint;

                    if (start.X > end.X)
                    {
                        Point t;
                        t = start;
                        start = end;
                        end = t;
                    }

                    g.FillRectangle(new SolidBrush(Color.FromArgb(127, Color.LightBlue)), start.X, this.borderTop, end.X - start.X, this.Height - this.borderBottom - this.borderTop);
                }

				#region MKS
                // Marker text stacks at the top right, one row each for Mk1, Mk2 and the delta.
                // Each row's offset uses the height of its own string.
                if (Mk1Enabled)
                {
                    size = g.MeasureString(Mk1String, this.MkFont);
                    e.Graphics.DrawString(Mk1String, this.MkFont, new SolidBrush(this.mk1Color), bound_right - (int)size.Width - this.MkRightBorderDist, borderTop + this.MkTopBorderDist);
                }

                if (Mk2Enabled)
                {
                    size = g.MeasureString(Mk2String, this.MkFont);
                    e.Graphics.DrawString(Mk2String, this.MkFont, new SolidBrush(this.mk2Color), bound_right - (int)size.Width - this.MkRightBorderDist, borderTop + this.MkTopBorderDist + size.Height);
                }

                if (DeltaMkActive)
                {
                    size = g.MeasureString(DeltaMkString, this.MkFont);
                    e.Graphics.DrawString(DeltaMkString, MkFont, new SolidBrush(this.deltaMkColor), bound_right - (int)size.Width - MkRightBorderDist, borderTop + this.MkTopBorderDist + 2 * size.Height);
                }

				#endregion

				#region cursor 

				// Display cursor frequency info
                if (this.CursorStringEnabled)
                {
                    // Moves the text box inside the control by writing back into
                    // CursorStringPoint. The dark box is 4 pixels wider than the text.
                    size = g.MeasureString(this.CursorString, this.CursorStringFont);
                    Brush BackBrush = new SolidBrush(Color.FromArgb(64, 64, 64));

                    if (size.Width + this.CursorStringPoint.X > this.Width) CursorStringPoint.X = this.Width - (int)size.Width;
                    if (size.Height + this.CursorStringPoint.Y > this.Height) CursorStringPoint.Y = this.Height - (int)size.Height;

                    g.FillRectangle(BackBrush, this.CursorStringPoint.X, CursorStringPoint.Y, (int)size.Width + 4, (int)size.Height);
                    g.DrawString(this.CursorString, this.CursorStringFont, this.CursorStringBrush, this.CursorStringPoint.X, this.CursorStringPoint.Y);
                }

				#endregion

				#region bottom labels

				// display avg string
                if (this.BottomLabelsMode == 0)
                {
                    // Centres the bottom text in the bottom border. Example: Height 512, border 10
                    // and a 13-pixel font give 512 - 5 - 6 = 501.
                    int YStringCoord = Height - borderBottom/2 - AvgStringFont.Height/2;

                    if (PlotAvgDepthStr != "")
                    {
                        size = g.MeasureString(PlotAvgDepthStr, this.fontAxis);
                        g.DrawString(this.PlotAvgDepthStr, this.fontAxis, this.InfoStringBrush, (bound_right) - size.Width, YStringCoord);

                    }

                    g.DrawString(this.SpanString, this.fontAxis, this.InfoStringBrush, bound_left, YStringCoord);
                    size = g.MeasureString(this.XdivString, this.fontAxis);
                    // Mode 0 places SpanString at the left, FFtResString centred at a quarter of
                    // the plot width, XdivString at half, MAX HOLD at three quarters from the
                    // right, and PlotAvgDepthStr right-aligned. With a 1004-pixel plot the centres
                    // are 251, 502 and 763.
                    g.DrawString(this.XdivString, this.fontAxis, this.InfoStringBrush, (((bound_right) - (bound_left)) / 2) - size.Width / 2, YStringCoord);
                    size = g.MeasureString(this.FFtResString, this.fontAxis);
                    g.DrawString(this.FFtResString, this.fontAxis, this.InfoStringBrush, (((bound_right) - (bound_left)) / 4) - size.Width / 2, YStringCoord);

                    if (ShowMH)
                    {
                        size = g.MeasureString("MAX HOLD", this.fontAxis);
                        g.DrawString("MAX HOLD", this.fontAxis, this.InfoStringBrush, (bound_right) - ((((bound_right) - (bound_left)) / 4)) - size.Width / 2, YStringCoord);
                    }
                }

                if (this.BottomLabelsMode == 1)
                {
                    int YStringCoord = Height - borderBottom/2 - AvgStringFont.Height/2;

                    SizeF size_a;
                    SizeF size_b;
                    SizeF size_c;
                    SizeF size_d;
                    size_a = g.MeasureString(StartFreqStr, this.fontAxis);
                    size_b = g.MeasureString(StopFreqStr, this.fontAxis);
                    size_c = g.MeasureString(XdivString, this.fontAxis);
                    size_d = g.MeasureString(FFtResString, this.fontAxis);

                    if (this.StartFreqStr != "")
                    {
                        g.DrawString(StartFreqStr, this.fontAxis, this.InfoStringBrush, bound_left, YStringCoord);
                    }
                    if (this.StopFreqStr != "")
                    {
                        g.DrawString(StopFreqStr, this.fontAxis, this.InfoStringBrush, (bound_right) - size_b.Width, YStringCoord);
                    }

                    // The free width is split into three equal gaps between start, FFT resolution,
                    // x-division and stop. Example: a 1004-pixel plot with widths 70, 70, 60 and
                    // 120 leaves (1004 - 320) / 3 = 228 pixels per gap.
                    int CenterArea = (bound_right - bound_left - (int)size_a.Width - (int)size_b.Width - (int)size_c.Width - (int)size_d.Width) / 3;

                    if (this.FFtResString != "")
                    {
                        g.DrawString(this.FFtResString, this.fontAxis, this.InfoStringBrush, (bound_left + size_a.Width + CenterArea), YStringCoord);
                    }
                    if (XdivString != "")
                    {
                        g.DrawString(XdivString, this.fontAxis, this.InfoStringBrush, (bound_right - size_b.Width - CenterArea - size_c.Width), YStringCoord);
                    }
                }

                if (this.BottomLabelsMode == 2)
                {
                    int YStringCoord = Height - borderBottom/2 - AvgStringFont.Height/2;

                    SizeF size_a;
                    SizeF size_b;
                    SizeF size_c;
                    SizeF size_d;
                    size_a = g.MeasureString(SpanString, this.fontAxis);
                    size_b = g.MeasureString(CenterFreqStr, this.fontAxis);
                    size_c = g.MeasureString(XdivString, this.fontAxis);
                    size_d = g.MeasureString(FFtResString, this.fontAxis);

                    if (SpanString != "")
                    {
                        g.DrawString(SpanString, this.fontAxis, this.InfoStringBrush, bound_left, YStringCoord);
                    }
                    if (FFtResString != "")
                    {
                        g.DrawString(FFtResString, this.fontAxis, this.InfoStringBrush, bound_right - size_d.Width, YStringCoord);
                    }

                    // Same three-gap layout as mode 1, with span, centre, x-division and FFT
                    // resolution.
                    int CenterArea_ = (bound_right - bound_left - (int)size_a.Width - (int)size_b.Width - (int)size_c.Width - (int)size_d.Width) / 3;

                    if (CenterFreqStr != "")
                    {
                        g.DrawString(CenterFreqStr, this.fontAxis, this.InfoStringBrush, (bound_left + size_a.Width + CenterArea_), YStringCoord);
                    }
                    if (XdivString != "")
                    {
                        g.DrawString(XdivString, this.fontAxis, this.InfoStringBrush, (bound_right - size_d.Width - CenterArea_ - size_c.Width), YStringCoord);
                    }
                }

				#endregion
            
        }

        /// <summary>
        /// Constellation frame: restores the grid snapshot, draws a 7x7 star of four clipped lines
        /// through each point, and blits the buffer. It uses the same b_data1 and bmpData1 that
        /// InitGrid prepares, so the grid has to be built first.
        /// </summary>
        private void DrawDataConstellation(PaintEventArgs e)
        {
            Array.Copy(rgbGridValues, rgbValues, bytes_grid);

            Point pt;

            try
            {
                //=====draw constellation================================================

                // data traces
                if (this.ConstellationXdata != null && this.ConstellationYdata != null)
                {
                    for (Int32 i = 0; i < this.ConstellationXdata.Length; i++)
                    {
                        pt = CalculatePointConstellation(ConstellationXdata[i], ConstellationYdata[i]);

                        ClipAndDrawLine(pt.X - 3, pt.Y, pt.X + 3, pt.Y, this.drawColor, bmpData1.Stride);
                        ClipAndDrawLine(pt.X, pt.Y - 3, pt.X, pt.Y + 3, this.drawColor, bmpData1.Stride);
                        ClipAndDrawLine(pt.X - 3, pt.Y - 3, pt.X + 3, pt.Y + 3, this.drawColor, bmpData1.Stride);
                        ClipAndDrawLine(pt.X + 3, pt.Y - 3, pt.X - 3, pt.Y + 3, this.drawColor, bmpData1.Stride);
                    }
                }
            }
            catch (SystemException)
            {

            }
            //=========================================================================

            bmpData1 = b_data1.LockBits(ClientRectangle,
                System.Drawing.Imaging.ImageLockMode.WriteOnly, b_data1.PixelFormat);

            IntPtr ptr_data = bmpData1.Scan0;
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr_data, bytes_grid);
            b_data1.UnlockBits(bmpData1);

            e.Graphics.DrawImage(b_data1, new Point(0, 0));

            e.Graphics.Flush(FlushIntention.Flush);

        }




		/////////
		// Reference trace drawing
		/////////






        public void SetReference()
        {
            // Snapshots the current main trace, or the MH trace when ShowMH is set, into new
            // arrays. Later changes to the source arrays do not move the reference. Xdata1 and
            // Ydata1 must be non-null, because their lengths size the copy, and the MH arrays must
            // be at least that long.
            this.XdataRef = new double[Xdata1.Length];
            this.YdataRef = new double[Ydata1.Length];
            if (this.ShowMH==false)
            {
                Array.Copy(Xdata1, this.XdataRef, Xdata1.Length);
                Array.Copy(Ydata1, this.YdataRef, Ydata1.Length);
            }
            else
            {
                Array.Copy(XdataMH, this.XdataRef, Xdata1.Length);
                Array.Copy(YdataMH, this.YdataRef, Ydata1.Length);
            }
        }
        /// <summary>
        /// Clearing both arrays stops DrawData from drawing the reference trace.
        /// </summary>
        public void ResetReference()
        {
            this.XdataRef = null;
            this.YdataRef = null;
        }






        /// <summary>
        /// InitGrid must run before DrawData: it creates the buffers, bitmaps and scale cache that
        /// DrawData reads, and it does nothing when the grid is current.
        /// </summary>
        private void EVRIVEX_FastPlotterControl_Paint(object sender, PaintEventArgs e)
        {
            this.InitGrid(e);

            this.DrawData(e);
        }

        /// <summary>
        /// rgbGridValues holds the grid and labels snapshot, and bytes_grid is its length; every
        /// frame copies from them.
        /// </summary>
        byte[] rgbGridValues;
        int bytes_grid;
        /// <summary>
        /// Only flags are set here. The buffers are rebuilt at the new size on the next paint.
        /// </summary>
        private void EVRIVEX_FastPlotterControl_Resize(object sender, EventArgs e)
        {
            this.RedrawGrid();
            this.RedrawBG();
        }

        /// <summary>
        /// First sample index drawn for the main trace, reference trace, MH trace, Xdata2 trace and
        /// fill; markers below it are not drawn.
        /// </summary>
        public int InitialIndex;
        public bool Curve1Enabled;
        public bool FilterCurveEnabled;
        public bool Notch1CurveEnabled;
        public bool Notch2CurveEnabled;
        /// <summary>
        /// Plot-area pixel bounds set by InitGrid. Clipping, mapping and label placement read them.
        /// </summary>
        public int bound_left;
        public int bound_right;
        public int b_bottom;
        public int MKStringOrder;
        /// <summary>
        /// Main trace samples; their index pairs up with Ydata1 and with the marker indexes.
        /// </summary>
        public double[] Xdata1;        
        public double[] Ydata1;       
        public double[] Xdata2;       
        public double[] Ydata2;   
        public double[] Xdata3;       
        public double[] Ydata3;
        public double[] Xdata4;
        public double[] Ydata4;
        /// <summary>
        /// Filled by SetReference and cleared by ResetReference.
        /// </summary>
        public double[] XdataRef;
        public double[] YdataRef;
        /// <summary>
        /// Trace drawn in DrawColorMH whenever both arrays are set; SetReference copies from it
        /// when ShowMH is true.
        /// </summary>
        public double[] XdataMH;
        public double[] YdataMH;
    }
}
