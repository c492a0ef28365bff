/*
 * Maps strings that are null, empty or only whitespace to null for display bindings, passes other
 * strings through, and returns values unchanged on the way back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Fenvitro.Briverel.Converters
{
	public class NullIfEmptyConverter : IValueConverter
	{
		public NullIfEmptyConverter() : base() { }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string s = value as string;
			// Any value that is not a string becomes null through the as cast.
			return string.IsNullOrWhiteSpace(s) ? null : s;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
