/*
 * Returns true when the bound enum value's text equals the converter parameter, ignoring case, so
 * a control such as a radio button is checked for exactly one value. ConvertBack turns true into
 * the parameter parsed as the target enum type.
 */
using System;
using System.Windows.Data;

namespace OscilloscopeTool.Converters {
    // 简单的枚举到布尔值转换器
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null) return false;
            string enumValue = value.ToString();
            string targetValue = parameter.ToString();
            return enumValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool boolValue && boolValue)
                return Enum.Parse(targetType, parameter.ToString(), true);
            return null;
        }
    }
}
