/*
 * Converts a Gw2Api.WvWMaps value for a one-way binding, and the binding's ConverterParameter
 * picks the output. "Letter" gives a one-letter string and "Colour" gives one of the shared static
 * brushes. Any other parameter yields an empty string, and ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace Gw2WvWMapControl
{
    public class MapNameConverter : IValueConverter
    {
        /// <summary>
        /// The brushes are built once and shared by every binding that uses this converter, instead
        /// of being created on each conversion.
        /// </summary>
        private static SolidColorBrush RedBrush = new SolidColorBrush(Colors.Red);
        private static SolidColorBrush BlueBrush = new SolidColorBrush(Colors.Blue);
        private static SolidColorBrush GreenBrush = new SolidColorBrush(Colors.Green);
        private static SolidColorBrush BlackBrush = new SolidColorBrush(Colors.Black);
        private static SolidColorBrush TransparentBrush = new SolidColorBrush(Colors.Transparent);

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Gw2Api.WvWMaps map = (Gw2Api.WvWMaps)value;
            object returnValue = "";

            // The parameter is compared as text, so the plain string "Letter" written in XAML
            // matches. The comparison is case-sensitive.
            if (parameter.ToString() == "Letter")
            {
                switch (map)
                {
                    case Gw2Api.WvWMaps.MAP_BLUE:
                        returnValue = "B";
                        break;
                    case Gw2Api.WvWMaps.MAP_RED:
                        returnValue = "R";
                        break;
                    case Gw2Api.WvWMaps.MAP_GREEN:
                        returnValue = "G";
                        break;
                    // Any other map, such as MAP_ETERNAL_BATTLEGROUNDS, falls through to "N".
                    default:
                        returnValue = "N";
                        break;
                }
            }
            else if (parameter.ToString() == "Colour")
            {
                switch (map)
                {
                    case Gw2Api.WvWMaps.MAP_BLUE:
                        returnValue = BlueBrush;
                        break;
                    case Gw2Api.WvWMaps.MAP_RED:
                        returnValue = RedBrush;
                        break;
                    case Gw2Api.WvWMaps.MAP_GREEN:
                        returnValue = GreenBrush;
                        break;
                    // A map with no team colour gets a transparent brush, so whatever lies behind
                    // the element stays visible.
                    default:
                        returnValue = TransparentBrush;
                        break;
                }


            }
            return returnValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
