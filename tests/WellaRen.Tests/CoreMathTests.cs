/*
 * Checks CoreMath's wrapping and clamping helpers on fixed values. Circular folds any integer into
 * 0 to n−1, so −10 with 4 gives 2. The limit helpers change a variable passed by reference.
 */
using BRANENO.Lib.MathEx;
using Xunit;

namespace WellaRen.Tests
{
    public class CoreMathTests
    {
        [Fact]
        public void CircularWrapsNegativeAndLargeValues()
        {
            Assert.Equal(255, CoreMath.Circular(-1, 256));
            Assert.Equal(2, CoreMath.Circular(-10, 4));
            // 253 is past the range of 252 by one, so it wraps once to 1.
            Assert.Equal(1, CoreMath.Circular(253, 252));
            Assert.Equal(0, CoreMath.Circular(0, 3));
        }

        [Fact]
        public void LimitsClampTheVariable()
        {
            int v = 40;
            CoreMath.MinMaxLimit(ref v, 0, 31);
            Assert.Equal(31, v);
            v = -3;
            CoreMath.MinMaxLimit(ref v, 0, 31);
            Assert.Equal(0, v);
            // MinLimit raises to a lower bound, MaxLimit lowers to an upper bound (ValMax/ValMin in callers)
            int max = 5, min = 5;
            CoreMath.MinLimit(ref max, 9);
            CoreMath.MaxLimit(ref min, 2);
            Assert.Equal(9, max);
            Assert.Equal(2, min);
            // Limited caps 300 at 255, one below the 256 it is given.
            Assert.Equal(255, CoreMath.Limited(300, 256));
        }
    }
}
