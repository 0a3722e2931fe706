/*
 * Maps a boolean selection state to a brush for one-way WPF bindings: blue when selected, light
 * grey otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SpaceFillUI
{
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing a null or non-bool value throws.
            bool isSelected = (bool)value;
            return isSelected 
                ? new SolidColorBrush(Color.FromRgb(0, 122, 255))  // #007AFF
                : new SolidColorBrush(Color.FromRgb(229, 229, 234));  // #E5E5EA
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so two-way bindings through this converter fail.
            throw new NotImplementedException();
        }
    }
}
