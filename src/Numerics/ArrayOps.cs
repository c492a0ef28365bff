/*
 * Performs element-wise work on arrays of ComplexDouble and ComplexSingle: clamping, rotation,
 * range finding, approximate comparison, offsetting, scaling, multiply and divide, copying,
 * reversal, normalisation and reciprocals. Most methods overwrite the array passed in. The
 * three-array Multiply and Divide write into a result array that may be one of the inputs, and the
 * two-array forms use this to work in place. Multi-array loops take their length from one array,
 * so the other arrays must be at least that long. The ComplexSingle rotate borrows a per-thread
 * scratch buffer through RentScratch and ReleaseScratch, called as a pair around its use.
 */
namespace Numerics
{

    /// <summary>
    /// Static helpers that work on complex arrays in place or into a caller-given result array. The
    /// single-precision rotate uses one scratch buffer per thread.
    /// </summary>
    internal sealed class ArrayOps
    {
        /// <summary>
        /// The constructor is private, so the class is never instantiated and its members are used
        /// only through the type.
        /// </summary>
        private ArrayOps()
        {
        }
        /// <summary>
        /// Set to true by RentScratch and back to false by ReleaseScratch. Being thread-static,
        /// each thread has its own flag.
        /// </summary>
        [System.ThreadStatic]
        static bool scratchInUse;
        /// <summary>
        /// Starts null on each thread and is replaced by a larger array on demand. It is never
        /// shrunk, so it may be longer than the current request.
        /// </summary>
        [System.ThreadStatic]
        static ComplexSingle[] scratchBuffer;
        /// <summary>
        /// Limits only X to the range from min to max and keeps Y. With min 0 and max 10, an X of
        /// 12 becomes Min(10, 12) = 10, then Max(0, 10) = 10. If min exceeds max, the outer Max
        /// makes every X equal to min.
        /// </summary>
        public static void ClampX(ComplexDouble[] values, double min, double max)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ComplexDouble.Create(System.Math.Max(min, System.Math.Min(max, values[i].GetX())), values[i].GetY());
            }
        }
        /// <summary>
        /// Clamps X and Y separately, each to its own bound taken from min and max. The fields are
        /// assigned through the array element, so the stored struct changes in place. If a lower
        /// bound exceeds its upper bound, the outer Min makes that component equal to the upper
        /// bound.
        /// </summary>
        public static void ClampToBounds(ComplexDouble[] values, ComplexDouble min, ComplexDouble max)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i].X = System.Math.Min(System.Math.Max(values[i].X, min.X), max.X);
                values[i].Y = System.Math.Min(System.Math.Max(values[i].Y, min.Y), max.Y);
            }
        }
        /// <summary>
        /// Clamps X into 0 to 1 and also sets Y to zero, which leaves each element with no Y part.
        /// </summary>
        public static void ClampXToUnit(ComplexDouble[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i].X = System.Math.Min(System.Math.Max(values[i].X, 0d), 1d);
                values[i].Y = 0d;
            }
        }
        /// <summary>
        /// Reuses the thread's buffer unless it is missing or no longer than the request; otherwise
        /// a new array of exactly length replaces it. The caller gets the shared array and must use
        /// only its first length slots.
        /// </summary>
        static void RentScratch(int length, ref ComplexSingle[] buffer)
        {
            scratchInUse = true;
            if (scratchBuffer == null || length >= scratchBuffer.Length)
            {
                scratchBuffer = new ComplexSingle[length];
            }
            buffer = scratchBuffer;
        }
        /// <summary>
        /// Clears only the caller's reference. The thread-static buffer itself is kept so the next
        /// rental on this thread can reuse it.
        /// </summary>
        static void ReleaseScratch(ref ComplexSingle[] buffer)
        {
            scratchInUse = false;
            buffer = null;
        }

        /// <summary>
        /// A shift of zero returns at once. Other shifts write every element into a fresh array at
        /// its rotated place and then copy the result back. A single in-place pass would overwrite
        /// elements before they were moved.
        /// </summary>
        public static void RotateElements(ComplexDouble[] values, int shift)
        {
            if (shift == 0)
            {
                return;
            }
            int length = values.Length;
            ComplexDouble[] rotated = new ComplexDouble[length];
            for (int i = 0; i < length; i++)
            {
                // Element i moves to (i + shift) mod length. For example, with length 5 and shift
                // 2, index 4 lands at index 1; a negative shift moves elements down.
                rotated[((i + shift) % length + length) % length] = values[i];
            }
            // Copies the rotated elements back so the caller's array reference holds the result.
            for (int j = 0; j < length; j++)
            {
                values[j] = rotated[j];
            }
        }
        /// <summary>
        /// Works like the ComplexDouble version, with the same index formula, but avoids a new
        /// allocation on each call by renting the per-thread scratch array. The scratch can be
        /// longer than values, so only indexes below length are written and copied back.
        /// </summary>
        public static void RotateElements(ComplexSingle[] values, int shift)
        {
            if (shift == 0)
            {
                return;
            }
            int length = values.Length;
            ComplexSingle[] rotated = null;
            RentScratch(length, ref rotated);
            for (int i = 0; i < length; i++)
            {
                rotated[((i + shift) % length + length) % length] = values[i];
            }
            for (int j = 0; j < length; j++)
            {
                values[j] = rotated[j];
            }
            ReleaseScratch(ref rotated);
        }
        /// <summary>
        /// Sets min to the largest double and max to the smallest before scanning, so the first
        /// element replaces both. For an empty array the two sentinels come back unchanged.
        /// </summary>
        public static void GetXRange(ComplexDouble[] values, ref double min, ref double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            for (int i = 0; i < values.Length; i++)
            {
                double x = values[i].GetX();
                min = System.Math.Min(x, min);
                max = System.Math.Max(x, max);
            }
        }
        /// <summary>
        /// Single-precision twin of the range scan: an empty array leaves min at float.MaxValue and
        /// max at float.MinValue.
        /// </summary>
        public static void GetXRange(ComplexSingle[] values, ref float min, ref float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < values.Length; i++)
            {
                float x = values[i].GetX();
                min = System.Math.Min(x, min);
                max = System.Math.Max(x, max);
            }
        }
        /// <summary>
        /// Arrays of different length are never equal. Otherwise the first pair that
        /// ComplexDouble.AreApproximatelyEqual rejects returns false. Two empty arrays return true.
        /// </summary>
        public static bool AreApproximatelyEqual(ComplexDouble[] left, ComplexDouble[] right, double tolerance)
        {
            if (left.Length != right.Length)
            {
                return false;
            }
            for (int i = 0; i < left.Length; i++)
            {
                if (!ComplexDouble.AreApproximatelyEqual(left[i], right[i], tolerance))
                {
                    return false;
                }
            }
            return true;
        }
        public static bool AreApproximatelyEqual(ComplexSingle[] left, ComplexSingle[] right, float tolerance)
        {
            if (left.Length != right.Length)
            {
                return false;
            }
            for (int i = 0; i < left.Length; i++)
            {
                if (!ComplexSingle.AreApproximatelyEqual(left[i], right[i], tolerance))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Adds offset to X only and leaves Y as it is. The ref local updates the stored struct
        /// rather than a copy.
        /// </summary>
        public static void Offset(ComplexDouble[] values, double offset)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexDouble item = ref values[i];
                item.X = item.X + offset;
            }
        }
        /// <summary>
        /// Adds the complex offset to every element through ComplexDouble.Add, so both parts can
        /// change.
        /// </summary>
        public static void Offset(ComplexDouble[] values, ComplexDouble offset)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexDouble item = ref values[i];
                item = ComplexDouble.Add(item, offset);
            }
        }
        public static void Offset(ComplexSingle[] values, float offset)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexSingle item = ref values[i];
                item.X = item.X + offset;
            }
        }
        public static void Offset(ComplexSingle[] values, ComplexSingle offset)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexSingle item = ref values[i];
                item = ComplexSingle.Add(item, offset);
            }
        }
        public static void Scale(ComplexDouble[] values, double factor)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexDouble item = ref values[i];
                item = ComplexDouble.Multiply(item, factor);
            }
        }
        /// <summary>
        /// Scales only values[start] through values[start + count - 1]. For example, start 2 and
        /// count 3 touches indexes 2, 3 and 4. A count of zero or less changes nothing.
        /// </summary>
        public static void Scale(ComplexDouble[] values, double factor, int start, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ref ComplexDouble item = ref values[i + start];
                item = ComplexDouble.Multiply(item, factor);
            }
        }
        public static void Scale(ComplexDouble[] values, ComplexDouble factor)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexDouble item = ref values[i];
                item = ComplexDouble.Multiply(item, factor);
            }
        }
        public static void Scale(ComplexDouble[] values, ComplexDouble factor, int start, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ref ComplexDouble item = ref values[i + start];
                item = ComplexDouble.Multiply(item, factor);
            }
        }
        public static void Scale(ComplexSingle[] values, float factor)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexSingle item = ref values[i];
                item = ComplexSingle.Multiply(item, factor);
            }
        }
        public static void Scale(ComplexSingle[] values, float factor, int start, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ref ComplexSingle item = ref values[i + start];
                item = ComplexSingle.Multiply(item, factor);
            }
        }
        public static void Scale(ComplexSingle[] values, ComplexSingle factor)
        {
            for (int length = values.Length, i = 0; i < length; i++)
            {
                ref ComplexSingle item = ref values[i];
                item = ComplexSingle.Multiply(item, factor);
            }
        }
        public static void Scale(ComplexSingle[] values, ComplexSingle factor, int start, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ref ComplexSingle item = ref values[i + start];
                item = ComplexSingle.Multiply(item, factor);
            }
        }

        /// <summary>
        /// Passes target as both the left operand and the result. This is sound because each index
        /// is read before it is written, and no other index is touched.
        /// </summary>
        public static void Multiply(ComplexDouble[] target, ComplexDouble[] right)
        {
            Multiply(target, right, target);
        }
        /// <summary>
        /// Multiplies pairwise over left.Length elements, so right and result must hold at least
        /// that many.
        /// </summary>
        public static void Multiply(ComplexDouble[] left, ComplexDouble[] right, ComplexDouble[] result)
        {
            for (int length = left.Length, i = 0; i < length; i++)
            {
                result[i] = ComplexDouble.Multiply(left[i], right[i]);
            }
        }
        public static void Multiply(ComplexSingle[] target, ComplexSingle[] right)
        {
            Multiply(target, right, target);
        }
        public static void Multiply(ComplexSingle[] left, ComplexSingle[] right, ComplexSingle[] result)
        {
            for (int length = left.Length, i = 0; i < length; i++)
            {
                result[i] = ComplexSingle.Multiply(left[i], right[i]);
            }
        }
        public static void Divide(ComplexDouble[] target, ComplexDouble[] right)
        {
            Divide(target, right, target);
        }
        public static void Divide(ComplexDouble[] left, ComplexDouble[] right, ComplexDouble[] result)
        {
            for (int length = left.Length, i = 0; i < length; i++)
            {
                result[i] = ComplexDouble.Divide(left[i], right[i]);
            }
        }
        public static void Divide(ComplexSingle[] target, ComplexSingle[] right)
        {
            Divide(target, right, target);
        }
        /// <summary>
        /// Unlike the ComplexDouble form, a divisor that ComplexSingle.NotEqual does not report as
        /// different from zero gives a zero result instead of calling ComplexSingle.Divide.
        /// </summary>
        public static void Divide(ComplexSingle[] left, ComplexSingle[] right, ComplexSingle[] result)
        {
            ComplexSingle zero = ComplexSingle.Zero;
            for (int length = left.Length, i = 0; i < length; i++)
            {
                if (ComplexSingle.NotEqual(right[i], zero))
                {
                    result[i] = ComplexSingle.Divide(left[i], right[i]);
                }
                else
                {
                    result[i] = zero;
                }
            }
        }

        /// <summary>
        /// The loop runs over destination.Length, so source must be at least as long. Any extra
        /// source elements are ignored.
        /// </summary>
        public static void CopyFrom(ComplexDouble[] destination, ComplexDouble[] source)
        {
            for (int i = 0; i < destination.Length; i++)
            {
                destination[i] = source[i];
            }
        }
        public static void CopyFrom(ComplexSingle[] destination, ComplexSingle[] source)
        {
            for (int i = 0; i < destination.Length; i++)
            {
                destination[i] = source[i];
            }
        }

        /// <summary>
        /// Swaps mirrored pairs for length / 2 steps. With length 5 it swaps 0 with 4 and 1 with 3,
        /// and the middle element 2 stays put. Empty and single-element arrays are left unchanged.
        /// </summary>
        public static void Reverse(ComplexDouble[] values)
        {
            {
                ComplexDouble temp;
                int length = values.Length;
                int i = 0;
                for (; i < length / 2; i++)
                {
                    temp = values[i];
                    values[i] = values[length - 1 - i];
                    values[length - 1 - i] = temp;
                }
            }
        }
        /// <summary>
        /// Maps the X range onto 0 to 1 by scaling by 1 / (max - min) and then shifting X by -min /
        /// (max - min). With X values 2 and 6, scaling by 1/4 gives 0.5 and 1.5, and the shift of
        /// -0.5 gives 0 and 1. The scale step uses Scale, so it also applies to Y, while the shift
        /// changes X only.
        /// </summary>
        public static void NormalizeX(ComplexDouble[] values)
        {
            double min = 0d;
            double max = 0d;
            GetXRange(values, ref min, ref max);
            Scale(values, 1d / (max - min));
            Offset(values, -min / (max - min));
        }
        /// <summary>
        /// Same two-step mapping in single precision, with the range taken from the float
        /// GetXRange.
        /// </summary>
        public static void NormalizeX(ComplexSingle[] values)
        {
            float min = 0f;
            float max = 0f;
            GetXRange(values, ref min, ref max);
            Scale(values, 1f / (max - min));
            Offset(values, -min / (max - min));
        }

        /// <summary>
        /// Replaces each element with 1 divided by it, using complex division with a real 1 as the
        /// dividend.
        /// </summary>
        public static void Reciprocal(ComplexDouble[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ComplexDouble.Divide(ComplexDouble.FromReal(1d), values[i]);
            }
        }
        public static void Reciprocal(ComplexSingle[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ComplexSingle.Divide(ComplexSingle.FromReal(1f), values[i]);
            }
        }
    }
}
