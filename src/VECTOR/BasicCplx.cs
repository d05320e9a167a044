/*
 * Holds a complex number as public, mutable real and imaginary doubles.
 */
namespace VECTOR
{
    public class BasicCplx
    {
        public double Real;
        public double Imag;

        public BasicCplx(double re, double im)
        {
            Real = re; Imag = im;
        }
    }
}
