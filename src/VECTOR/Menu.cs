/*
 * Holds one soft-key menu. For each of six keys it keeps a pair of strings, an int handler and an
 * image resource name, along with handlers for the knob, Enter and some arrow keys. Strings and
 * handlers come in through the constructor, and images come later through SetButtonImages.
 */
using System;

namespace VECTOR
{
    // Soft-key menu: six keys (caption, state line, handler, picture) and the knob/key handlers
    public class Menu
    {
        public string Btn1AStr, Btn1BStr, Btn2AStr, Btn2BStr, Btn3AStr, Btn3BStr;
        public string Btn4AStr, Btn4BStr, Btn5AStr, Btn5BStr, Btn6AStr, Btn6BStr;
        public Func<int, int> Btn1Function, Btn2Function, Btn3Function, Btn4Function, Btn5Function, Btn6Function;
        /// <summary>
        /// Image names start as empty strings rather than null, so a menu built without
        /// SetButtonImages still has strings to test.
        /// </summary>
        public string Btn1ImgResName = "", Btn2ImgResName = "", Btn3ImgResName = "";
        public string Btn4ImgResName = "", Btn5ImgResName = "", Btn6ImgResName = "";

        /// <summary>
        /// The knob handler gets a direction and a double; the key handlers get only the double.
        /// </summary>
        public Func<IncrDirection, double, int> KnobFunction;
        public Func<double, int> EnterFunction;
        public Func<double, int> UpArrFunction;
        public Func<double, int> DownArrFunction;
        public Func<double, int> UpRightFunction;

        /// <summary>
        /// The stored arguments are kept as given, with no null checks, so a menu may leave any
        /// key's handler null.
        /// </summary>
        public Menu(string btn1AStr, string btn1BStr, string btn2AStr, string btn2BStr, string btn3AStr, string btn3BStr,
                    string btn4AStr, string btn4BStr, string btn5AStr, string btn5BStr, string btn6AStr, string btn6BStr,
                    Func<int, int> btn1Function, Func<int, int> btn2Function, Func<int, int> btn3Function,
                    Func<int, int> btn4Function, Func<int, int> btn5Function, Func<int, int> btn6Function,
                    Func<IncrDirection, double, int> knobFunction, Func<int> knobKeyFunction, Func<double, int> enterFunction,
                    Func<double, int> leftArrFunction, Func<double, int> rightArrFunction,
                    Func<double, int> upArrFunction, Func<double, int> downArrFunction, Func<double, int> upRightFunction,
                    Func<double, int> downLeftFunction, Func<double, int> downRightFunction)
        {
            Btn1AStr = btn1AStr; Btn1BStr = btn1BStr; Btn2AStr = btn2AStr; Btn2BStr = btn2BStr;
            Btn3AStr = btn3AStr; Btn3BStr = btn3BStr; Btn4AStr = btn4AStr; Btn4BStr = btn4BStr;
            Btn5AStr = btn5AStr; Btn5BStr = btn5BStr; Btn6AStr = btn6AStr; Btn6BStr = btn6BStr;
            Btn1Function = btn1Function; Btn2Function = btn2Function; Btn3Function = btn3Function;
            Btn4Function = btn4Function; Btn5Function = btn5Function; Btn6Function = btn6Function;
            KnobFunction = knobFunction;
            EnterFunction = enterFunction;
            UpArrFunction = upArrFunction;
            DownArrFunction = downArrFunction;
            UpRightFunction = upRightFunction;
        }

        /// <summary>
        /// Replaces all six image names at once; an empty string stands for a key with no image.
        /// </summary>
        public void SetButtonImages(string img1, string img2, string img3, string img4, string img5, string img6)
        {
            Btn1ImgResName = img1; Btn2ImgResName = img2; Btn3ImgResName = img3;
            Btn4ImgResName = img4; Btn5ImgResName = img5; Btn6ImgResName = img6;
        }
    }
}
