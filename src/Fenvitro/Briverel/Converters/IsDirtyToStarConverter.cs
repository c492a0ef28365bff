/*
 * Turns a boolean dirty flag into a title suffix for one-way bindings: true yields " *" and false
 * yields an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Fenvitro.Briverel.Converters
{
	public class IsDirtyToStarConverter : IValueConverter
	{
		public IsDirtyToStarConverter() : base() { }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null or non-boolean value makes this unboxing cast throw.
			if ((bool)value)
			{
				return " *";
			}
			else
			{
				return "";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
