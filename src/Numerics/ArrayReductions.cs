/*
 * Computes sums, sums of squares, means, variances, standard deviations and Euclidean distances
 * over arrays of single- and double-precision complex values. Each public reduction calls a
 * private recursive helper over the whole array. The helper adds ranges of at most 1000 elements
 * in a plain loop, and splits larger ranges at the midpoint before adding the two results. Mean
 * builds on Sum, Variance on Mean and SumSquares, and StandardDeviation on Variance.
 */
using System;
using System.Runtime;
using System.Runtime.Remoting;
namespace Numerics
{
internal sealed class ArrayReductions
{
	/// <summary>
	/// The private constructor blocks instantiation, since every member is static.
	/// </summary>
	ArrayReductions()
	{
	}
	
	public static ComplexSingle Sum(ComplexSingle[] data)
	{
		return SumRange(data, 0, data.Length);
	}
	
	/// <summary>
	/// Pairwise summation over the half-open range [start, end). For example, 2500 elements split
	/// into [0,1250) and [1250,2500), and each of those splits again into 625-element ranges that
	/// the loop sums.
	/// </summary>
	private static ComplexSingle SumRange(ComplexSingle[] data, int start, int end)
	{
		if (end - start <= 1000)
		{
			ComplexSingle total = ComplexSingle.Zero;
			for (int i = start; i < end; i++)
			{
				total = ComplexSingle.Add(total, data[i]);
			}
			return total;
		}
		// Addition binds tighter than the shift, so this is (start + end) / 2 rounded down; start
		// 0 and end 1001 give 500.
		int num = start + end >> 1;
		return ComplexSingle.Add(SumRange(data, start, num), SumRange(data, num, end));
	}
	
	public static ComplexDouble Sum(ComplexDouble[] data)
	{
		return SumRange(data, 0, data.Length);
	}
	
	private static ComplexDouble SumRange(ComplexDouble[] data, int start, int end)
	{
		if (end - start <= 1000)
		{
			ComplexDouble total = ComplexDouble.Zero;
			for (int i = start; i < end; i++)
			{
				total = ComplexDouble.Add(total, data[i]);
			}
			return total;
		}
		int num = start + end >> 1;
		return ComplexDouble.Add(SumRange(data, start, num), SumRange(data, num, end));
	}
	
	public static ComplexSingle SumSquares(ComplexSingle[] data)
	{
		return SumSquaresRange(data, 0, data.Length);
	}
	
	/// <summary>
	/// Each term is data[i] times itself under complex multiplication, not the squared modulus, so
	/// 1+1i contributes 0+2i.
	/// </summary>
	private static ComplexSingle SumSquaresRange(ComplexSingle[] data, int start, int end)
	{
		if (end - start <= 1000)
		{
			ComplexSingle total = ComplexSingle.Zero;
			for (int i = start; i < end; i++)
			{
				total = ComplexSingle.Add(total, ComplexSingle.
					Multiply(data[i], data[i]));
			}
			return total;
		}
		int num = start + end >> 1;
		return ComplexSingle.Add(SumSquaresRange(data, start, num), SumSquaresRange(data, num, end));
	}
	
	public static ComplexDouble SumSquares(ComplexDouble[] data)
	{
		return SumSquaresRange(data, 0, data.Length);
	}
	
	private static ComplexDouble SumSquaresRange(ComplexDouble[] data, int start, int end)
	{
		if (end - start <= 1000)
		{
			ComplexDouble total = ComplexDouble.Zero;
			for (int i = start; i < end; i++)
			{
				total = ComplexDouble.Add(total, ComplexDouble.
					Multiply(data[i], data[i]));
			}
			return total;
		}
		int num = start + end >> 1;
		return ComplexDouble.Add(SumSquaresRange(data, start, num), SumSquaresRange(data, num, end));
	}
	
	/// <summary>
	/// For {1+1i, 3+3i} the sum 4+4i divided by 2 gives 2+2i.
	/// </summary>
	public static ComplexSingle Mean(ComplexSingle[] data)
	{
		return ComplexSingle.Divide(
			Sum(data), data.Length);
	}
	
	public static ComplexDouble Mean(ComplexDouble[] data)
	{
		return ComplexDouble.Divide(
			Sum(data), data.Length);
	}
	
	/// <summary>
	/// Computes the mean of the squares minus the square of the mean. For {1, 3} with zero
	/// imaginary parts, SumSquares is 10, which divided by 2 gives 5, and the mean 2 squared is 4,
	/// so the result is 1.
	/// </summary>
	public static ComplexSingle Variance(ComplexSingle[] data)
	{
		if (data.Length == 0)
		{
			throw new DivideByZeroException("length of data is zero");
		}
		ComplexSingle mean = Mean(data);
		return ComplexSingle.Subtract(
			ComplexSingle.Divide(
			SumSquares(data), data.Length), ComplexSingle.Multiply(mean, mean));
	}
	
	public static ComplexDouble Variance(ComplexDouble[] data)
	{
		if (data.Length == 0)
		{
			throw new DivideByZeroException("length of data is zero");
		}
		ComplexDouble mean = Mean(data);
		return ComplexDouble.Subtract(
			ComplexDouble.Divide(
			SumSquares(data), data.Length), ComplexDouble.Multiply(mean, mean));
	}
	
	/// <summary>
	/// The empty check throws before Variance is reached, then the complex square root is taken.
	/// </summary>
	public static ComplexSingle StandardDeviation(ComplexSingle[] data)
	{
		if (data.Length == 0)
		{
			throw new DivideByZeroException("length of data is zero");
		}
		return ComplexMath.Sqrt(Variance(data));
	}
	
	public static ComplexDouble StandardDeviation(ComplexDouble[] data)
	{
		if (data.Length == 0)
		{
			throw new DivideByZeroException("length of data is zero");
		}
		return ComplexMath.Sqrt(Variance(data));
	}
	
	public static float Distance(ComplexSingle[] first, ComplexSingle[] 
		second)
	{
		// Math.Sqrt works in double, so the float sum is widened and the root narrowed back.
		return (float)Math.Sqrt(
			SquaredDistanceRange(first, second, 0, first.Length));
	}
	
	/// <summary>
	/// Sums the squared modulus of second[i] - first[i] using the same midpoint split. Only
	/// first.Length sets the range, so a shorter second array makes the indexing throw. For
	/// example, 1+2i against 4+6i gives 3+4i, which adds 9 + 16 = 25, for a distance of 5.
	/// </summary>
	private static float SquaredDistanceRange(ComplexSingle[] first, ComplexSingle[] 
		second, 
		int start, int end)
	{
		if (end - start <= 1000)
		{
			float num = 0f;
			for (int i = start; i < end; i++)
			{
				ComplexSingle difference = ComplexSingle.Subtract(
					second[i], first[i]);
				num += 
					difference.Re * difference.Re + difference.Im * difference.Im;
			}
			return num;
		}
		int num2 = start + end >> 1;
		return SquaredDistanceRange(first, second, start, num2) + 
			SquaredDistanceRange(first, 
			second, num2, end);
	}
	
	public static double Distance(ComplexDouble[] first, ComplexDouble[] 
		second)
	{
		return Math.Sqrt(
			SquaredDistanceRange(first, second, 0, first.Length));
	}
	
	private static double SquaredDistanceRange(ComplexDouble[] first, ComplexDouble[] 
		second, 
		int start, int end)
	{
		if (end - start <= 1000)
		{
			double num = 0.0;
			for (int i = start; i < end; i++)
			{
				ComplexDouble difference = ComplexDouble.Subtract(
					second[i], first[i]);
				num += 
					difference.Re * difference.Re + difference.Im * difference.Im;
			}
			return num;
		}
		int num2 = start + end >> 1;
		return SquaredDistanceRange(first, second, start, num2) + 
			SquaredDistanceRange(first, 
			second, num2, end);
	}
}
}
