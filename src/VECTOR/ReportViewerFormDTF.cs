/*
 * Passes the DTF report parameters to the base report with five column headers, then adds one
 * marker row per list entry, in list order.
 */
using System.Collections.Generic;

namespace VECTOR
{
    // Report of the DTF form: as ReportViewerForm, with operator, site and the marker distance
    public class ReportViewerFormDTF : ReportViewerForm
    {
        public ReportViewerFormDTF(ReportParamDTF rp, List<MarkerReportDTF> markers, bool osk)
            : base(rp.Version, rp.PlotImageLogo, rp.ReportTitle, rp.ReportSubTitle, rp.ReportDateTimeString, rp.PlotImagePath,
                   new bool[] { rp.Trace1Active, rp.Trace2Active, rp.Trace3Active, rp.Trace4Active },
                   new string[] { rp.Trace1Descr, rp.Trace2Descr, rp.Trace3Descr, rp.Trace4Descr },
                   rp.OperatorName, rp.SiteName, new string[] { "Trace", "Marker", "Frequency", "Distance", "Value" })
        {
            foreach (MarkerReportDTF mk in markers)
                AddMarkerRow(mk.Trace1, mk.Trace2, mk.Trace3, mk.Trace4, mk.MkId, mk.MkFrequency, mk.MkDist, mk.Meas);
        }
    }
}
