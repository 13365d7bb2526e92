/*
 * A WPF value converter that turns a LogKeyLevel into a brush. The binding parameter "Fg" selects
 * a darker text colour for the level; any other parameter selects a pale background colour for the
 * same level.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Tools.CQ.LI.Service;

namespace Tools.CQ.LI.Controls
{
    public class LogKeyLevelToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a LogKeyLevel, null included, returns DoNothing, so the
            // binding leaves the target's current value as it is.
            if (!(value is LogKeyLevel level))
                return System.Windows.Data.Binding.DoNothing;

            // Only the exact string "Fg" selects foreground; null or any other parameter gives the
            // background brush.
            var isFg = parameter as string == "Fg";

            // A new brush is built on every call. A level outside the five named cases falls back
            // to black text on a transparent background.
            return level switch
            {
                LogKeyLevel.Debug => isFg
                    ? new SolidColorBrush(Color.FromRgb(0x75, 0x75, 0x75))
                    : new SolidColorBrush(Color.FromRgb(0xF5, 0xF5, 0xF5)),
                LogKeyLevel.Info => isFg
                    ? new SolidColorBrush(Color.FromRgb(0x15, 0x65, 0xC0))
                    : new SolidColorBrush(Color.FromRgb(0xE3, 0xF2, 0xFD)),
                LogKeyLevel.Warn => isFg
                    ? new SolidColorBrush(Color.FromRgb(0xE6, 0x51, 0x00))
                    : new SolidColorBrush(Color.FromRgb(0xFF, 0xF3, 0xE0)),
                LogKeyLevel.Error => isFg
                    ? new SolidColorBrush(Color.FromRgb(0xB7, 0x1C, 0x1C))
                    : new SolidColorBrush(Color.FromRgb(0xFF, 0xEB, 0xEE)),
                LogKeyLevel.Fatal => isFg
                    ? new SolidColorBrush(Color.FromRgb(0x88, 0x00, 0x88))
                    : new SolidColorBrush(Color.FromRgb(0xFC, 0xE4, 0xEC)),
                _ => isFg
                    ? new SolidColorBrush(Colors.Black)
                    : new SolidColorBrush(Colors.Transparent)
            };
        }

        /// <summary>
        /// Conversion back to the source is not supported; DoNothing leaves the source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => System.Windows.Data.Binding.DoNothing;
    }
}
