/*
 * Tests for the two plot controls, drawn off screen into bitmaps. One helper builds a fast plotter
 * with fixed borders and an 11-point frequency table, another fills a curve, and a third renders
 * the control. Trace points are checked against pixel positions worked out from the borders, the
 * reference row and the scale per division for each trace format, and then against the drawn
 * colors. Display modes, marker string placement, the power plot's grid columns and the battery
 * buffer size are checked the same way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;
using L = VECTOR.EVRIVEX_FastPlotterControl.MarkerLayouts;

namespace VECTOR.Tests
{
    public class PlotterTests
    {
        // 800x400 with a plot area of x 60..740 and y 30..360 (10 rows of 33 px); 11 points from 1 to 11 MHz
        static EVRIVEX_FastPlotterControl Plotter()
        {
            var p = new EVRIVEX_FastPlotterControl { Width = 800, Height = 400, BorderLeft = 60, BorderRight = 60, BorderTop = 30, BorderBottom = 40 };
            p.FrequencyVector = new uint[11];
            for (int i = 0; i < 11; i++)
                p.FrequencyVector[i] = (uint)(1000000 * (i + 1));
            p.FreqStart = 1000000;
            p.FreqStop = 11000000;
            return p;
        }

        static BasicCplx[] Curve(Func<int, BasicCplx> f)
        {
            var a = new BasicCplx[11];
            for (int i = 0; i < 11; i++)
                a[i] = f(i);
            return a;
        }

        static Bitmap Draw(EVRIVEX_FastPlotterControl p)
        {
            var b = new Bitmap(p.Width, p.Height);
            p.DrawToBitmap(b, p.ClientRectangle);
            return b;
        }

        [Fact]
        public void EachTraceLandsOnItsOwnScaleAndIsDrawnThere()
        {
            var p = Plotter();
            p.TraceFormatVector = new[] { TraceFormat.LogMag, TraceFormat.Phase, TraceFormat.SWR, TraceFormat.Smith };
            p.RefLevel = new double[] { 0, 0, 1, 0 };
            p.RefPosition = new double[] { 8, 5, 0, 0 };
            p.PointPerDiv = new double[] { 10, 45, 0.5, 1 };
            p.YdataList = new List<BasicCplx[]> { Curve(i => new BasicCplx(-20, 0)), Curve(i => new BasicCplx(90, 0)),
                                                  Curve(i => new BasicCplx(3, 0)), Curve(i => new BasicCplx(0.4 - 0.04 * i, -0.6)) };
            Bitmap b = Draw(p);

            // -20 dB two rows under 0 dB at row 8, 90° two rows over 0° at row 5, SWR 3 four rows over 1 at row 0;
            // Smith: the unit circle has radius 165 around (400, 195)
            var at = new[] { new Point(196, 162), new Point(196, 129), new Point(196, 228), new Point(466, 294) };
            for (int t = 0; t < 4; t++)
            {
                // Index 2 is 3 MHz, at x = 60 + 2 × 68 = 196. LogMag −20 dB at 10 per division is
                // row 6, y = 360 − 6 × 33 = 162. The Smith point for index 0 is 0.4 − 0.6j, which
                // maps to (400 + 0.4 × 165, 195 + 0.6 × 165) = (466, 294).
                Assert.Equal(at[t], p.TracePoint(t, p.YdataList[t], t < 3 ? 2 : 0));
                // The pixel at each computed point must carry that trace's data color, so the
                // drawing and TracePoint agree.
                Assert.Equal(p.DataDrawColorVector[t].ToArgb(), b.GetPixel(at[t].X, at[t].Y).ToArgb());
            }

            // x follows the frequency, not the index (the forms splice marker frequencies into the table)
            p.FrequencyVector[2] = 3500000;
            // 3.5 MHz is 2.5 MHz past the start: 60 + 2.5 × 68 = 230.
            Assert.Equal(230, p.TracePoint(0, p.YdataList[0], 2).X);
        }

        [Fact]
        public void SmithPolarAndInvSmithPlotTheComplexPointTheOtherFormatsTheScaledReal()
        {
            var p = Plotter();
            p.RefPosition[0] = 5;
            p.PointPerDiv[0] = 0.1;
            BasicCplx[] d = Curve(i => new BasicCplx(0.4, -0.6));
            // The points are asked for only after the control has been drawn once.
            Draw(p);
            foreach (TraceFormat f in Enum.GetValues(typeof(TraceFormat)))
            {
                p.TraceFormatVector[0] = f;
                bool smith = f == TraceFormat.Smith || f == TraceFormat.Polar || f == TraceFormat.InvSmith;
                // At 0.1 per division, 0.4 is four rows over the reference at row 5, so row 9: y =
                // 360 − 9 × 33 = 63 and x = 196. The three complex formats ignore that scale and
                // give (466, 294).
                Assert.Equal(smith ? new Point(466, 294) : new Point(196, 63), p.TracePoint(0, d, 2));
            }
        }

        [Fact]
        public void DisplayModeShowsDataReferenceOrBoth()
        {
            var p = Plotter();
            p.RefPosition[0] = 8;                                // data -20 dB on y 162, reference -40 dB on y 228
            p.YdataList[0] = Curve(i => new BasicCplx(-20, 0));
            p.YrefList[0] = Curve(i => new BasicCplx(-40, 0));
            var modes = new[] { (TraceDisplayMode.Data, true, false), (TraceDisplayMode.Reference, false, true),
                                (TraceDisplayMode.DataAndReference, true, true), (TraceDisplayMode.DataMinusReference, true, false) };
            foreach (var (mode, data, reference) in modes)
            {
                p.TraceDisplayModeVector[0] = mode;
                Bitmap b = Draw(p);
                // x 380 lies on the flat part of both curves. In DataMinusReference, the data list
                // is expected at y 162 as given, and no reference is drawn.
                Assert.Equal(data, b.GetPixel(380, 162).ToArgb() == p.DataDrawColorVector[0].ToArgb());
                Assert.Equal(reference, b.GetPixel(380, 228).ToArgb() == p.RefDrawColorVector[0].ToArgb());
            }

            p.TraceStatusVector[0] = TraceState.OFF;             // an OFF trace shows neither
            p.TraceDisplayModeVector[0] = TraceDisplayMode.DataAndReference;
            Bitmap off = Draw(p);
            Assert.NotEqual(p.DataDrawColorVector[0].ToArgb(), off.GetPixel(380, 162).ToArgb());
            Assert.NotEqual(p.RefDrawColorVector[0].ToArgb(), off.GetPixel(380, 228).ToArgb());
        }

        [Fact]
        public void MarkerStringsFollowTheLayout()
        {
            var p = Plotter();
            Draw(p);
            // three strings 100 px wide, 12 high, 2 px inside the plot area; two columns take 2 + 1
            var expected = new Dictionary<L, int[]>
            {
                { L.OneColumnTopLeft,     new[] { 62, 32, 62, 44, 62, 56 } },
                { L.OneColumnTopRight,    new[] { 638, 32, 638, 44, 638, 56 } },
                { L.OneColumnBottomLeft,  new[] { 62, 322, 62, 334, 62, 346 } },
                { L.OneColumnBottomRight, new[] { 638, 322, 638, 334, 638, 346 } },
                { L.TwoColumnsTop,        new[] { 62, 32, 62, 44, 638, 32 } },
                { L.TwoColumnsBottom,     new[] { 62, 334, 62, 346, 638, 334 } },
            };
            foreach (var e in expected)
            {
                // Each string is 100 px wide and 12 high. Top rows start at 30 + 2 = 32. Bottom
                // rows end at 360 − 2, so three strings start at 322 and two at 334. Right columns
                // start at 740 − 2 − 100 = 638.
                p.MarkerLayout = e.Key;
                for (int k = 0; k < 3; k++)
                    Assert.Equal(new Point(e.Value[2 * k], e.Value[2 * k + 1]), p.MarkerStringPoint(k, 3, 100, 12));
            }
        }

        [Fact]
        public void PowerPlotDrawsDivXGridColumns()
        {
            // plot area x 40..760: 20 columns of 36 px
            var p = new EVRIVEX_PwrPlotterControl { Width = 800, Height = 400, BorderLeft = 40, BorderRight = 40, DivX = 20 };
            var b = new Bitmap(800, 400);
            p.DrawToBitmap(b, p.ClientRectangle);
            // These are the first and last inner lines: 40 + 36 = 76 and 760 − 36 = 724.
            Assert.Equal(p.GridColor.ToArgb(), b.GetPixel(76, 100).ToArgb());
            Assert.Equal(p.GridColor.ToArgb(), b.GetPixel(724, 100).ToArgb());
        }

        [Fact]
        public void BatteryPagesTakeBothPackets()
        {
            // the forms copy battery packets 0 and 1 (64 bytes each) at offsets 0 and 64
            var packet = new byte[64];
            // Each copy writes bytes 64 to 127. The test passes only if both buffers hold at least
            // 128 bytes; a shorter buffer makes Array.Copy throw.
            Array.Copy(packet, 0, new EVRIVEX_FastPlotterControl().InfoBatteria, 64, 64);
            Array.Copy(packet, 0, new EVRIVEX_PwrPlotterControl().InfoBatteria, 64, 64);
        }
    }
}
