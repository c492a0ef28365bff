/*
 * Converts amplitude ratios to and from decibels with the 20·log10 rule, each inverting the other.
 */
using System;

namespace Numerics {
internal static class AmplitudeMath {
public static double ToDecibels(double amplitude) {
// Zero amplitude gives negative infinity and a negative amplitude gives NaN.
return 20 * Math.Log(amplitude) / Math.Log(10);}

public static double FromDecibels(double decibels) {
return Math.Exp(decibels * Math.Log(10) / 20);}}}
