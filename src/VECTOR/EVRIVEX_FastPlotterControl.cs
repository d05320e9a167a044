/*
 * Draws the analyzer's traces over the other half of this partial control. OnPaint sets that
 * half's grid to run in divisions, its drawing calls DrawTraceList to put curves, Smith chart
 * lines and cursors into the pixel buffer, and DrawNotes then writes scales, markers and status
 * text with GDI. Each trace index t selects an entry in the parallel status, format, mode, scale
 * and colour arrays. TracePoint maps curve points to pixels for both passes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VECTOR
{
    // The analyzer's half of the plotter: four traces of BasicCplx points, their markers and labels, on the grid the spectrum piece draws
    public partial class EVRIVEX_FastPlotterControl
    {
        public enum MarkerLayouts { TwoColumnsTop, TwoColumnsBottom, OneColumnTopLeft, OneColumnTopRight, OneColumnBottomLeft, OneColumnBottomRight }

        /// <summary>
        /// There is one slot per trace, null until a form sets it; Curve passes a null slot on and
        /// nothing is drawn for it.
        /// </summary>
        public List<BasicCplx[]> YdataList = new List<BasicCplx[]> { null, null, null, null };
        public List<BasicCplx[]> YrefList = new List<BasicCplx[]> { null, null, null, null };
        public uint[] FrequencyVector = new uint[0];
        public uint FreqStart, FreqStop;

        public TraceState[] TraceStatusVector = new TraceState[4];
        public TraceMeas[] TraceMeasVector = new TraceMeas[4];
        public TraceFormat[] TraceFormatVector = new TraceFormat[4];
        public TraceDisplayMode[] TraceDisplayModeVector = new TraceDisplayMode[4];
        public string[] TraceDescriptionVector = new string[4];
        public string[] MeasUnitStr = new string[4];
        /// <summary>
        /// RefLevel is the value at grid row RefPosition and PointPerDiv is the value per row.
        /// PointPerDiv starts at 10 so that TracePoint does not divide by zero before it is set.
        /// </summary>
        public double[] RefLevel = new double[4], RefPosition = new double[4], PointPerDiv = { 10, 10, 10, 10 };
        public Color[] DataDrawColorVector = { Color.Yellow, Color.Cyan, Color.Lime, Color.Coral };
        public Color[] RefDrawColorVector = { Color.Olive, Color.Teal, Color.Green, Color.Sienna };
        public Color RefLineColor = Color.White, NoteColor = Color.Lime;
        public bool[] TraceCursorEnabledVector = new bool[4];
        public int[] TraceCursorIndexVector = new int[4];

        public Marker[,] markers = new Marker[4, 8];
        public MarkerLayouts MarkerLayout;

        public string StartFreqString = "", StopFreqString = "", MHzPerDivString = "", FilterBwString = "", FilterBwAvgString = "", PowerString = "", dielectricString = "";
        public bool DisplayDielectric, DisplayCalStatus, DisplayPowerOutputLevel, DisplayRefMarkers, DisplayTraceLegend, DisplayDateTime, DisplayBorderRectangle;
        public bool CalibrationS11Enabled, CalibrationS21Enabled, NoGraph;
        public CalibrationStatus CalStatusS11, CalStatusS21;
        public int LabelBorder = 8, CurveSelectedLeftIdx, CurveSelectedRightIdx = 1;
        public byte[] InfoBatteria = new byte[128];
        public PlotTypeEnum PlotType;

        public void ChangePlotMode(PlotTypeEnum Mode)
        {
            PlotType = Mode;
            RedrawGrid();
        }

        bool IsSmith(int t)
        {
            return TraceFormatVector[t] == TraceFormat.Smith || TraceFormatVector[t] == TraceFormat.Polar || TraceFormatVector[t] == TraceFormat.InvSmith;
        }

        /// <summary>
        /// True only for an ON trace drawn against frequency while the whole plot is not a Smith
        /// chart; the scale labels, reference line and reference markers need it.
        /// </summary>
        bool IsStandard(int t)
        {
            return TraceStatusVector[t] == TraceState.ON && !IsSmith(t) && PlotType != PlotTypeEnum.SmithChart;
        }

        // what an ON trace shows by its display mode: data, reference or both (for DataMinusReference the forms put the difference in YdataList)
        BasicCplx[] Curve(int t, bool Ref)
        {
            // With Ref set, only Reference and DataAndReference give the reference curve; without
            // it, every mode except Reference gives the data.
            TraceDisplayMode m = TraceDisplayModeVector[t];
            if (TraceStatusVector[t] != TraceState.ON)
                return null;
            if (Ref)
                return m == TraceDisplayMode.Reference || m == TraceDisplayMode.DataAndReference ? YrefList[t] : null;
            return m == TraceDisplayMode.Reference ? null : YdataList[t];
        }

        // where point i of curve d of trace t lands: Smith/Polar on the chart; else x by frequency,
        // y by the trace's scale (RefLevel at grid row RefPosition from the bottom, PointPerDiv per row)
        public Point TracePoint(int t, BasicCplx[] d, int i)
        {
            if (IsSmith(t))
                return SmithPoint(d[i].Real, d[i].Imag);
            // x is the fraction of the span: FreqStart 100, FreqStop 200 and FrequencyVector[i]
            // 150 give 0.5. With no span or no matching frequency, points are spread by index, and
            // Math.Max keeps a one-point curve from dividing by zero.
            double x = FreqStop > FreqStart && i < FrequencyVector.Length ? (FrequencyVector[i] - (double)FreqStart) / (FreqStop - FreqStart) : i / Math.Max(1.0, d.Length - 1);
            // y is in grid rows: Real -20 with RefLevel -10, PointPerDiv 10 and RefPosition 5
            // gives (-20 + 10) / 10 + 5 = 4.
            double y = (d[i].Real - RefLevel[t]) / PointPerDiv[t] + RefPosition[t];
            // y is clamped to plus or minus 1000 rows, so an extreme value never reaches
            // CalculatePoint as a huge coordinate.
            return CalculatePoint(x, y > 1e3 ? 1e3 : y > -1e3 ? y : -1e3);
        }

        // a reflection coefficient on the Smith chart: the unit circle centred in the plot area
        public Point SmithPoint(double Re, double Im)
        {
            // r is half the smaller plot side, so the unit circle fits. Dividing by each side
            // turns pixels back into the 0-1 fraction CalculatePoint takes for x, and multiplying
            // by divY gives rows for y.
            double r = Math.Min(PlotAreaW, PlotAreaH) / 2;
            return CalculatePoint(0.5 + Re * r / PlotAreaW, divY * (0.5 + Im * r / PlotAreaH));
        }

        // top left corner of the k-th of n marker strings (w wide, h high) in the plot area, by MarkerLayout
        public Point MarkerStringPoint(int k, int n, int w, int h)
        {
            // Layouts 0 and 1 use two columns of (n + 1) / 2 rows, so 5 strings give 3 rows; the
            // one-column layouts stack all n.
            int l = (int)MarkerLayout, rows = l < 2 ? (n + 1) / 2 : n;
            // In two columns, strings past the first column go right. Otherwise the odd layouts
            // (TopRight, BottomRight) are right, and layouts 1, 4 and 5 are bottom.
            bool right = l < 2 ? k >= rows : l % 2 == 1, bottom = l == 1 || l > 3;
            int row = l < 2 && right ? k - rows : k;
            // Bottom layouts stack upward so the last row sits just above b_bottom. With n 5 in
            // TwoColumnsTop, k 4 lands on row 1 of the right column.
            return new Point(right ? bound_right - w - 2 : bound_left + 2, bottom ? b_bottom - (rows - row) * h - 2 : borderTop + row * h + 2);
        }

        // called by the spectrum piece's DrawData: Smith chart, reference line, curves and sweep cursors into its pixel buffer
        void DrawTraceList()
        {
            // In Smith chart mode the plot area is first filled with the background colour,
            // writing blue, green and red bytes per pixel and leaving the column at bound_left
            // alone.
            if (PlotType == PlotTypeEnum.SmithChart)
                for (int y = borderTop + 1; y < b_bottom; y++)
                    for (int x = pixelwidth * bound_left + pixelwidth; x < pixelwidth * bound_right; x += pixelwidth)
                    {
                        rgbValues[y * bmpData1.Stride + x] = bkgColor.B;
                        rgbValues[y * bmpData1.Stride + x + 1] = bkgColor.G;
                        rgbValues[y * bmpData1.Stride + x + 2] = bkgColor.R;
                    }
            // Any mode other than Standard gets the Smith grid. Each r gives a resistance circle
            // of centre r/(1+r) and radius 1/(1+r), so r 0 is the unit circle and r 1 has centre
            // 0.5 and radius 0.5. Each r above 0 also gives reactance circles of centre (1, ±1/r)
            // and radius 1/r. The real axis is drawn last.
            if (PlotType != PlotTypeEnum.Standard)
            {
                foreach (double r in new[] { 0, 0.2, 0.5, 1, 2, 5 })
                {
                    Circle(r / (1 + r), 0, 1 / (1 + r));
                    if (r > 0)
                    {
                        Circle(1, 1 / r, 1 / r);
                        Circle(1, -1 / r, 1 / r);
                    }
                }
                Line(SmithPoint(-1, 0), SmithPoint(1, 0), gridColor);
            }
            if (IsStandard(CurveSelectedLeftIdx))
            {
                Point p = CalculatePoint(0, RefPosition[CurveSelectedLeftIdx]);
                Line(p, new Point(bound_right, p.Y), RefLineColor);
            }
            for (int t = 0; t < 4; t++)
            {
                // k 0 draws the reference curve before k 1 draws the data, so the data lies on top
                // where they cross.
                for (int k = 0; k < 2; k++)
                {
                    BasicCplx[] c = Curve(t, k == 0);
                    for (int i = 0; c != null && i < c.Length - 1; i++)
                        Line(TracePoint(t, c, i), TracePoint(t, c, i + 1), k == 0 ? RefDrawColorVector[t] : DataDrawColorVector[t]);
                }
                BasicCplx[] d = Curve(t, false);
                // The sweep cursor is a vertical line at the cursor point's x. It is skipped for
                // chart formats and for an index past the data.
                if (d != null && TraceCursorEnabledVector[t] && TraceCursorIndexVector[t] < d.Length && !IsSmith(t))
                {
                    int x = TracePoint(t, d, TraceCursorIndexVector[t]).X;
                    Line(new Point(x, borderTop), new Point(x, b_bottom), RefDrawColorVector[t]);
                }
            }
        }

        void Line(Point a, Point b, Color c)
        {
            // Endpoints go to ClipAndDrawLine with the smaller X first, whatever order the caller
            // used.
            if (a.X > b.X)
                ClipAndDrawLine(b.X, b.Y, a.X, a.Y, c, bmpData1.Stride);
            else
                ClipAndDrawLine(a.X, a.Y, b.X, b.Y, c, bmpData1.Stride);
        }

        // the part inside the unit circle of the circle of centre (x, y) and radius r, in reflection-coefficient units
        void Circle(double x, double y, double r)
        {
            // The angle step 0.02/r keeps each segment about 0.02 units long at any radius, so r
            // 0.2 steps by 0.1 radian. A segment is drawn only if both its ends lie within the
            // unit circle; the small margin keeps arcs that run on the rim.
            for (double a = 0, s = 0.02 / r; a < 2 * Math.PI; a += s)
            {
                double x1 = x + r * Math.Cos(a), y1 = y + r * Math.Sin(a), x2 = x + r * Math.Cos(a + s), y2 = y + r * Math.Sin(a + s);
                if (x1 * x1 + y1 * y1 < 1.001 && x2 * x2 + y2 * y2 < 1.001)
                    Line(SmithPoint(x1, y1), SmithPoint(x2, y2), gridColor);
            }
        }

        /// <summary>
        /// The grid settings are assigned on every paint before base.OnPaint, so any values set
        /// elsewhere are overwritten before drawing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // the spectrum piece's grid in divisions: x from 0 to 1 over DivX columns, y from 0 to DivY rows; none of its SDR extras
            xRangeStart = yRangeStart = StartFreq = 0;
            xRangeEnd = FreqGridStep = 1;
            yRangeEnd = divY;
            StopFreq = divX;
            DisplayTuningLine = FilterRectVisible = ShowYLabels = false;
            BottomLabelsMode = -1;

            Graphics g = e.Graphics;
            int h = MkFont.Height;
            // With NoGraph the grid and traces give way to a dump of InfoBatteria: one summary
            // line, then its bytes in hex rows of 16, starting two lines down.
            if (NoGraph)
            {
                g.Clear(bkgColor);
                if (InfoBatteria != null)
                {
                    Text(g, string.Format("Battery level: {0}  State: {1:X2}  FW: {2}.{3}", InfoBatteria[8], InfoBatteria[6], InfoBatteria[2], InfoBatteria[3]), NoteColor, borderLeft, borderTop, 0);
                    for (int r = 0; r < InfoBatteria.Length / 16; r++)
                        Text(g, BitConverter.ToString(InfoBatteria, 16 * r, 16), NoteColor, borderLeft, borderTop + (r + 2) * h, 0);
                }
            }
            else
            {
                base.OnPaint(e);
                DrawNotes(g, h);
            }
            if (DisplayDateTime)
                Text(g, DateTime.Now.ToString(), NoteColor, Width - borderRight, borderTop - h - 2, 2);
            if (DisplayBorderRectangle)
                using (Pen p = new Pen(gridColor))
                    g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }

        void DrawNotes(Graphics g, int h)
        {
            // scales of the selected left and right traces, reference level markers
            for (int k = 0; k < 2; k++)
            {
                int t = k == 0 ? CurveSelectedLeftIdx : CurveSelectedRightIdx;
                // Scale labels run from row 0 to divY with value RefLevel + (row - RefPosition) *
                // PointPerDiv, so RefLevel 0, RefPosition 5 and PointPerDiv 10 label row 0 with
                // -50. The left trace is right-aligned against the left edge, and the right trace
                // is left-aligned past the right edge. A non-standard trace gets no labels.
                for (int r = 0; r <= divY && IsStandard(t); r++)
                    Text(g, (RefLevel[t] + (r - RefPosition[t]) * PointPerDiv[t]).ToString("0.##") + MeasUnitStr[t], DataDrawColorVector[t],
                         k == 0 ? bound_left - LabelBorder : bound_right + LabelBorder, CalculatePoint(0, r).Y - h / 2, 2 - 2 * k);
            }
            for (int t = 0; t < 4; t++)
                if (DisplayRefMarkers && IsStandard(t))
                {
                    int y = CalculatePoint(0, RefPosition[t]).Y;
                    using (Brush b = new SolidBrush(DataDrawColorVector[t]))
                        g.FillPolygon(b, new[] { new Point(bound_left - 6, y - 4), new Point(bound_left, y), new Point(bound_left - 6, y + 4) });
                }

            // markers on their traces, their strings in MarkerLayout
            List<string> strs = new List<string>();
            List<Color> cols = new List<Color>();
            Rectangle area = Rectangle.FromLTRB(bound_left, borderTop, bound_right, b_bottom);
            for (int t = 0; t < 4; t++)
                for (int m = 0; m < 8; m++)
                {
                    Marker mk = markers[t, m];
                    BasicCplx[] d = Curve(t, false) ?? Curve(t, true);
                    if (d == null || mk == null || !(mk.Enabled || mk.Selected))
                        continue;
                    int i = mk.FreqVectorIdx.UiVal;
                    // An index outside the curve gives Point.Empty, which is drawn only if the
                    // area contains it. The marker's string is listed either way.
                    Point p = i >= 0 && i < d.Length ? TracePoint(t, d, i) : Point.Empty;
                    if (area.Contains(p))
                    {
                        using (Brush b = new SolidBrush(DataDrawColorVector[t]))
                            g.FillPolygon(b, new[] { p, new Point(p.X - 4, p.Y - 8), new Point(p.X + 4, p.Y - 8) });
                        Text(g, (m + 1).ToString(), DataDrawColorVector[t], p.X, p.Y - 8 - h, 1);
                    }
                    strs.Add(mk.DisplayString + (IsSmith(t) && mk.SmithInfo != null ? " " + mk.SmithInfo[0] : ""));
                    cols.Add(DataDrawColorVector[t]);
                }
            for (int k = 0; k < strs.Count; k++)
            {
                Point q = MarkerStringPoint(k, strs.Count, (int)g.MeasureString(strs[k], MkFont).Width, h);
                Text(g, strs[k], cols[k], q.X, q.Y, 0);
            }

            // frequency labels under the grid, status above it
            Text(g, StartFreqString, NoteColor, bound_left, b_bottom + 2, 0);
            Text(g, MHzPerDivString, NoteColor, (bound_left + bound_right) / 2, b_bottom + 2, 1);
            Text(g, StopFreqString, NoteColor, bound_right, b_bottom + 2, 2);
            Text(g, FilterBwString, NoteColor, bound_left, b_bottom + 2 + h, 0);
            Text(g, FilterBwAvgString, NoteColor, bound_right, b_bottom + 2 + h, 2);
            float x = bound_left, yt = borderTop - h - 2;
            for (int t = 0; t < 4; t++)
                if (DisplayTraceLegend && TraceStatusVector[t] == TraceState.ON && !string.IsNullOrEmpty(TraceDescriptionVector[t]))
                    x += Text(g, TraceDescriptionVector[t], DataDrawColorVector[t], x, yt, 0) + 8;
            if (DisplayCalStatus && CalibrationS11Enabled)
                x += Text(g, "S11: " + CalStatusS11, NoteColor, x, yt, 0) + 8;
            if (DisplayCalStatus && CalibrationS21Enabled)
                x += Text(g, "S21: " + CalStatusS21, NoteColor, x, yt, 0) + 8;
            if (DisplayDielectric)
                x += Text(g, dielectricString, NoteColor, x, yt, 0) + 8;
            if (DisplayPowerOutputLevel)
                Text(g, PowerString, NoteColor, x, yt, 0);
        }

        // s drawn left (align 0), centred (1) or right (2) of x; returns its width
        float Text(Graphics g, string s, Color c, float x, float y, int align)
        {
            // align 0 draws from x, 1 centres on x and 2 ends at x, because x moves left by align
            // halves of the width.
            float w = g.MeasureString(s, MkFont).Width;
            using (Brush b = new SolidBrush(c))
                g.DrawString(s, MkFont, b, x - align * w / 2, y);
            return w;
        }
    }
}
