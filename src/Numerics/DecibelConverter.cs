/*
 * Converts amplitude ratios to decibels as 20·log10(a) and back, so amplitude 10 gives 20 dB and
 * 20 dB gives 10.
 */
using System;

namespace Numerics
{
   static class DecibelConverter
   {
      public static Double ToDecibels(Double amplitude)
      {
         return (20 * System.Math.Log(amplitude)) / System.Math.Log(10);
      }
      
      public static Double FromDecibels(Double decibels)
      {
         return System.Math.Exp(decibels * System.Math.Log(10) / 20);
      }
   }
}
