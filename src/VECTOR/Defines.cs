/*
 * Defines shared enums and small data holders for trace formats, measurements, calibration state,
 * display modes, plot colors and report content. None of these types has methods beyond
 * constructors, and nothing here checks or derives values. The three report classes are read-only
 * once built: each constructor copies its arguments into private fields, and only get-only
 * properties expose them. Callers must pass every value up front, in constructor order.
 */
using System;
using System.Drawing;

namespace VECTOR
{
    // Перечислитель для типа тракового формата    
    public enum TraceFormat
    {
        /// <summary>
        /// Unassigned is listed first, so it is value 0 and the default of any unset TraceFormat
        /// field. The other members count up from 1 in listed order, so LogMag is 1 and UnPhase is
        /// 11. Inserting a member in the middle renumbers every member after it.
        /// </summary>
        Unassigned, LogMag, Smith, Phase, Delay, Polar, LinMag, SWR,
        Real, Imm, InvSmith, UnPhase,
    }

    public enum TracePwrUnits
    {
        /// <summary>
        /// dBm is value 0, so an unset TracePwrUnits reads as dBm, not mWatt.
        /// </summary>
        dBm, mWatt
    }

    public enum TraceMeas
    {
        /// <summary>
        /// Unassigned is 0 and the default. The four named members follow in listed order: S11 is
        /// 1, S21 is 2, S12 is 3 and S22 is 4. This order is not numeric by name.
        /// </summary>
        Unassigned, S11, S21, S12, S22
    }

    public enum CalCompatibleResult
    {
        /// <summary>
        /// Incompatible is value 0, so a default CalCompatibleResult means incompatible until code
        /// sets Interpolate or Matching.
        /// </summary>
        Incompatible, Interpolate, Matching
    }

    public enum CalibrationStatus
    {
        /// <summary>
        /// Uncal is value 0 and the default. The members then run in listed order, so
        /// NoCalibEnabled is 5.
        /// </summary>
        Uncal,
        Cal,
        CalInterp,
        CalPreset,
        CalPresetInterp,
        NoCalibEnabled
    }

    public struct PowerMeasureStruct
    {
        /// <summary>
        /// Every field is a double that starts at 0 in a default instance. No member ties Dist to
        /// DistX and DistY, or MeasPower to RefPower, so callers must fill each field themselves.
        /// </summary>
        public double DistX;
        public double DistY;
        public double Dist;
        public double Phase;
        public double MeasPower;
        public double RefPower;
    }

    // Перечислитель для направлений маркера    
    public enum IncrDirection { Up, Down };

    // Перечислитель для состояния трака    
    public enum TraceState { ON, OFF };

    // Перечислитель для типа отсчета на тракове    
    public enum PowerPlotStartPosition { Begin, End };

    // Перечислитель для типа отображения трака    
    public enum TraceDisplayMode { Data, Reference, DataAndReference, DataMinusReference };

    // Перечислитель для режима работы анализатора    
    public enum VNAMode { FromFile, SingleShot, Auto };
    /// <summary>
    /// Standard is value 0, so it is the default plot type.
    /// </summary>
    public enum PlotTypeEnum { Standard, SmithChart, StandardAndSmithChart }

    public struct PlotterColorInfo
    {
        /// <summary>
        /// PlotterColorInfo is a struct, so assigning it copies every Color. A change made to a
        /// copy does not reach the original. In a default instance each Color field is Color.Empty.
        /// </summary>
        public Color BkgColor;
        public Color GridColor;
        public Color RefLineColor;                                               

        /// <summary>
        /// There are four data colors and, below them, four reference colors, each numbered 1 to 4.
        /// The struct holds them only, with no lookup from a number to its field.
        /// </summary>
        public Color DataDrawColor1;
        public Color DataDrawColor2;
        public Color DataDrawColor3;
        public Color DataDrawColor4;

        public Color RefDrawColor1;
        public Color RefDrawColor2;
        public Color RefDrawColor3;
        public Color RefDrawColor4;
        
        public Color NoteColor;
    }

    /// <summary>
    /// Contains data that will be printed in report
    /// </summary>
    public class ReportParam
    {
        /// <summary>
        /// Each field is set only in the constructor and read only through the get-only properties
        /// below, so a ReportParam cannot change after it is built.
        /// </summary>
        private string version;                 // Version of VECTOR software
        private string plotImageLogo;           // Picture that is printed in left top corner of report
        private string reportTitle;
        private string reportSubTitle;
        private string reportDateTimeString;
        private string plotImagePath;           // Screen shot of main graph (i.e. path to png file)
        /// <summary>
        /// The four active flags pair by number with the four description fields below. The class
        /// does not link them, so a description is kept even when its flag is false.
        /// </summary>
        private bool trace1Active;              
        private bool trace2Active;
        private bool trace3Active;
        private bool trace4Active;
        private string trace1Descr;             // String representation of trace path for trace1 (e.g. S11)
        private string trace2Descr;
        private string trace3Descr;
        private string trace4Descr;

        /// <summary>
        /// Each property returns its field as stored. A null passed to the constructor comes back
        /// here as null.
        /// </summary>
        public string Version { get { return version; } }
        public string PlotImageLogo { get { return plotImageLogo; } }
        public string ReportTitle { get { return reportTitle; } }
        public string ReportSubTitle { get { return reportSubTitle; } }
        public string ReportDateTimeString { get { return reportDateTimeString; } }
        public string PlotImagePath { get { return plotImagePath; } }
        public bool Trace1Active { get { return trace1Active; } }
        public bool Trace2Active { get { return trace2Active; } }
        public bool Trace3Active { get { return trace3Active; } }
        public bool Trace4Active { get { return trace4Active; } }
        public string Trace1Descr { get { return trace1Descr; } }
        public string Trace2Descr { get { return trace2Descr; } }
        public string Trace3Descr { get { return trace3Descr; } }
        public string Trace4Descr { get { return trace4Descr; } }

        /// <summary>
        /// Takes fourteen positional arguments: ten strings and four bools. Swapping two string
        /// arguments, such as the title and subtitle, still compiles and puts each value in the
        /// wrong field.
        /// </summary>
        public ReportParam(string ver, string PlotLogo, string RepTitle, string RepSubTitle, string RepDateTimeStr,
                           string PlotPath, bool Tr1Active, bool Tr2Active, bool Tr3Active, bool Tr4Active,
                           string Trace1Description, string Trace2Description, string Trace3Description, string Trace4Description)
        {
            // Each argument is stored unchanged, with no null check, trimming or format check on
            // the strings.
            version = ver;
            plotImageLogo = PlotLogo;
            reportTitle = RepTitle;
            reportSubTitle = RepSubTitle;
            reportDateTimeString = RepDateTimeStr;

            plotImagePath = PlotPath;
            trace1Active = Tr1Active;
            trace2Active = Tr2Active;
            trace3Active = Tr3Active;
            trace4Active = Tr4Active;
            trace1Descr = Trace1Description;
            trace2Descr = Trace2Description;
            trace3Descr = Trace3Description;
            trace4Descr = Trace4Description;            
        }
    }

    /// <summary>
    /// Contains data that will be printed in report
    /// </summary>
    public class ReportParamDTF
    {
        /// <summary>
        /// Holds the same fields as ReportParam, plus an operator name and a site name. The two
        /// classes share no base type, so code that takes one cannot take the other.
        /// </summary>
        private string version;                 // Version of VECTOR software
        private string plotImageLogo;           // Picture that is printed in left top corner of report
        private string reportTitle;
        private string reportSubTitle;
        private string reportDateTimeString;
        private string plotImagePath;           // Screen shot of main graph (i.e. path to png file)
        private bool trace1Active;
        private bool trace2Active;
        private bool trace3Active;
        private bool trace4Active;
        private string trace1Descr;             // String representation of trace path for trace1 (e.g. S11)
        private string trace2Descr;
        private string trace3Descr;
        private string trace4Descr;
        /// <summary>
        /// These two fields are set only from the last two constructor arguments.
        /// </summary>
        private string operatorName;
        private string siteName;

        public string Version { get { return version; } }
        public string PlotImageLogo { get { return plotImageLogo; } }
        public string ReportTitle { get { return reportTitle; } }
        public string ReportSubTitle { get { return reportSubTitle; } }
        public string ReportDateTimeString { get { return reportDateTimeString; } }
        public string PlotImagePath { get { return plotImagePath; } }
        public bool Trace1Active { get { return trace1Active; } }
        public bool Trace2Active { get { return trace2Active; } }
        public bool Trace3Active { get { return trace3Active; } }
        public bool Trace4Active { get { return trace4Active; } }
        public string Trace1Descr { get { return trace1Descr; } }
        public string Trace2Descr { get { return trace2Descr; } }
        public string Trace3Descr { get { return trace3Descr; } }
        public string Trace4Descr { get { return trace4Descr; } }
        public string OperatorName { get { return operatorName; } }
        public string SiteName { get { return siteName; } }

        /// <summary>
        /// Takes sixteen positional arguments in ReportParam's order, with OperatorName and
        /// SiteName added at the end.
        /// </summary>
        public ReportParamDTF(string ver, string PlotLogo, string RepTitle, string RepSubTitle, string RepDateTimeStr,
                              string PlotPath, bool Tr1Active, bool Tr2Active, bool Tr3Active, bool Tr4Active,
                              string Trace1Description, string Trace2Description, string Trace3Description, string Trace4Description,
                              string OperatorName, string SiteName)
        {
            version = ver;
            plotImageLogo = PlotLogo;
            reportTitle = RepTitle;
            reportSubTitle = RepSubTitle;
            reportDateTimeString = RepDateTimeStr;

            plotImagePath = PlotPath;
            trace1Active = Tr1Active;
            trace2Active = Tr2Active;
            trace3Active = Tr3Active;
            trace4Active = Tr4Active;
            trace1Descr = Trace1Description;
            trace2Descr = Trace2Description;
            trace3Descr = Trace3Description;
            trace4Descr = Trace4Description;
            // Here OperatorName and SiteName mean the constructor parameters, which hide the
            // properties of the same name. The fields therefore get the passed values, not the
            // still-null property results.
            this.operatorName = OperatorName;
            this.siteName = SiteName;
        }
    }
    /// <summary>
    /// Contains data that will be printed in report
    /// </summary>
    public class ReportParamAntenna
    {
        /// <summary>
        /// Unlike the other report classes, this one has no active flags and holds eight trace
        /// descriptions instead of four.
        /// </summary>
        private string version;                 // Version of VECTOR software
        private string plotImageLogo;           // Picture that is printed in left top corner of report
        private string reportTitle;
        private string reportSubTitle;
        private string reportDateTimeString;
        private string plotImagePath;           // Screen shot of main graph (i.e. path to png file)
        private string trace1Descr;             // String representation of trace path for trace1 (e.g. S11)
        private string trace2Descr;
        private string trace3Descr;
        private string trace4Descr;
        private string trace5Descr;
        private string trace6Descr;
        private string trace7Descr;
        private string trace8Descr;

        /// <summary>
        /// Twelve tab strings, named with a first digit from 1 to 3 and a second from 1 to 4. The
        /// class stores them one by one, not as an array.
        /// </summary>
        private string tab11;
        private string tab12;
        private string tab13;
        private string tab14;
        private string tab21;
        private string tab22;
        private string tab23;
        private string tab24;
        private string tab31;
        private string tab32;
        private string tab33;
        private string tab34;
        
        public string Version { get { return version; } }
        public string PlotImageLogo { get { return plotImageLogo; } }
        public string ReportTitle { get { return reportTitle; } }
        public string ReportSubTitle { get { return reportSubTitle; } }
        public string ReportDateTimeString { get { return reportDateTimeString; } }
        public string PlotImagePath { get { return plotImagePath; } }
        public string Trace1Descr { get { return trace1Descr; } }
        public string Trace2Descr { get { return trace2Descr; } }
        public string Trace3Descr { get { return trace3Descr; } }
        public string Trace4Descr { get { return trace4Descr; } }
        public string Trace5Descr { get { return trace5Descr; } }
        public string Trace6Descr { get { return trace6Descr; } }
        public string Trace7Descr { get { return trace7Descr; } }
        public string Trace8Descr { get { return trace8Descr; } }

        public string Tab11 { get { return tab11; } }
        public string Tab12 { get { return tab12; } }
        public string Tab13 { get { return tab13; } }
        public string Tab14 { get { return tab14; } }
        public string Tab21 { get { return tab21; } }
        public string Tab22 { get { return tab22; } }
        public string Tab23 { get { return tab23; } }
        public string Tab24 { get { return tab24; } }
        public string Tab31 { get { return tab31; } }
        public string Tab32 { get { return tab32; } }
        public string Tab33 { get { return tab33; } }
        public string Tab34 { get { return tab34; } }

        /// <summary>
        /// All twenty-six parameters are strings, so argument order alone decides which field each
        /// value lands in. For example, passing Tab21 in Tab14's place compiles and swaps those two
        /// values.
        /// </summary>
        public ReportParamAntenna(string ver, string PlotLogo, string RepTitle, string RepSubTitle, string RepDateTimeStr,
                              string PlotPath, string Trace1Description, string Trace2Description, string Trace3Description, string Trace4Description,
                              string Trace5Description, string Trace6Description, string Trace7Description, string Trace8Description,
                              string Tab11,string Tab12,string Tab13,string Tab14,
                              string Tab21, string Tab22, string Tab23, string Tab24,
                              string Tab31, string Tab32, string Tab33, string Tab34)
        {
            version = ver;
            plotImageLogo = PlotLogo;
            reportTitle = RepTitle;
            reportSubTitle = RepSubTitle;
            reportDateTimeString = RepDateTimeStr;

            plotImagePath = PlotPath;
            trace1Descr = Trace1Description;
            trace2Descr = Trace2Description;
            trace3Descr = Trace3Description;
            trace4Descr = Trace4Description;
            trace5Descr = Trace5Description;
            trace6Descr = Trace6Description;
            trace7Descr = Trace7Description;
            trace8Descr = Trace8Description;

            // As in ReportParamDTF, the Tab parameters hide the properties of the same name, so
            // each field gets the passed argument.
            this.tab11 = Tab11;
            this.tab12 = Tab12;
            this.tab13 = Tab13;
            this.tab14 = Tab14;
            this.tab21 = Tab21;
            this.tab22 = Tab22;
            this.tab23 = Tab23;
            this.tab24 = Tab24;
            this.tab31 = Tab31;
            this.tab32 = Tab32;
            this.tab33 = Tab33;
            this.tab34 = Tab34;            
        }
    }
}
