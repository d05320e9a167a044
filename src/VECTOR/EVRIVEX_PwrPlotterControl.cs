/*
 * Draws a power trace over a value/division grid as a double-buffered WinForms control, or a text
 * panel of status values when NoGraph is set. Each Paint runs InitGrid, then DrawData, then
 * DrawMkLabels, and this order matters. InitGrid rebuilds the cached grid pixels (rgbGridValues)
 * and the plot bounds only when SetGrid is set, which happens in the constructor, on Resize and
 * through RedrawGrid. DrawData copies those cached bytes into rgbValues, rasterises the trigger
 * line, trace and markers into that byte array with integer line walks, and copies it into b_data1
 * before text is drawn with GDI+. Callers feed samples through InitData and AddData, which keep
 * Ydata, TraceStartIndex and TraceLength in step for the two fill modes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using mcl_pm64;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using System.CodeDom.Compiler;
using System.Drawing.Drawing2D;

namespace VECTOR
{
    public class EVRIVEX_PwrPlotterControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Number of grid divisions on each axis; divY also sets the value span of the plot, divY *
        /// PointPerDiv.
        /// </summary>
        int divX = 10;
        int divY = 10;

        /// <summary>
        /// Pixel margins around the plot area; InitGrid turns them into bound_left, bound_right,
        /// b_top and b_bottom.
        /// </summary>
        int borderLeft = 10;
        int borderRight = 10;
        int borderBottom = 10;

        /// <summary>
        /// Chooses where DrawMkLabels stacks the marker readout strings.
        /// </summary>
        public EVRIVEX_PwrPlotterControl.MarkerLayouts MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.TwoColumnsTop;
        /// <summary>
        /// Gap in pixels between the right edge of each y-axis label and bound_left.
        /// </summary>
        public int LabelBorder = 8;

        int borderTop = 10;
        /// <summary>
        /// Data range mapped onto bound_left..bound_right by CalculatePoint; when start equals end,
        /// the grid and markers fall back to even spacing by pixel or by sample index.
        /// </summary>
        double xRangeStart = 0;
        double xRangeEnd = 400;
        /// <summary>
        /// Drawn centred under the plot by DrawData when not empty.
        /// </summary>
        string pointPerDivString = "xxxMHz/Div";
        /// <summary>
        /// The constructor fills seven empty slots; DrawMkLabels reads indexes 6 down to 0 and
        /// draws only non-empty entries, so the list must keep at least seven items.
        /// </summary>
        public List<string> DeltaMkStringList = new List<string>(7);
        public double msPointPeriod = 2.0f;
        string powerString = "Power: 107 dBµV";
        string rxAttString = "RX Atten: 10 dB";
        public string stopTimeString = "";
        /// <summary>
        /// Value drawn as a horizontal line when ViewTrigger is true.
        /// </summary>
        public double TrigLevel = 0.0f;
        public bool ViewTrigger = false;
        /// <summary>
        /// Division, counted up from the bottom grid line, at which RefLevel sits: GridMin =
        /// RefLevel - RefPosition * PointPerDiv. For example, RefLevel 0, RefPosition 10,
        /// PointPerDiv 5 and divY 10 give a grid from -50 at the bottom to 0 at the top.
        /// </summary>
        public double RefPosition = 10;
        /// <summary>
        /// Value units per vertical division.
        /// </summary>
        public double PointPerDiv = 5;
        /// <summary>
        /// Selects the axis title and number format used in DrawLabels.
        /// </summary>
        public TracePwrUnits DataFormat = TracePwrUnits.dBm;
        /// <summary>
        /// Colour of the trace, the marker triangles, the marker text and the y-axis labels.
        /// </summary>
        public Color DataDrawColor = Color.Yellow; 
        public bool MkOnScreen = true;
        public bool EnableDeltaMarkerStr = true;
        public bool ShowCalStatus = true;
        /// <summary>
        /// Selects how InitData and AddData fill Ydata: from the left (Begin) or entering at the
        /// right (End).
        /// </summary>
        public PowerPlotStartPosition PlotStartPosition = PowerPlotStartPosition.End;

        /// <summary>
        /// With ZoomEnabled, DrawData draws every Ydata sample instead of the filled range, and
        /// with DrawZoomRect it also shades the band between the zoom points.
        /// </summary>
        public bool DrawZoomRect = false;
        public bool ZoomEnabled = false;

        private Color bkgColor = Color.Black;
        private Color refColor1 = Color.Khaki;
        private Color refColor2 = Color.LightCoral;
        private Color gridColor = Color.Gray;
        private Color refLineColor = Color.White;
        private Color noteColor = Color.Lime;
        private Color noteColor2 = Color.Cyan;
        private Color pkColor = Color.OrangeRed;
        private Color avColor = Color.DodgerBlue;

        /// <summary>
        /// Pixel positions of the zoom selection; only their X values are used, and DrawData swaps
        /// them if they are reversed.
        /// </summary>
        public System.Drawing.Point StartZoomPoint;
        public System.Drawing.Point StopZoomPoint;

        /// <summary>
        /// Pixel limits of the plot area set by InitGrid; CalculatePoint and ClipAndDrawLine depend
        /// on them, so they hold zero until the first paint.
        /// </summary>
        public int bound_left;
        public int bound_right;
        public int b_top;
        public int b_bottom;
        /// <summary>
        /// Parallel sample arrays: Ydata holds values and Xdata their x positions; DrawData indexes
        /// Xdata with Ydata indexes, so Xdata must be at least as long as the range drawn.
        /// </summary>
        public double[] Xdata;
        public double[] Ydata;
        public double RefLevel = 0;

        Font fontAxis = new Font("Arial", 10);
        Font fontMarker = new System.Drawing.Font("Courier", 10);

        /// <summary>
        /// Half-width in pixels of the marker triangle and length of the trigger tick.
        /// </summary>
        int MkSize = 5;
        public bool CwLabelVisible = false;
        public int CalStatus = 0;
        public string StrDemo = "";
        public bool ExtRef = false;
        /// <summary>
        /// DrawOffsetMk draws its triangle only when this value lies inside the x range.
        /// </summary>
        public double HOffset;

        /// <summary>
        /// Eight markers created by CreateMarkers; the loops that draw them count 0..7 directly, so
        /// the array must keep exactly eight entries.
        /// </summary>
        public Marker[] markers;


        /// <summary>
        /// In Begin mode TraceLength counts filled samples from index 0 and TraceStartIndex stays
        /// 0; in End mode TraceLength stays Ydata.Length and TraceStartIndex is the first filled
        /// index, moving down from Ydata.Length to 0. DrawData draws segments from TraceStartIndex
        /// to TraceLength - 1.
        /// </summary>
        public int TraceStartIndex = 0;
        public int TraceLength = 0;

        /// <summary>
        /// Status buffer read at fixed byte offsets by DrawInfoPower; the highest offset read is
        /// 117, so it must keep at least 118 bytes.
        /// </summary>
        public byte[] InfoBatteria = new byte[128];

        /// <summary>
        /// When true, InitGrid paints only the background and DrawData shows the DrawInfoPower text
        /// panel instead of the trace.
        /// </summary>
        public bool NoGraph = false;

        private System.ComponentModel.IContainer components = null;

        public EVRIVEX_PwrPlotterControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // All painting happens in the Paint handler onto a double buffer, so the background is
            // not erased separately and the frame is shown without flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Small placeholder array so InitData and AddData can run before a caller assigns real
            // sample storage.
            Ydata = new double[4];
            CreateMarkers();

            // Creates the seven slots that DrawMkLabels reads by index.
            for (int i = 0; i < 7; i++)
                DeltaMkStringList.Add("");

            // Makes the first Paint build the grid buffers; DrawData copies rgbGridValues and
            // writes into b_data1, and both exist only after InitGrid has run once with this flag
            // set.
            SetGrid = true;
        }
        /// <summary>
        /// Replaces the marker array with eight new Marker objects.
        /// </summary>
        private void CreateMarkers()
        {
            markers = new Marker[8];
            for (int i = 0; i < markers.Length; i++)
            {
                markers[i] = new Marker();
            }
        }
       
        #region Public Properties
        /// <summary>
        /// Unlike the other axis setters, this one does not call Invalidate; like all grid
        /// settings, the new value appears only when InitGrid next rebuilds the grid.
        /// </summary>
        [CategoryAttribute("Axis")]
        public int DivX
        {
            get
            {
                return divX;
            }
            set
            {
                divX = value;
            }
        }
        [CategoryAttribute("Axis")]
        public int DivY
        {
            get
            {
                return divY;
            }
            // Invalidate repaints at once, but the grid lines move only after RedrawGrid or a
            // resize sets SetGrid.
            set
            {
                divY = value;
                Invalidate();
            }
        }
        [CategoryAttribute("Axis")]
        public int BorderLeft
        {
            get
            {
                return borderLeft;
            }
            set
            {
                borderLeft = value;
                Invalidate();
            }
        }
        [CategoryAttribute("Axis")]
        public int BorderRight
        {
            get
            {
                return borderRight;
            }
            set
            {
                borderRight = value;
                Invalidate();
            }
        }
        [CategoryAttribute("Axis")]
        public int BorderBottom
        {
            get
            {
                return borderBottom;
            }
            set
            {
                borderBottom = value;
                Invalidate();
            }
        }
        [CategoryAttribute("Axis")]
        public int BorderTop
        {
            get
            {
                return borderTop;
            }
            set
            {
                borderTop = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Grid colours are baked into the cached grid bytes, so changes show after the next grid
        /// rebuild; text colours show on the next paint.
        /// </summary>
        [CategoryAttribute("Colors")]
        public Color BkgColor
        {
            get
            {
                return bkgColor;
            }
            set
            {
                bkgColor = value;
            }
        }

        [CategoryAttribute("Colors")]
        public Color RefColor1
        {
            get
            {
                return refColor1;
            }
            set
            {
                refColor1 = value;
            }
        }

        [CategoryAttribute("Colors")]
        public Color RefColor2
        {
            get
            {
                return refColor2;
            }
            set
            {
                refColor2 = value;
            }
        }


        [CategoryAttribute("Colors")]
        public Color GridColor
        {
            get
            {
                return gridColor;
            }
            set
            {
                gridColor = value;
            }
        }

        [CategoryAttribute("Colors")]
        public Color RefLineColor
        {
            get
            {
                return refLineColor;
            }
            set
            {
                refLineColor = value;
            }
        }
        [CategoryAttribute("Colors")]
        public Color NoteColor
        {
            get
            {
                return noteColor;
            }
            set
            {
                noteColor = value;
            }
        }
        [CategoryAttribute("Colors")]
        public Color NoteColor2
        {
            get
            {
                return noteColor2;
            }
            set
            {
                noteColor2 = value;
            }
        }
        [CategoryAttribute("Colors")]
        public Color PkColor
        {
            get
            {
                return pkColor;
            }
            set
            {
                pkColor = value;
            }
        }
        [CategoryAttribute("Colors")]
        public Color AvColor
        {
            get
            {
                return avColor;
            }
            set
            {
                avColor = value;
            }
        }

        /// <summary>
        /// Changing the range moves the trace at once, but the vertical grid lines move only on the
        /// next grid rebuild.
        /// </summary>
        [CategoryAttribute("Axis"),
        DescriptionAttribute("The start of the data range on the x axis")]
        public double XStart
        {
            get
            {
                return xRangeStart;
            }
            set
            {
                xRangeStart = value;
            }
        }
        [CategoryAttribute("Axis")]
        public double XStop
        {
            get
            {
                return xRangeEnd;
            }
            set
            {
                xRangeEnd = value;
            }
        }
        [CategoryAttribute("Axis")]
        public string PointDivString
        {
            get
            {
                return pointPerDivString;
            }
            set
            {
                pointPerDivString = value;
            }
        }
        [CategoryAttribute("Labels")]
        public string PowerString
        {
            get
            {
                return powerString;
            }
            set
            {
                powerString = value;
            }
        }
        [CategoryAttribute("Labels")]
        public string RxAttString
        {
            get
            {
                return rxAttString;
            }
            set
            {
                rxAttString = value;
            }
        }

        /// <summary>
        /// Besides the axis labels, this font's Height sets the line spacing of every marker and
        /// delta-marker list, even where FontMarker draws the text.
        /// </summary>
        [CategoryAttribute("Labels")]
        public Font FontAxis
        {
            get
            {
                return fontAxis;
            }
            set
            {
                fontAxis = value;
                Invalidate();
            }
        }
      
        [CategoryAttribute("Labels")]
        public Font FontMarker
        {
            get
            {
                return fontMarker;
            }
            set
            {
                fontMarker = value;
                Invalidate();
            }
        }
        #endregion

        #region Public API
        /// <summary>
        /// Empties the trace for the current fill mode and fills every sample with RefLevel -
        /// PointPerDiv * DivY; for RefLevel 0, PointPerDiv 5 and DivY 10 that is -50.
        /// </summary>
        public void InitData()
        {
            // Begin mode: nothing filled yet, and samples will be appended from index 0.
            if (PlotStartPosition == PowerPlotStartPosition.Begin)
            {
                TraceStartIndex = 0;
                TraceLength = 0;
            }
            // End mode: a start index equal to the length means no sample is filled yet; samples
            // enter at the last index.
            if (PlotStartPosition == PowerPlotStartPosition.End)
            {
                TraceStartIndex = Ydata.Length;
                TraceLength = Ydata.Length;
            }

            double GridMin = RefLevel - PointPerDiv * DivY;
            for (int i = 0; i < Ydata.Length; i++)
            {
                Ydata[i] = GridMin;
            }
        }
        /// <summary>
        /// Begin mode appends at TraceLength until the array is full, then shifts everything left
        /// by one and writes the newest sample last. End mode shifts the filled tail left by one,
        /// extends it by one, and always writes the newest sample at the last index. Example with
        /// length 4 in End mode: the first call copies nothing, the start index becomes 3 and
        /// Ydata[3] is set; the second moves Ydata[3] to Ydata[2], the start index becomes 2, and
        /// the new value goes to Ydata[3].
        /// </summary>
        public void AddData(double NewMeas)
        {
            if (PlotStartPosition == PowerPlotStartPosition.Begin)
            {
                // Same effect as the next branch; both write index TraceLength and then count it.
                if (TraceLength == 0)
                {
                    Ydata[TraceLength] = NewMeas;
                    TraceLength++;
                }
                else if (TraceLength < Ydata.Length)
                {
                    TraceLength++;
                    Ydata[TraceLength - 1] = NewMeas;
                }
                else
                {
                    // Array.Copy handles the overlapping source and destination within one array,
                    // so the one-place shift keeps order.
                    Array.Copy(Ydata, 1, Ydata, 0, Ydata.Length - 1);
                    Ydata[TraceLength - 1] = NewMeas;
                }
            }
            if (PlotStartPosition == PowerPlotStartPosition.End)
            {
                if (TraceStartIndex > 0)
                {
                    // Number of filled samples, from TraceStartIndex to the end, that move down
                    // one slot.
                    int len = Ydata.Length - TraceStartIndex;
                    Array.Copy(Ydata, TraceStartIndex, Ydata, TraceStartIndex - 1, len);
                    TraceStartIndex--;
                }
                else
                {
                    Array.Copy(Ydata, 1, Ydata, 0, Ydata.Length - 1);
                }
                Ydata[Ydata.Length - 1] = NewMeas;
            }
        }

        /// <summary>
        /// Picks a unit prefix by size and scales to it with three decimals; for example 2.5e-4 is
        /// below 1e-3, so it becomes 250.000 µW. Zero and negative values fall into the first
        /// branch and are shown in nW.
        /// </summary>
        static string FormatWattMeas(double val)
        {
            string temp = "";
            if (val < 1e-6)
            {
                val /= 1e-9;
                temp = val.ToString("##0.000") + "nW";
            }
            else
            if (val < 1e-3)
            {
                val /= 1e-6;
                temp = val.ToString("##0.000") + "µW";
            }
            else
            if (val < 1)
            {
                val /= 1e-3;
                temp = val.ToString("##0.000") + "mW";
            }
            else
            {
                temp = val.ToString("##0.000") + "W";
            }
            return temp;
        }
        #endregion

        /// <summary>
        /// Maps a data point to pixels: x goes linearly from xRangeStart..xRangeEnd onto
        /// bound_left..bound_right (borderLeft equals bound_left after InitGrid), and y from
        /// GridMin at b_bottom up to GridMax at borderTop. Example: GridMin -50, GridMax 0,
        /// b_bottom 500 and borderTop 10 map y = -25 to 500 - 0.5 * 490 = 255. An equal x range
        /// gives a non-finite value, Convert.ToInt32 throws, and the method returns Point.Empty,
        /// which is (0,0).
        /// </summary>
        public Point CalculatePoint(double x, double y)
        {
            Point p = new Point();

            double GridMin = RefLevel - RefPosition * PointPerDiv;
            double GridMax = GridMin + divY * PointPerDiv;

            try
            {
                p.X = Convert.ToInt32(bound_left + ((x - xRangeStart) / (xRangeEnd - xRangeStart)) * (bound_right - borderLeft));
                p.Y = Convert.ToInt32(b_bottom - ((y - GridMin) / (GridMax - GridMin)) * (b_bottom - borderTop));

                return p;
            }
            catch (Exception)
            {
                return Point.Empty;
            }
        }

        /// <summary>
        /// Pixel remainders left after dividing the plot width and height into whole divisions.
        /// </summary>
        int r_x;
        int r_y;
     
        /// <summary>
        /// Only sets the flag; the grid is rebuilt on the next Paint, which this call does not
        /// request.
        /// </summary>
        public void RedrawGrid() { SetGrid = true; }
        bool SetGrid = false;
        /// <summary>
        /// b_grid holds the rendered grid with labels; b_data1 is a copy of it that receives each
        /// finished frame from rgbValues.
        /// </summary>
        private Bitmap b_grid;
        private Bitmap b_data;
        private Bitmap b_data1;
        BitmapData bmpGridData;
        BitmapData bmpData1;
        /// <summary>
        /// When SetGrid is set, rebuilds the grid as raw 32-bit pixels: it computes the plot
        /// bounds, fills the background, draws horizontal, vertical and bottom lines, writes the
        /// bytes back, adds the y-axis labels with GDI+, and then reads the labelled image back
        /// into rgbGridValues. Each later frame starts from that copy, so labels survive without
        /// being drawn again. Both buffers are sized Stride * Height from the current control size.
        /// </summary>
        private void InitGrid(System.Windows.Forms.PaintEventArgs e)
        {
            if (SetGrid == true)
            {
                double GridMin = RefLevel - RefPosition * PointPerDiv;

                Bitmap b = new Bitmap(this.Width, this.Height);
                // The height remainder moves b_bottom up so each division spans the same whole
                // number of pixels. Example: Height 512 with 10-pixel borders and divY 10 leaves
                // 492 % 10 = 2, so b_bottom = 500 and stepY = 49.
                r_x = (this.Width - borderLeft - borderRight) % divX;
                r_y = (this.Height - borderTop - BorderBottom) % divY;

                bound_left = borderLeft;
                bound_right = this.Width - borderRight;
                b_top = borderTop;
                b_bottom = this.Height - BorderBottom - r_y;

                b_grid?.Dispose();
                b_grid = new Bitmap(b, this.Width, this.Height);
                b.Dispose();
                b_data?.Dispose();
                b_data = new Bitmap(this.Width, this.Height);
                // The loops below step 4 bytes per pixel in B, G, R, A order, which matches the
                // 32-bit ARGB format of a new Bitmap.
                bmpGridData = b_grid.LockBits(new Rectangle(0, 0, this.Width, this.Height), ImageLockMode.ReadWrite, b_grid.PixelFormat);
                IntPtr gridPtr = bmpGridData.Scan0;
                bytes_grid = (bmpGridData.Stride) * b_grid.Height;
                rgbGridValues = new byte[bytes_grid];
                // Working buffer of the same size that DrawData refills from rgbGridValues on
                // every frame.
                rgbValues = new byte[bytes_grid];
                Marshal.Copy(gridPtr, rgbGridValues, 0, bytes_grid);


                // Writes the background colour, alpha included, into every pixel.
                for (int i = 0; i < rgbGridValues.Length; i += 4)
                {
                    rgbGridValues[i] = bkgColor.B;
                    rgbGridValues[i + 1] = bkgColor.G;
                    rgbGridValues[i + 2] = bkgColor.R;
                    rgbGridValues[i + 3] = bkgColor.A;
                }

                b_data1?.Dispose();
                if (NoGraph == false)
                {
                    double gridStepX = (xRangeEnd - xRangeStart) / divX;

                    int stepY = Convert.ToInt32((double)(this.Height - borderTop - BorderBottom - r_y) / divY);
                    // Draws divY horizontal lines from the top, one every stepY rows; row i equals
                    // divY - RefPosition is drawn in the reference colour. With divY 10 and
                    // RefPosition 10 that is the top line, and a non-integer RefPosition never
                    // matches.
                    for (int i = 0; i < divY; i++)
                    {
                        //draw line at ref level
                        if (i == (divY) - RefPosition)
                        {
                            for (int j = 4 * borderLeft; j < 4 * bound_right; j += 4)
                            {
                                rgbGridValues[(borderTop) * bmpGridData.Stride + i * stepY * bmpGridData.Stride + j] = refLineColor.B;
                                rgbGridValues[(borderTop) * bmpGridData.Stride + i * stepY * bmpGridData.Stride + j + 1] = refLineColor.G;
                                rgbGridValues[(borderTop) * bmpGridData.Stride + i * stepY * bmpGridData.Stride + j + 2] = refLineColor.R;
                            }
                        }
                        else  //draw small lines from borderLeft to bound_right
                        {
                            for (int j = 4 * borderLeft; j < 4 * bound_right; j += 4)
                            {
                                rgbGridValues[(borderTop) * bmpGridData.Stride + i * stepY * bmpGridData.Stride + j] = gridColor.B;
                                rgbGridValues[(borderTop) * bmpGridData.Stride + i * stepY * bmpGridData.Stride + j + 1] = gridColor.G;
                                rgbGridValues[(borderTop) * bmpGridData.Stride + i * stepY * bmpGridData.Stride + j + 2] = gridColor.R;
                            }
                        }
                    }
                    //draw right vertical line
                    for (int i = b_top; i <= b_bottom; i++)
                    {
                        rgbGridValues[(4 * bound_right) + (i * bmpGridData.Stride)] = gridColor.B;
                        rgbGridValues[(4 * bound_right) + (i * bmpGridData.Stride) + 1] = gridColor.G;
                        rgbGridValues[(4 * bound_right) + (i * bmpGridData.Stride) + 2] = gridColor.R;
                    }
                    // Vertical lines at the x of each division start, found through CalculatePoint
                    // so they line up with the trace; i = 0 is the left edge, and the right edge
                    // is drawn above.
                    if (xRangeEnd != xRangeStart)
                    {
                        for (int i = 0; i < divX; i++)
                        {
                            int x = CalculatePoint(xRangeStart + (gridStepX * i), GridMin).X;
                            for (int j = borderTop; j <= b_bottom; j++)
                            {
                                rgbGridValues[(4 * x) + (j * bmpGridData.Stride)] = gridColor.B;
                                rgbGridValues[(4 * x) + (j * bmpGridData.Stride) + 1] = gridColor.G;
                                rgbGridValues[(4 * x) + (j * bmpGridData.Stride) + 2] = gridColor.R;
                            }
                        }
                    }
                    else
                        if (xRangeEnd == xRangeStart)
                        {
                            double StepPixGrid = (double)(bound_right - bound_left) / divX;
                            for (int i = 0; i < divX; i++)
                            {
                                int x = bound_left + Convert.ToInt32(StepPixGrid * i);
                                for (int j = borderTop; j <= b_bottom; j++)
                                {
                                    rgbGridValues[(4 * x) + (j * bmpGridData.Stride)] = gridColor.B;
                                    rgbGridValues[(4 * x) + (j * bmpGridData.Stride) + 1] = gridColor.G;
                                    rgbGridValues[(4 * x) + (j * bmpGridData.Stride) + 2] = gridColor.R;
                                }
                            }
                        }
                    // Bottom line, including column bound_right; it takes the reference colour
                    // when RefPosition is 0, because the reference level then sits on the bottom.
                    for (int i = 4 * borderLeft; i <= 4 * bound_right; i += 4)
                    {
                        if (RefPosition == 0)
                        {
                            rgbGridValues[((b_bottom) * bmpGridData.Stride) + i] = refLineColor.B;
                            rgbGridValues[((b_bottom) * bmpGridData.Stride) + i + 1] = refLineColor.G;
                            rgbGridValues[((b_bottom) * bmpGridData.Stride) + i + 2] = refLineColor.R;
                        }
                        else
                        {
                            rgbGridValues[((b_bottom) * bmpGridData.Stride) + i] = gridColor.B;
                            rgbGridValues[((b_bottom) * bmpGridData.Stride) + i + 1] = gridColor.G;
                            rgbGridValues[((b_bottom) * bmpGridData.Stride) + i + 2] = gridColor.R;
                        }
                    }

                    // to mem
                    Marshal.Copy(rgbGridValues, 0, gridPtr, bytes_grid);
                    b_grid.UnlockBits(bmpGridData);
                    e.Graphics.DrawImage(b_grid, 0, 0);
                    // Labels are drawn onto b_grid itself, so they become part of the cached
                    // image.
                    Graphics gr = Graphics.FromImage(b_grid);
                    DrawLabels(gr);
                    gr.Dispose();
                    // Copies the labelled grid into b_data1 and reads its pixels back, so
                    // rgbGridValues now holds grid plus labels.
                    b_data1 = new Bitmap(b_grid);
                    bmpData1 = b_data1.LockBits(new Rectangle(0, 0, this.Width, this.Height), ImageLockMode.ReadWrite, b_data1.PixelFormat);
                    IntPtr Ptr = bmpData1.Scan0;
                    Marshal.Copy(Ptr, rgbGridValues, 0, bytes_grid);
                    b_data1.UnlockBits(bmpData1);
                }
                else
                {
                    Marshal.Copy(rgbGridValues, 0, gridPtr, bytes_grid);
                    b_grid.UnlockBits(bmpGridData);
                    e.Graphics.DrawImage(b_grid, 0, 0);
                    b_data1 = new Bitmap(b_grid);
                    bmpData1 = b_data1.LockBits(new Rectangle(0, 0, this.Width, this.Height), ImageLockMode.ReadWrite, b_data1.PixelFormat);
                    IntPtr Ptr = bmpData1.Scan0;
                    Marshal.Copy(Ptr, rgbGridValues, 0, bytes_grid);
                    b_data1.UnlockBits(bmpData1);

                }
                e.Graphics.Flush(FlushIntention.Flush);

                // Clearing the flag makes later paints reuse the cached bytes until RedrawGrid or
                // a resize.
                SetGrid = false;
            }
        }

        /// <summary>
        /// Outlines a small triangle with its tip at the given point, drawn into rgbValues in
        /// NoteColor and only when HOffset is inside the x range.
        /// </summary>
        private void DrawOffsetMk(int p1X, int p1Y)
        {
            if ((HOffset >= xRangeStart) && (HOffset <= xRangeEnd))
            {
                int leftX = p1X - 3;
                int topY = p1Y - 8;
                int rightX = p1X + 3;
                DrawLine(p1X, p1Y, leftX, topY, NoteColor.R, NoteColor.B, NoteColor.G, bmpData1.Stride);
                DrawLine(leftX, topY, rightX, topY, NoteColor.R, NoteColor.B, NoteColor.G, bmpData1.Stride);
                DrawLine(rightX, topY, p1X, p1Y, NoteColor.R, NoteColor.B, NoteColor.G, bmpData1.Stride);
            }
        }

        /// <summary>
        /// Takes the marker's sample index from FreqVectorIdx.UiVal and draws a filled triangle
        /// whose tip touches the sample, but only when the index exists and the sample lies inside
        /// both the x range and the visible value span.
        /// </summary>
        private void DrawMk(int MkIdx)
        {
            double GridMin = RefLevel - PointPerDiv * RefPosition;
            double GridMax = GridMin + divY * PointPerDiv;

            int idx = markers[MkIdx].FreqVectorIdx.UiVal;
            if ((idx >= 0) && (idx < Xdata.Length) && (Xdata != null) && (Ydata != null) && (Xdata[idx] >= xRangeStart) && (Xdata[idx] <= xRangeEnd) && (Ydata[idx] >= GridMin) && (Ydata[idx] <= GridMax))
            {
                Point marker = new Point();

                if (xRangeEnd != xRangeStart)
                {
                    marker = CalculatePoint(Xdata[idx], Ydata[idx]);
                }
                else
                {
                    // With a zero x range, places the marker by sample index: the plot width is
                    // divided over Ydata.Length - 1 steps. Example: width 1024, borders 10 and 101
                    // samples give 10.04 pixels per step, so index 50 lands at x = 512.
                    double YstepPix = ((double)(this.Width - borderRight - borderLeft)) / (Ydata.Length - 1);
                    marker.X = Convert.ToInt32(borderLeft + (YstepPix * idx));
                    marker.Y = Convert.ToInt32(b_bottom - ((Ydata[idx] - GridMin) / (GridMax - GridMin)) * (b_bottom - borderTop));
                }

                int rightX = marker.X + MkSize;
                int topY = marker.Y - MkSize;
                int leftX = marker.X - MkSize;

                // The two sides and the rows between them: row i above the tip spans 2 * i + 1
                // pixels, so the rows fill the triangle.
                DrawLine(marker.X, marker.Y, rightX, topY, DataDrawColor.R, DataDrawColor.B, DataDrawColor.G, bmpData1.Stride);
                for (int i = 1; i <= MkSize; i++)
                    DrawLine(marker.X - i, marker.Y - i, marker.X + i, marker.Y - i, DataDrawColor.R, DataDrawColor.B, DataDrawColor.G, bmpData1.Stride);
                DrawLine(leftX, topY, marker.X, marker.Y, DataDrawColor.R, DataDrawColor.B, DataDrawColor.G, bmpData1.Stride);
            }
        }

        /// <summary>
        /// Integer line walk from (x0,y0) to (x1,y1) that writes B, G and R straight into rgbValues
        /// at y * Stride + x * 4, leaving alpha as it is. A zero-length line draws nothing, and
        /// pixels whose byte offset falls outside the buffer, or at offset 0, are skipped; there is
        /// no other clipping. Example (0,0) to (4,2): dx 4, dy 2, err starts at 0, and the pixels
        /// set are (0,0), (1,1), (2,1), (3,2), (4,2).
        /// </summary>
        private void DrawLine(int x0, int y0, int x1, int y1, byte r, byte b, byte g, int Stride)
        {
            if ((x0 == x1) && (y0 == y1))
                return;

            int bytesPerPixel = 4;
            int dx = x1 - x0;
            int sx = dx > 0 ? 1 : -1;
            if (dx < 0)
                dx = -dx;
            int dy = y1 - y0;
            int sy = dy > 0 ? 1 : -1;
            if (dy < 0)
                dy = -dy;
            int dx2 = dx << 1;
            int dy2 = dy << 1;
            int err;
            int tmp;

            // Shallow line: x advances every step, and y advances whenever the error term reaches
            // zero.
            if (dy <= dx)
            {
                err = dy2 - dx;
                for (int k = 0; k <= dx; k++)
                {
                    int pos = y0 * Stride + x0 * bytesPerPixel;
                    if ((pos < rgbValues.Length - 2) && (pos > 0))
                    {
                        rgbValues[pos] = b;
                        rgbValues[pos + 1] = g;
                        rgbValues[pos + 2] = r;
                    }
                    while (err >= 0)
                    {
                        y0 += sy;
                        err -= dx2;
                    }
                    x0 += sx;
                    err += dy2;
                }
                return;
            }

            // steep line: swap the roles of x and y
            tmp = x0; x0 = y0; y0 = tmp;
            tmp = dx; dx = dy; dy = tmp;
            tmp = dx2; dx2 = dy2; dy2 = tmp;
            tmp = sx; sx = sy; sy = tmp;

            err = dy2 - dx;
            for (int k = 0; k <= dx; k++)
            {
                int pos = x0 * Stride + y0 * bytesPerPixel;
                if ((pos < rgbValues.Length - 2) && (pos > 0))
                {
                    rgbValues[pos] = b;
                    rgbValues[pos + 1] = g;
                    rgbValues[pos + 2] = r;
                }
                while (err >= 0)
                {
                    y0 += sy;
                    err -= dx2;
                }
                x0 += sx;
                err += dy2;
            }
        }

        /// <summary>
        /// Same walk as DrawLine, but it counts only pixels inside the buffer and draws dash_l1 of
        /// them, then skips dash_l2, repeating. Example: 4 and 2 give on, on, on, on, off, off.
        /// </summary>
        private void DrawLineDashed(int x0, int y0, int x1, int y1, byte r, byte b, byte g, int Stride, int dash_l1, int dash_l2)
        {
            if ((x0 == x1) && (y0 == y1))
                return;

            int bytesPerPixel = 4;
            int dashCount = 0;
            bool drawPixel = true;
            int dx = x1 - x0;
            int sx = dx > 0 ? 1 : -1;
            if (dx < 0)
                dx = -dx;
            int dy = y1 - y0;
            int sy = dy > 0 ? 1 : -1;
            if (dy < 0)
                dy = -dy;
            int dx2 = dx << 1;
            int dy2 = dy << 1;
            int err;
            int tmp;

            if (dy <= dx)
            {
                err = dy2 - dx;
                for (int k = 0; k <= dx; k++)
                {
                    int pos = y0 * Stride + x0 * bytesPerPixel;
                    if ((pos < rgbValues.Length - 2) && (pos > 0))
                    {
                        drawPixel = dashCount < dash_l1;
                        dashCount++;
                        if (dashCount >= dash_l1 + dash_l2)
                            dashCount = 0;
                        if (drawPixel)
                        {
                            rgbValues[pos] = b;
                            rgbValues[pos + 1] = g;
                            rgbValues[pos + 2] = r;
                        }
                    }
                    while (err >= 0)
                    {
                        y0 += sy;
                        err -= dx2;
                    }
                    x0 += sx;
                    err += dy2;
                }
                return;
            }

            // steep line: swap the roles of x and y
            tmp = x0; x0 = y0; y0 = tmp;
            tmp = dx; dx = dy; dy = tmp;
            tmp = dx2; dx2 = dy2; dy2 = tmp;
            tmp = sx; sx = sy; sy = tmp;

            err = dy2 - dx;
            for (int k = 0; k <= dx; k++)
            {
                int pos = x0 * Stride + y0 * bytesPerPixel;
                if ((pos < rgbValues.Length - 2) && (pos > 0))
                {
                    drawPixel = dashCount < dash_l1;
                    dashCount++;
                    if (dashCount >= dash_l1 + dash_l2)
                        dashCount = 0;
                    if (drawPixel)
                    {
                        rgbValues[pos] = b;
                        rgbValues[pos + 1] = g;
                        rgbValues[pos + 2] = r;
                    }
                }
                while (err >= 0)
                {
                    y0 += sy;
                    err -= dx2;
                }
                x0 += sx;
                err += dy2;
            }
        }

        /// <summary>
        /// Clips a segment to the plot area before drawing it, assuming p1 is the left end as
        /// DrawData passes consecutive samples. The horizontal cases rewrite ends on bound_left or
        /// bound_right through y = m * x + q. Only those cases set VisibleLine, so segments wholly
        /// left or right of the area stay hidden. The vertical checks then move ends onto b_top or
        /// b_bottom through x = (y - q) / m, or hide the segment when both ends are beyond one
        /// edge. Example: (0,100) to (20,200) with bound_left 10 gives m = 5, q = 100, so p1
        /// becomes (10,150).
        /// </summary>
        private void ClipAndDrawLine(int p1X, int p1Y, int p2X, int p2Y, Color col, int stride,int dash_l1,int dash_l2)
        {
            bool VisibleLine = false;
            if ((p1X >= bound_left) && (p2X <= bound_right))
            {
                VisibleLine = true;
            }
            else if ((p1X < bound_left) && (p2X > bound_left) && (p2X <= bound_right))
            {
                //try to clip left bound
                double m = (double)(p2Y - p1Y) / (p2X - p1X);
                double q = p2Y - (m * p2X);
                p1Y = (int)((m * bound_left) + q);
                p1X = bound_left;
                VisibleLine = true;
            }
            else if ((p1X <= bound_right) && (p2X > bound_right) && (p1X >= bound_left))
            {
                //try to clip right bound

                double m = (double)(p2Y - p1Y) / (p2X - p1X);
                double q = p2Y - (m * p2X);
                p2Y = (int)((m * bound_right) + q);
                p2X = bound_right;

                VisibleLine = true;
            }
            else if ((p1X < bound_left) && (p2X > bound_right))
            {
                //try to clip left bound

                double m = (double)(p2Y - p1Y) / (p2X - p1X);
                double q = p2Y - (m * p2X);
                p1Y = (int)((m * bound_left) + q);
                p1X = bound_left;
                p2Y = (int)((m * bound_right) + q);
                p2X = bound_right;

                VisibleLine = true;
            }
            if (p1Y <= b_top || p2Y >= b_bottom || p2Y <= b_top)
            {
                // Screen y grows downward, so an end with a y below b_top is above the plot; for a
                // vertical segment only y is moved, which avoids dividing by zero.
                if (p1Y >= b_top && p2Y < b_top)//take into account that for Y axis the direction is opposite
                {
                    if (p1X != p2X)
                    {
                        double m = (double)(p2Y - p1Y) / (p2X - p1X);
                        double q = p2Y - (m * p2X);
                        p2X = (int)((1 / m) * (b_top - q));
                    }
                    p2Y = b_top;
                }
                else if (p1Y < b_top && p2Y >= b_top)
                {
                    if (p1X != p2X)
                    {
                        double m = (double)(p2Y - p1Y) / (p2X - p1X);
                        double q = p2Y - (m * p2X);
                        p1X = (int)((1 / m) * (b_top - q));
                    }
                    p1Y = b_top;
                }
                else if (p1Y < b_top && p2Y < b_top)
                {
                    VisibleLine = false;
                }
            }
            // Same clipping against the bottom edge, where y above b_bottom means below the plot.
            if (p1Y <= b_bottom && p2Y > b_bottom)
            {
                if (p1X != p2X)
                {
                    double m = (double)(p2Y - p1Y) / (p2X - p1X);
                    double q = p2Y - (m * p2X);
                    p2X = (int)((1 / m) * (b_bottom - q));
                }
                p2Y = b_bottom;
            }
            else if (p1Y > b_bottom && p2Y <= b_bottom)
            {
                if (p1X != p2X)
                {
                    double m = (double)(p2Y - p1Y) / (p2X - p1X);
                    double q = p2Y - (m * p2X);
                    p1X = (int)((1 / m) * (b_bottom - q));
                }
                p1Y = b_bottom;
            }
            else if (p1Y > b_bottom && p2Y > b_bottom)
            {
                VisibleLine = false;
            }
            // A zero first dash length selects a solid line; any other value draws dashes.
            if (VisibleLine == true)
                if (dash_l1 == 0)
                {
                    DrawLine(p1X, p1Y, p2X, p2Y, col.R, col.B, col.G, stride);
                }
                else
                {
                    DrawLineDashed(p1X, p1Y, p2X, p2Y, col.R, col.B, col.G, stride, dash_l1, dash_l2);
                }
        }

      
        /// <summary>
        /// Writes y-axis values from the bottom line (i = 0) to the top (i = divY), each worth
        /// GridMin + span * i / divY and right-aligned LabelBorder pixels left of the plot. A label
        /// is skipped when it would overlap the one drawn before it, because lastDrawnY tracks the
        /// top of the last label drawn. For any other DataFormat the title is empty and values use
        /// the default number format.
        /// </summary>
        private void DrawLabels(Graphics g)
        {

            float lastDrawnY = 0;
            lastDrawnY = (float)this.ClientRectangle.Height - r_y - borderBottom;
            int stepY = (this.Height - r_y - borderBottom - borderTop) / divY;

            double GridMin = RefLevel - RefPosition * PointPerDiv;
            double GridMax = GridMin + divY * PointPerDiv;

            SolidBrush myBrush = new System.Drawing.SolidBrush(DataDrawColor);
            string AxisTitle = "";
            string strformat = "";
            if (DataFormat == TracePwrUnits.dBm)
            {
                AxisTitle = "dBm";
                // Three-part format: positives and zero get a plus sign, so -50 prints as "-50"
                // and 0 as "+0".
                strformat = "+##0.##;-##0.##;+##0.##;";
            }
            if (DataFormat == TracePwrUnits.mWatt)
            {
                AxisTitle = "mW";
                strformat = "##0.###";
            }
            g.DrawString(AxisTitle, fontAxis, myBrush, 3, 1);
            for (int i = 0; i <= divY; i++)
            {
                int p1Y = b_bottom - i * stepY;
                double YY = GridMin + (GridMax - GridMin) * i / divY;
                string STR = "";
                STR = YY.ToString(strformat);
                SizeF size = g.MeasureString(STR, fontAxis);
                if (lastDrawnY > (p1Y - size.Height / 2))
                {
                    // The label at the reference division uses the reference line colour.
                    if (i == RefPosition)
                        g.DrawString(STR, fontAxis, new SolidBrush(refLineColor), bound_left - 1 * size.Width - LabelBorder, p1Y - size.Height / 2);
                    else
                        g.DrawString(STR, fontAxis, myBrush, bound_left - 1 * size.Width - LabelBorder, p1Y - size.Height / 2);
                    lastDrawnY = p1Y - size.Height;
                }
            }
        }
        /// <summary>
        /// Uses the same range checks and placement as DrawMk, then writes the text above the
        /// marker: 5 pixels above the tip, then one font height and 3 more pixels higher.
        /// </summary>
        private void DrawMkLabel(Graphics g, int MkIdx, string Lbl)
        {
            double GridMin = RefLevel - RefPosition * PointPerDiv;
            double GridMax = GridMin + divY * PointPerDiv;

            int idx = markers[MkIdx].FreqVectorIdx.UiVal;
            if ((Xdata != null) && (idx < Xdata.Length) && (idx >= 0))
                if ((Xdata != null) && (Ydata != null) && (Xdata[idx] >= xRangeStart) && (Xdata[idx] <= xRangeEnd) && (Ydata[idx] >= GridMin) && (Ydata[idx] <= GridMax))
                    if ((Xdata != null) && (Ydata != null))
                    {
                        Point marker;
                        marker = new Point();

                        if (xRangeStart != xRangeEnd)
                        {
                            marker = CalculatePoint(Xdata[idx], Ydata[idx]);
                        }
                        else
                        {
                            double YstepPix = ((double)(this.Width - borderRight - borderLeft)) / (Ydata.Length - 1);
                            marker.X = Convert.ToInt32(borderLeft + (YstepPix * idx));
                            marker.Y = Convert.ToInt32(b_bottom - ((Ydata[idx] - GridMin) / (GridMax - GridMin)) * (b_bottom - borderTop));
                        }

                        int p2 = marker.Y - 5;
                        g.DrawString(Lbl, fontAxis, new SolidBrush(DataDrawColor), marker.X - MkSize, p2 - fontAxis.Height - 3);
                    }

        }
        /// <summary>
        /// Numbers each enabled or selected marker 1 to 8 above its triangle, then, when MkOnScreen
        /// is set, lists their DisplayString values in the chosen layout, and finally stacks the
        /// non-empty delta strings upward from the bottom-left corner.
        /// </summary>
        private void DrawMkLabels(Graphics g)
        {
            for (int i = 0; i < 8; i++)
                if (markers[i].Enabled || markers[i].Selected)
                    DrawMkLabel(g, i, (i + 1).ToString());

            if (MkOnScreen == true)
            {
                int y = b_top;
                int outY = b_top;
                switch (MarkerLayout)
                {
                    case MarkerLayouts.OneColumnTopLeft:
                        y = b_top;
                        for (int i = 0; i < 8; i++)
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), borderLeft, y);
                                y += fontAxis.Height;
                            }
                        break;
                    // Bottom layouts walk indexes downward while moving up the screen, so the list
                    // still reads in ascending order from top to bottom.
                    case MarkerLayouts.OneColumnBottomLeft:
                        y = b_bottom - fontAxis.Height;
                        for (int i = 7; i >= 0; i--)
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), borderLeft, y);
                                y -= fontAxis.Height;
                            }
                        break;
                    case MarkerLayouts.OneColumnTopRight:
                        outY = b_top;
                        for (int i = 0; i < 8; i++)
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                SizeF sizemk = g.MeasureString(markers[i].DisplayString, fontMarker);
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), bound_right - sizemk.Width, outY);
                                outY += fontAxis.Height;
                            }
                        break;
                    case MarkerLayouts.OneColumnBottomRight:
                        outY = b_bottom - fontAxis.Height;
                        for (int i = 7; i >= 0; i--)
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                SizeF sizemk = g.MeasureString(markers[i].DisplayString, fontMarker);
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), bound_right - sizemk.Width, outY);
                                outY -= fontAxis.Height;
                            }
                        break;
                    // The two-column layouts show only markers 0 and 1 on the left and 2 and 3
                    // right-aligned at bound_right; markers 4 to 7 are not listed.
                    case MarkerLayouts.TwoColumnsTop:
                        y = b_top;
                        outY = b_top;
                        for (int i = 0; i < 2; i++)
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), borderLeft, y);
                                y += fontAxis.Height;
                            }
                        for (int i = 2; i < 4; i++)
                        {
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                SizeF sizemk = g.MeasureString(markers[i].DisplayString, fontMarker);
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), bound_right - sizemk.Width, outY);
                                outY += fontAxis.Height;
                            }
                        }
                        break;
                    case MarkerLayouts.TwoColumnsBottom:
                        y = b_bottom - fontAxis.Height;
                        outY = b_bottom - fontAxis.Height;
                        for (int i = 1; i >= 0; i--)
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), borderLeft, y);
                                y -= fontAxis.Height;
                            }
                        for (int i = 3; i >= 2; i--)
                        {
                            if (markers[i].Enabled || markers[i].Selected)
                            {
                                SizeF sizemk = g.MeasureString(markers[i].DisplayString, fontMarker);
                                g.DrawString(markers[i].DisplayString, fontMarker, new SolidBrush(DataDrawColor), bound_right - sizemk.Width, outY);
                                outY -= fontAxis.Height;
                            }
                        }
                        break;
                }
            }
            int posY = b_bottom - fontAxis.Height;
            if (EnableDeltaMarkerStr == true)
            {
                for (int i = 6; i >= 0; i--)
                    if (DeltaMkStringList[i] != "")
                    {
                        g.DrawString(DeltaMkStringList[i], fontAxis, new SolidBrush(noteColor), borderLeft, posY);
                        posY -= fontAxis.Height;
                    }
            }
        }
        private void DrawExtRefStatus(Graphics g)
        {
            if (ExtRef == true)
            {
                g.DrawString("Ext Reference", fontAxis, new SolidBrush(noteColor2), bound_left, this.Height - borderBottom + 2 * fontAxis.Height);
            }
        }
        /// <summary>
        /// Byte size of the grid buffers (Stride * Height) and the length used by every buffer
        /// copy.
        /// </summary>
        int bytes_grid;           
        /// <summary>
        /// Draws the status panel from InfoBatteria in two columns. The left column puts labels at
        /// bound_left and values 180 pixels to the right; the right column puts labels at
        /// bound_left + 350 and right-aligns values to end near bound_right - 50. Rows start at
        /// borderBottom - 30 and advance by the height of the first label plus 2, measured once and
        /// reused.
        /// </summary>
        private void DrawInfoPower(Graphics g)
        {
            string STRING;

            float Yoffset =  ( borderBottom - 30);

            System.Drawing.StringFormat stringFormat1 = new System.Drawing.StringFormat();
            stringFormat1.Alignment = System.Drawing.StringAlignment.Far;
            STRING = "BATTERY INFO - FW ver:";
            SizeF size = g.MeasureString(STRING, fontAxis);
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            // Version shown as two decimal bytes joined by a dot, for example 3 and 12 as "3.12".
            STRING = InfoBatteria[2].ToString() + "." + InfoBatteria[3].ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);

            Yoffset = Yoffset + size.Height + 2;

            STRING = "Level Battery:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = InfoBatteria[8].ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            string descr = "";
            // Each set bit 0 to 6 of byte 6 appends its word; for example 0x09 shows as "09
            // Charging BAT present".
            if ((InfoBatteria[6] & 0x01) != 0)
                descr += " Charging";
            if ((InfoBatteria[6] & 0x02) != 0)
                descr += " Discharging";
            if ((InfoBatteria[6] & 0x04) != 0)
                descr += " AC present";
            if ((InfoBatteria[6] & 0x08) != 0)
                descr += " BAT present";
            if ((InfoBatteria[6] & 0x10) != 0)
                descr += " Below Remaining Capacity Limit";
            if ((InfoBatteria[6] & 0x20) != 0)
                descr += " Shutdown Requested";
            if ((InfoBatteria[6] & 0x40) != 0)
                descr += " Shutdown Imminent";


            STRING = "State:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = InfoBatteria[6].ToString("X2") + descr;
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            STRING = "State VNA:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = InfoBatteria[4].ToString("X2");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;


            STRING = "State Charge:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = InfoBatteria[7].ToString("X2");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;


            STRING = "State MB:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = InfoBatteria[37].ToString("X2");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            // Builds 16-bit counters with the first byte as the high byte; for example 0x01 and
            // 0x2C give 300.
            UInt16 SEC;
            SEC = (UInt16)((InfoBatteria[9] << 8) | (InfoBatteria[10]));
            STRING = "Charge Time Cnt (sec):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = SEC.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            SEC = (UInt16)((InfoBatteria[38] << 8) | (InfoBatteria[39]));
            STRING = "Discharge Time Cnt (sec):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = SEC.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            SEC = (UInt16)((InfoBatteria[11] << 8) | (InfoBatteria[12]));
            STRING = "Time Power off:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = SEC.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            uint HOUR;
            UInt16 MIN;
            // 32-bit hours and 16-bit minutes, high byte first; minutes are not zero-padded, so 5
            // and 7 print as "5:7".
            HOUR = (uint)((InfoBatteria[13] << 24) | (InfoBatteria[14] << 16) | (InfoBatteria[15] << 8) | (InfoBatteria[16]));
            MIN = (UInt16)((InfoBatteria[17] << 8) | (InfoBatteria[18]));
            STRING = "Work Time - h:min:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = HOUR.ToString() + ":" + MIN.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            HOUR = (uint)((InfoBatteria[21] << 24) | (InfoBatteria[22] << 16) | (InfoBatteria[23] << 8) | (InfoBatteria[24]));
            MIN = (UInt16)((InfoBatteria[25] << 8) | (InfoBatteria[26]));
            STRING = "Time charge - h:min:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = HOUR.ToString() + ":" + MIN.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            HOUR = (uint)((InfoBatteria[27] << 24) | (InfoBatteria[28] << 16) | (InfoBatteria[29] << 8) | (InfoBatteria[30]));
            MIN = (UInt16)((InfoBatteria[31] << 8) | (InfoBatteria[32]));
            STRING = "Discharge Time - h:min:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = HOUR.ToString() + ":" + MIN.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;


            UInt16 CNT;
            CNT = (UInt16)((InfoBatteria[33] << 8) | (InfoBatteria[34]));
            STRING = "Charge completed cicles:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = CNT.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            Yoffset = Yoffset + size.Height + 2;

            CNT = (UInt16)((InfoBatteria[35] << 8) | (InfoBatteria[36]));
            STRING = "Charge cicles number:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);
            STRING = CNT.ToString();
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 180, Yoffset);
            // Extra gap of 5 pixels before the flags row.
            Yoffset = Yoffset + size.Height + 5;

            UInt16 FLAG0,FLAG1,FLAG2,FLAG3;
            // Four 16-bit words, each shown as four hex digits.
            FLAG0 = (UInt16)((InfoBatteria[40] << 8) | (InfoBatteria[41]));
            FLAG1 = (UInt16)((InfoBatteria[42] << 8) | (InfoBatteria[43]));
            FLAG2 = (UInt16)((InfoBatteria[44] << 8) | (InfoBatteria[45]));
            FLAG3 = (UInt16)((InfoBatteria[46] << 8) | (InfoBatteria[47]));
            STRING = "FLAG: "+ FLAG0.ToString("X4") + " , " + FLAG1.ToString("X4")+ " , " + FLAG2.ToString("X4") + " , " + FLAG3.ToString("X4");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left, Yoffset);

            // The right column reads 4-byte floats from the block starting at offset 64 and begins
            // one row below the top, since Yoffset is reset and moved down one row.
            int i = 64;
            float val = 0;
            Yoffset = (borderBottom - 30);
            Yoffset = Yoffset + size.Height + 2;
            // ToFloat uses BitConverter, so these bytes are read in the machine's byte order,
            // unlike the high-byte-first integers above.
            val = ToFloat(new byte[] { InfoBatteria[i + 2], InfoBatteria[i + 3], InfoBatteria[i + 4], InfoBatteria[i + 5] });
            STRING = "V_INPUT (V):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            // Divided by 1000 for display; 12000 shows as "12.000". The three temperature rows
            // further down are not divided.
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 14], InfoBatteria[i + 15], InfoBatteria[i + 16], InfoBatteria[i + 17] });
            STRING = "V_BATA (V):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 22], InfoBatteria[i + 23], InfoBatteria[i + 24], InfoBatteria[i + 25] });
            STRING = "V_BATB (V):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 18], InfoBatteria[i + 19], InfoBatteria[i + 20], InfoBatteria[i + 21] });
            STRING = "I_BATA (A):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 26], InfoBatteria[i + 27], InfoBatteria[i + 28], InfoBatteria[i + 29] });
            STRING = "I_BATB (A):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 10], InfoBatteria[i + 11], InfoBatteria[i + 12], InfoBatteria[i + 13] });
            STRING = "USB_IOUT (A):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 6], InfoBatteria[i + 7], InfoBatteria[i + 8], InfoBatteria[i + 9] });
            STRING = "USB_VBUS (V):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 30], InfoBatteria[i + 31], InfoBatteria[i + 32], InfoBatteria[i + 33] });
            STRING = "1V8FB (V):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 34], InfoBatteria[i + 35], InfoBatteria[i + 36], InfoBatteria[i + 37] });
            STRING = "5VFB (V):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 38], InfoBatteria[i + 39], InfoBatteria[i + 40], InfoBatteria[i + 41] });
            STRING = "12VFB (V):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            val /= (1000.0f);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 42], InfoBatteria[i + 43], InfoBatteria[i + 44], InfoBatteria[i + 45] });
            STRING = "NTC1 (°):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 46], InfoBatteria[i + 47], InfoBatteria[i + 48], InfoBatteria[i + 49] });
            STRING = "NTC2 (°):";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            STRING = val.ToString("F3");
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;

            val = ToFloat(new byte[] { InfoBatteria[i + 50], InfoBatteria[i + 51], InfoBatteria[i + 52], InfoBatteria[i + 53] });
            STRING = "NTCB:";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_left + 350, Yoffset);
            // Values of -20 or below are replaced by the text "NO Battery".
            if(val>-20)
                STRING = val.ToString("F3");
            else
                STRING = "NO Battery";
            g.DrawString(STRING, fontAxis, new SolidBrush(noteColor), bound_right - 50, Yoffset, stringFormat1);
            Yoffset = Yoffset + size.Height + 2;
            stringFormat1.Dispose();
        }
        /// <summary>
        /// rgbGridValues holds the cached grid with labels; rgbValues is the per-frame copy that
        /// every line drawer writes into.
        /// </summary>
        byte[] rgbGridValues;
        byte[] rgbValues;

        /// <summary>
        /// Copies the cached grid into rgbValues, rasterises the trigger line, the trace and the
        /// markers into it, copies the result into b_data1 and draws it, and then adds text
        /// straight onto the screen graphics, so that text is never cached. It needs InitGrid to
        /// have created rgbGridValues and b_data1 first.
        /// </summary>
        private void DrawData(System.Windows.Forms.PaintEventArgs e)
        {
            Array.Copy(rgbGridValues, rgbValues, bytes_grid);

            if (NoGraph == false)
            {
                // The trigger line runs from x = 0 to x = TraceLength - 1 in data units, at value
                // TrigLevel; the loop draws vertical strokes growing leftwards from its start to
                // form a red tick.
                if (ViewTrigger == true)
                {
                    Point TriggerLevel, TriggerLevel2;
                    TriggerLevel = CalculatePoint(0, TrigLevel);
                    TriggerLevel2 = CalculatePoint(TraceLength - 1, TrigLevel);
                    for (int i = 1; i <= MkSize; i++)
                        DrawLine(TriggerLevel.X - i, TriggerLevel.Y + i, TriggerLevel.X - i, TriggerLevel.Y - i, Color.Red.R, Color.Red.B, Color.Red.G, bmpData1.Stride);
                    DrawLine(TriggerLevel.X, TriggerLevel.Y, TriggerLevel2.X, TriggerLevel2.Y, Color.WhiteSmoke.R, Color.WhiteSmoke.B, Color.WhiteSmoke.G, bmpData1.Stride);
                }

                if (Xdata != null)
                {
                    // Draws only the filled samples. Example: in End mode with TraceStartIndex 2
                    // and length 4, the only segment is 2 to 3; in Begin mode with three samples,
                    // the segments are 0 to 1 and 1 to 2.
                    if (ZoomEnabled == false)
                    {
                        for (int i = TraceStartIndex; i < TraceLength - 1; i++)
                        {
                            Point p1, p2;
                            p1 = CalculatePoint(Xdata[i], Ydata[i]);
                            p2 = CalculatePoint(Xdata[i + 1], Ydata[i + 1]);
                            ClipAndDrawLine(p1.X, p1.Y, p2.X, p2.Y, DataDrawColor, bmpData1.Stride,0,0);
                        }
                    }
                    else
                    {
                        // Zoomed view draws every segment of Ydata whatever the fill state, so
                        // Xdata must have at least Ydata.Length entries.
                        for (int i = 0; i < Ydata.Length - 1; i++)
                        {
                            Point p1, p2;
                            p1 = CalculatePoint(Xdata[i], Ydata[i]);
                            p2 = CalculatePoint(Xdata[i + 1], Ydata[i + 1]);
                            ClipAndDrawLine(p1.X, p1.Y, p2.X, p2.Y, DataDrawColor, bmpData1.Stride,0,0);

                        }
                    }

                    // Markers are drawn after the trace so they stay on top.
                    for (int i = 0; i < 8; i++)
                        if (markers[i].Enabled || markers[i].Selected)
                            DrawMk(i);
                }

                // Write-only lock because the whole buffer replaces the bitmap content.
                bmpData1 = b_data1.LockBits(this.ClientRectangle, ImageLockMode.WriteOnly, b_data1.PixelFormat);
                IntPtr Ptr = bmpData1.Scan0;
                Marshal.Copy(rgbValues, 0, Ptr, bytes_grid);
                b_data1.UnlockBits(bmpData1);

                e.Graphics.DrawImage(b_data1, 0, 0);
                e.Graphics.Flush(FlushIntention.Flush);
                SizeF size;
                size = e.Graphics.MeasureString(stopTimeString, fontAxis);
                // Stop-time text is right-aligned to bound_right, just below the plot area.
                e.Graphics.DrawString(stopTimeString, fontAxis, new SolidBrush(Color.White), bound_right - size.Width, this.Height - borderBottom);
                if (pointPerDivString != "")
                {
                    size = e.Graphics.MeasureString(pointPerDivString, fontAxis);
                    e.Graphics.DrawString(pointPerDivString, fontAxis, new SolidBrush(Color.White), (this.Width / 2) - size.Width / 2, this.Height - borderBottom);
                }
                DrawDateTime(e.Graphics);

                // Shades the selected band with half-transparent light blue over the full plot
                // height; swapping the points keeps the width positive.
                if ((ZoomEnabled == true) && (DrawZoomRect == true))
                {
                    Point LeftPoint = StartZoomPoint;
                    Point RightPoint = StopZoomPoint;
                    if (LeftPoint.X > RightPoint.X)
                    {
                        Point TempPoint;
                        TempPoint = LeftPoint;
                        LeftPoint = RightPoint;
                        RightPoint = TempPoint;
                    }
                    e.Graphics.FillRectangle(new SolidBrush(System.Drawing.Color.FromArgb(127, System.Drawing.Color.LightBlue)), LeftPoint.X, borderTop, RightPoint.X - LeftPoint.X, this.Height - borderBottom - borderTop);
                }
            }
            else
            {
                bmpData1 = b_data1.LockBits(this.ClientRectangle, ImageLockMode.WriteOnly, b_data1.PixelFormat);
                IntPtr Ptr = bmpData1.Scan0;
                Marshal.Copy(rgbValues, 0, Ptr, bytes_grid);
                b_data1.UnlockBits(bmpData1);
                e.Graphics.DrawImage(b_data1, 0, 0);
                e.Graphics.Flush(FlushIntention.Flush);
                
                DrawInfoPower(e.Graphics);
                DrawDateTime(e.Graphics);
            }
        }

        /// <summary>
        /// Centres the current local date and time at the bottom edge, 2 pixels above it.
        /// </summary>
        private void DrawDateTime(Graphics g)
        {
            string dateTimeString;
            dateTimeString = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
            SizeF size = g.MeasureString(dateTimeString, fontAxis);
            g.DrawString(dateTimeString, fontAxis, new SolidBrush(noteColor), this.Width / 2 - size.Width / 2, this.Height - size.Height - 2);
        }
                                                                                                  
        /// <summary>
        /// Order matters: InitGrid must create the buffers before DrawData uses them, and the
        /// marker labels come last so their text lies over the blitted bitmap. HighSpeed smoothing
        /// affects only the GDI+ drawing calls.
        /// </summary>
        private void EVRIVEX_PwrPlotterControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            InitGrid(e);
            DrawData(e);
            DrawMkLabels(e.Graphics);
        }

        /// <summary>
        /// Only flags a rebuild; the bitmaps and bounds are resized to the new Width and Height on
        /// the next Paint.
        /// </summary>
        private void EVRIVEX_PwrPlotterControl_Resize(object sender, System.EventArgs e)
        {
            RedrawGrid();
        }

        /// <summary>
        /// Marker readout placements handled by DrawMkLabels.
        /// </summary>
        public enum MarkerLayouts
        {
            OneColumnTopLeft,
            OneColumnTopRight,
            OneColumnBottomLeft,
            OneColumnBottomRight,
            TwoColumnsTop,
            TwoColumnsBottom
        }

        /// <summary>
        /// Converts the first four bytes of the input to a float in machine byte order; the input
        /// must hold at least four bytes.
        /// </summary>
        private static float ToFloat(byte[] input)
        {
            byte[] output = new byte[4] { input[0], input[1], input[2], input[3] };
            return BitConverter.ToSingle(output, 0);
        }

        /// <summary>
        /// Disposes the designer container along with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: default size 1024 x 512, font-based scaling, and the Paint and Resize
        /// handlers that drive all drawing.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "EVRIVEX_PwrPlotterControl";
            this.Size = new System.Drawing.Size(1024, 512);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.EVRIVEX_PwrPlotterControl_Paint);
            this.Resize += new System.EventHandler(this.EVRIVEX_PwrPlotterControl_Resize);
            this.ResumeLayout(false);
        }
    }
}
