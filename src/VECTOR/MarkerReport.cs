/*
 * Holds one marker's readout as a read-only record. The constructor copies an id, a frequency, a
 * measurement string and four trace flags into private fields, and get-only properties return them
 * unchanged afterwards.
 */
namespace VECTOR
{
    public class MarkerReport
    {
        private string mkId;
        public string MkId
        {
            get { return mkId; }
        }

        private string mkFrequency;
        public string MkFrequency
        {
            get { return mkFrequency; }
        }

        private string meas;
        public string Meas
        {
            get { return meas; }
        }

        /// <summary>
        /// These false initializers never last, since the only constructor assigns all four flags.
        /// </summary>
        private bool trace1 = false;
        public bool Trace1
        {
            get { return trace1; }
        }

        private bool trace2 = false;
        public bool Trace2
        {
            get { return trace2; }
        }

        private bool trace3 = false;
        public bool Trace3
        {
            get { return trace3; }
        }

        private bool trace4 = false;
        public bool Trace4
        {
            get { return trace4; }
        }        

        /// <summary>
        /// Flags come first, then the strings in id, frequency, measurement order; strings are
        /// stored as given, without parsing, and null is kept.
        /// </summary>
        public MarkerReport(bool IsTr1, bool IsTr2, bool IsTr3, bool IsTr4, string MarkerId, string MkFreq, string MeasTrace)
        {
            mkId = MarkerId;
            mkFrequency = MkFreq;
            meas = MeasTrace;
            trace1 = IsTr1;
            trace2 = IsTr2;
            trace3 = IsTr3;
            trace4 = IsTr4;
        }    
    }
}
