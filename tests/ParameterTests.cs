/*
 * Unit tests for the parameter classes and the XML settings store. Integer and double parameters
 * are stepped, clamped and moved through their increment presets. A double parameter's settings
 * string is loaded into a second parameter. A settings tree is saved to a temporary file and read
 * back. Each test builds its own objects, so no state passes between tests.
 */
using System.IO;
using Xunit;

namespace VECTOR.Tests
{
    public class ParameterTests
    {
        [Fact]
        public void IntParameterClampsValueAndStep()
        {
            IntParameter p = new IntParameter(5, 0, 2, 10, 0, 4, 1);
            p.Incr(IncrDirection.Up, 10);      // 10 * 2 limited to MaxStep 4
            // From 5, ten steps of 2 would add 20, but only 4 is added, so the value is 9; one
            // more step of 2 would give 11, which is held at 10.
            Assert.Equal(9, p.UiVal);
            p.Incr(IncrDirection.Up, 1);
            Assert.Equal(10, p.UiVal);         // limited to MaxVal
            p.UiVal = -3;
            Assert.Equal(0, p.UiVal);
        }

        [Fact]
        public void DoubleParameterStepsThroughItsPresets()
        {
            DoubleParameter p = new DoubleParameter(100, 0, 1, 3000, 0.1, new double[] { 0.1, 1, 10, 100 });
            // One preset up from a step of 1 in the list gives 10.
            p.SetIncrPreset(IncrDirection.Up, 1);
            Assert.Equal(10, p.IncrStep);
            p.Incr(IncrDirection.Down, 2);
            // With the step at 10, two steps down take 100 to 100 − 2 × 10 = 80.
            Assert.Equal(80, p.UiVal);
            p.SetIncrPreset(IncrDirection.Up, 5);
            Assert.Equal(100, p.IncrStep);     // stays at the last preset
            p.Incr(IncrDirection.Up, 100);     // 100 steps limited to the largest preset
            // 80 plus the capped 100 gives 180; 5000 is then clamped to the 3000 upper limit.
            Assert.Equal(180, p.UiVal);
            p.UiVal = 5000;
            Assert.Equal(3000, p.UiVal);
        }

        [Fact]
        public void SettingsStringRoundTrips()
        {
            DoubleParameter p = new DoubleParameter(123.456, 0, 0.5, 3000, 1, 100, 0.001);
            DoubleParameter q = new DoubleParameter(1, 0, 1, 3000, 1, 100, 0.001);
            q.LoadFromString(p.GetSettingsString());
            Assert.Equal(123.456, q.UiVal);
            // The increment step travels in the string along with the value, so both come back.
            Assert.Equal(0.5, q.IncrStep);
            q.LoadFromString("garbage");       // a bad string leaves the value alone
            Assert.Equal(123.456, q.UiVal);
        }

        [Fact]
        public void XmlconfigSavesAndReadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "vector_cfg_test.xml");
            // The file is removed first so that the constructor given false finds nothing and
            // throws; the one given true then starts from nothing.
            File.Delete(path);
            Assert.Throws<FileNotFoundException>(() => new Xmlconfig(path, false));
            Xmlconfig cfg = new Xmlconfig(path, true);
            // Nested indexers are written without creating the nodes first, and the float, int,
            // string and bool views are each read back after the save.
            cfg.Settings["DTF"]["FREQ"]["START"].floatValue = 1.5f;
            cfg.Settings["DTF"]["TRACE"]["ACTIVETRACE"].intValue = 3;
            cfg.Settings["DTF"]["NAME"].Value = "cable";
            cfg.Settings["USEKNOB"].boolValue = true;
            cfg.Save(path);
            Xmlconfig back = new Xmlconfig(path, false);
            Assert.Equal(1.5f, back.Settings["DTF"]["FREQ"]["START"].floatValue);
            Assert.Equal(3, back.Settings["DTF"]["TRACE"]["ACTIVETRACE"].intValue);
            Assert.Equal("cable", back.Settings["DTF"]["NAME"].Value);
            Assert.True(back.Settings["USEKNOB"].boolValue);
        }
    }
}
