/*
 * Maps a bound value to true when it equals the converter parameter, and maps true back to that
 * parameter.
 */
#region

using System;
using System.Globalization;
using System.Windows.Data;

#endregion

namespace MimeTec.Applications.VPad.Converters
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            return Value.Equals(Parameter);
        }

        public object ConvertBack(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            // A false value returns Binding.DoNothing, so the source is left unchanged.
            return Value.Equals(true) ? Parameter : Binding.DoNothing;
        }
    }
}
