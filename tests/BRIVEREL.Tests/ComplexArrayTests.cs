/*
 * Checks three ArrayOps helpers on small complex arrays: in-place division of doubles, rotation by
 * a signed shift, and single-precision division into a separate result array, where a zero divisor
 * yields zero.
 */
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    public class ComplexArrayTests
    {
        // The element-wise quotient was named Add; it is Divide now, and it divides.
        [Fact]
        public void DivideGivesElementQuotients()
        {
            ComplexDouble[] left = { ComplexDouble.Create(6d, 0d), ComplexDouble.Create(1d, 1d) };
            ComplexDouble[] right = { ComplexDouble.Create(3d, 0d), ComplexDouble.Create(0d, 1d) };
            // With two arguments Divide writes the quotients back into left. For example, (1 + i)
            // / i gives 1 − i.
            ArrayOps.Divide(left, right);
            Assert.True(ComplexDouble.AreApproximatelyEqual(ComplexDouble.Create(2d, 0d), left[0], 1e-12));
            Assert.True(ComplexDouble.AreApproximatelyEqual(ComplexDouble.Create(1d, -1d), left[1], 1e-12));
        }

        [Fact]
        public void RotateMovesElementsUpOrDownByTheShift()
        {
            ComplexDouble[] values = { ComplexDouble.Create(1d, 0d), ComplexDouble.Create(2d, 0d), ComplexDouble.Create(3d, 0d) };
            // A shift of −1 moves each element down one place, wrapping the first to the end:
            // 1,2,3 becomes 2,3,1. The shift of +2 then moves each up two places: 2,3,1 becomes
            // 3,1,2.
            ArrayOps.RotateElements(values, -1);
            Assert.Equal(new[] { 2d, 3d, 1d }, new[] { values[0].GetX(), values[1].GetX(), values[2].GetX() });
            ArrayOps.RotateElements(values, 2);
            Assert.Equal(new[] { 3d, 1d, 2d }, new[] { values[0].GetX(), values[1].GetX(), values[2].GetX() });
        }

        [Fact]
        public void SingleDivideGivesZeroWhereDivisorIsZero()
        {
            ComplexSingle[] left = { ComplexSingle.Create(8f, 4f), ComplexSingle.Create(5f, 5f) };
            ComplexSingle[] right = { ComplexSingle.Create(2f, 0f), ComplexSingle.Zero };
            ComplexSingle[] result = new ComplexSingle[2];
            ArrayOps.Divide(left, right, result);
            Assert.True(ComplexSingle.AreApproximatelyEqual(ComplexSingle.Create(4f, 2f), result[0], 1e-6f));
            // A tolerance of 0 demands an exact zero for the element divided by Zero.
            Assert.True(ComplexSingle.AreApproximatelyEqual(ComplexSingle.Zero, result[1], 0f));
        }
    }
}
