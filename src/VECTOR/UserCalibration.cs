/*
 * Records the start and stop frequency and point count of a finished calibration, and compares a
 * new sweep against them to return Matching, Interpolate or Incompatible.
 */
namespace VECTOR
{
    public class UserCalibration
    {


        public bool IsValid;
        public double StartFreq;
        public double StopFreq;
        public int PointNumber;

        public UserCalibration() //constructor
        {
            //member to all zero
            IsValid = false;
            StartFreq = 0;
            StopFreq = 0;
            PointNumber = 0;
        }
        public void Discard()
        {
            IsValid = false;
            StartFreq = 0;
            StopFreq = 0;
            PointNumber = 0;
        }
        /// <summary>
        /// Done marks the calibration valid, and Discard clears it again.
        /// </summary>
        public void Done(double StartFreq, double StopFreq, int PointNumber)
        {
            this.StartFreq = StartFreq;
            this.StopFreq = StopFreq;
            this.PointNumber = PointNumber;

            IsValid = true;
        }
        public CalCompatibleResult CalcCompatibleResult(double NewStartFreq, double NewStopFreq, int NewSweepPointNumber)
        {
            // Stays Incompatible if no calibration is valid or the new range reaches past the
            // calibrated one.
            CalCompatibleResult result = CalCompatibleResult.Incompatible;

            if (IsValid == true)
            {
                // Frequencies are compared with exact double equality. Example: a calibration of
                // 1–3 GHz at 101 points against a sweep of 1–3 GHz at 201 points gives
                // Interpolate.
                if (StartFreq == NewStartFreq && StopFreq == NewStopFreq)
                {
                    if (PointNumber == NewSweepPointNumber)
                    {
                        result = CalCompatibleResult.Matching;
                    }
                    else
                    {
                        result = CalCompatibleResult.Interpolate;
                    }
                }
                else if (StartFreq <= NewStartFreq && StopFreq >= NewStopFreq)  //cal range contains new range
                {
                    // A new range inside the calibrated one interpolates, whatever its point
                    // count.
                    result = CalCompatibleResult.Interpolate;
                }
            }
            return result;
        }
    }
}
