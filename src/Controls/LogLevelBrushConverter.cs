/*
 * Gives the logging library's LogLevel the same brush mapping that LogKeyLevelToBrushConverter
 * gives LogKeyLevel. The parameter "Fg" selects a dark text colour and any other parameter a pale
 * background.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Tools.CQ.LI.Logging;

namespace Tools.CQ.LI.Controls
{
    public class LogLevelBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type returns DoNothing, so the target keeps its current value.
            if (!(value is LogLevel level))
                return System.Windows.Data.Binding.DoNothing;

            // Only the exact string "Fg" counts as foreground; a missing parameter gives the
            // background brush.
            var isFg = parameter as string == "Fg";

            // Each call allocates a new brush. Values outside the five named levels get black text
            // on a transparent background.
            return level switch
            {
                LogLevel.Debug => isFg
                    ? new SolidColorBrush(Color.FromRgb(0x75, 0x75, 0x75))
                    : new SolidColorBrush(Color.FromRgb(0xF5, 0xF5, 0xF5)),
                LogLevel.Info => isFg
                    ? new SolidColorBrush(Color.FromRgb(0x15, 0x65, 0xC0))
                    : new SolidColorBrush(Color.FromRgb(0xE3, 0xF2, 0xFD)),
                LogLevel.Warn => isFg
                    ? new SolidColorBrush(Color.FromRgb(0xE6, 0x51, 0x00))
                    : new SolidColorBrush(Color.FromRgb(0xFF, 0xF3, 0xE0)),
                LogLevel.Error => isFg
                    ? new SolidColorBrush(Color.FromRgb(0xB7, 0x1C, 0x1C))
                    : new SolidColorBrush(Color.FromRgb(0xFF, 0xEB, 0xEE)),
                LogLevel.Fatal => isFg
                    ? new SolidColorBrush(Color.FromRgb(0x88, 0x00, 0x88))
                    : new SolidColorBrush(Color.FromRgb(0xFC, 0xE4, 0xEC)),
                _ => isFg
                    ? new SolidColorBrush(Colors.Black)
                    : new SolidColorBrush(Colors.Transparent)
            };
        }

        /// <summary>
        /// Conversion back is not supported; DoNothing leaves the bound source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => System.Windows.Data.Binding.DoNothing;
    }
}
