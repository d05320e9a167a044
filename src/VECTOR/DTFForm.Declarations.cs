/*
 * Constants, enums and delegate types shared by the partial files of the distance-to-fault form;
 * some values come from constants declared elsewhere in the class.
 */
namespace VECTOR
{
    public partial class DTFForm
    {
        /// <summary>
        /// The two flags hold opposite booleans, so a call can pass a named value instead of a bare
        /// true or false for whether the grid is dropped.
        /// </summary>
        private const bool kKeepGrid = false;
        private const bool kNoGrid = true;

        /// <summary>
        /// Label selectors are numbered per menu group from 1, except the SETUP2 group, which also
        /// has 0 for its normal case.
        /// </summary>
        private const int LBL_LOAD_SCL_REF_LEVEL = 1;
        private const int LBL_LOAD_SCL_REF_POS = 2;
        private const int LBL_LOAD_SCL_POINT_PER_DIV_IDX = 3;

        private const int LBL_LOAD_SETUP_FILTER_BWT = 1;
        private const int LBL_LOAD_SETUP_SWEEP_POINT = 2;
        private const int LBL_LOAD_SETUP_SWEEP_TIME = 3;
        private const int LBL_LOAD_SETUP_MEAS_POINT_TIME = 4;

        private const int LBL_LOAD_SETUP2_NORMAL = 0;
        private const int LBL_LOAD_SETUP2_STEP_KNOB_RATIO = 1;
        private const int LBL_LOAD_SETUP2_UI_TIME = 2;

        private const int NumOfTrace = TRACE_NUMBER;
        /// <summary>
        /// The lowest output power is the maximum attenuation negated, so an attenuation of 30
        /// would give a minimum of -30.
        /// </summary>
        private const int OUTPUT_POWER_MIN = -DEFAULT_MAX_OUTPUT_POWER_ATTENUATION;
        private const int OUTPUT_POWER_MAX = DEFAULT_MAX_OUTPUT_POWER_AT0dB;

        private enum DTFMode { Auto, SingleShot, FromFile }
        private enum DTFWindow { None, Hamming, Hann, Blackman }

        private enum MenuList
        {
            TRACE, MEASURE, FORMAT, SCALE, SETUP, SETUP2, SETUP3, MEASSETUPS, CAL, CAL3T, MODE, UTILITY, SAVE, POWER,
            CW_DBG, MKLAYOUT1, MKLAYOUT2, DTF, MARKER_NORMAL_1, MARKER_NORMAL_2, MARKER_MAIN
        }

        private enum MeasureMode { VNA = 0, RADPATTERN = 1, SPECTRUM = 2 }

        /// <summary>
        /// Each trace value equals a measurement status mask, so it can be tested against the same
        /// masks.
        /// </summary>
        private enum PossibleTracesConfig
        {
            TR1_S11 = MEAS_STATUS_MASK_S11, TR2_S21 = MEAS_STATUS_MASK_S21, TR3_S22 = MEAS_STATUS_MASK_S22,
            TR4_S12 = MEAS_STATUS_MASK_S12, TR_REF = MEAS_STATUS_MASK_REF
        }

        private enum MeasurementSetupStatus { CW_DBG_FLG = MEAS_STATUS_MASK_CWDBG }

        private delegate void GestBattDel(bool batt, int lev, bool charge);
        private delegate void PlotDel();
        private delegate void ReloadMenuDel(int val);
        private delegate void PlotInitDel(bool ReInitAmplVector);
    }
}
