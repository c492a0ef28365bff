/*
 * Flattens multi-line text for display by turning each line break into a single space; converting
 * back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Numerics {
    sealed class NewlineToSpaceConverter : IValueConverter {
        public NewlineToSpaceConverter() : base() {
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string s = (string) value;
			// Windows line pairs are replaced first, because running the \n pass first would turn
			// "a\r\nb" into "a\r b".
			s = s.Replace("\r\n", " ");
			s = s.Replace("\n", " ");
			return s;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
