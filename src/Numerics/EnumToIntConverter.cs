/*
 * Binds enum values as integers: Convert unboxes the enum to int, which works for int-based enums,
 * and ConvertBack rebuilds an enum of the binding's target type from the number.
 */
namespace Numerics {
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;

    sealed class EnumToIntConverter : IValueConverter {
        public EnumToIntConverter() : base() {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return Enum.ToObject(targetType, value);
        }
    }
}
