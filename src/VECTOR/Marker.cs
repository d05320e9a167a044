/*
 * Holds the state of one plot marker in public fields, with no behaviour of its own. The
 * parameterless constructor gives a disabled, unselected LOG_MAG marker at abscissa 0 with units
 * MHz and dB.
 */
namespace VECTOR
{
    public class Marker
    {
        public enum FormatTypeEnum { LOG_MAG, PHASE, SWR, SMITH, LIN_MAG }

        public bool Enabled;
        public bool Selected;
        public FormatTypeEnum FormatType;
        public double AbscissaValue;
        public string AbscissaUnit;
        public BasicCplx OrdinateValue;
        public string OrdinateUnit;
        public IntParameter FreqVectorIdx;
        public bool DeltaEnable;
        public int MaxMinEnable;            // 0 off, 1 min, 2 max
        public bool TrackEnable;
        public string DisplayString;
        public string[] SmithInfo;

        /// <summary>
        /// The default IntParameter arguments are passed as they stand; their meaning lies in
        /// IntParameter.
        /// </summary>
        public Marker()
            : this(false, false, FormatTypeEnum.LOG_MAG, 0, "MHz", new BasicCplx(0, 0), "dB", new IntParameter(0, 0, 1, int.MaxValue, 0, 1000, 1), "")
        {
        }

        public Marker(bool Enabled, bool Selected, FormatTypeEnum FormatType, double AbscissaValue, string AbscissaUnit,
                      BasicCplx OrdinateValue, string OrdinateUnit, IntParameter FreqVectorIdx, string DisplayString)
        {
            this.Enabled = Enabled;
            this.Selected = Selected;
            this.FormatType = FormatType;
            this.AbscissaValue = AbscissaValue;
            this.AbscissaUnit = AbscissaUnit;
            this.OrdinateValue = OrdinateValue;
            this.OrdinateUnit = OrdinateUnit;
            this.FreqVectorIdx = FreqVectorIdx;
            this.DisplayString = DisplayString;
            // Both constructors start SmithInfo as two null strings. DeltaEnable, MaxMinEnable and
            // TrackEnable keep their defaults of false, 0 (off) and false.
            SmithInfo = new string[2];
        }
    }
}
