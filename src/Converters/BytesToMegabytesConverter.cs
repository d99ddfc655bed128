/*
 * Displays a byte count as megabytes rounded to one decimal for WPF bindings, by way of
 * StorageConverter; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using MimeTec.Applications.VPad.Managers;
using MimeTec.Libraries.CryptoEngine.Utilities;

namespace MimeTec.Applications.VPad.Converters
{
    public class BytesToMegabytesConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object Value, Type TargetType, object parameter, System.Globalization.CultureInfo Culture)
        {
            double size = 0;

            // The value must be a boxed ulong, because unboxing to any other type throws; zero
            // skips the conversion and yields 0.
            if ((ulong)Value > 0)
            {
                size = StorageConverter.Convert(Differential.Byte, (ulong)Value, StorageBase.Megabyte);
                size = Math.Round(size, 1);
            }

            return size;
        }

        public object ConvertBack(object Value, Type TargetType, object Parameter, System.Globalization.CultureInfo Culture)
        {
            // UnsetValue tells the binding that no value was produced.
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
