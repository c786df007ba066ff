/*
 * Scales bound numbers by fractions taken from the ConverterParameter of a multi-binding, and
 * shapes the result to the binding's target type. Size and Point take a two-element double[] and
 * scale values[0] and values[1] separately. Thickness and the plain double fallback scale only
 * values[0] by a single number. Every result is also written to the debug output.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Gw2WvWMapControl
{
    public class PercentageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Numbers are parsed with en-US rules whatever culture the binding passes in, so a XAML
        /// parameter such as "0.5" reads the same on every machine.
        /// </summary>
        static System.Globalization.CultureInfo usCulture = new System.Globalization.CultureInfo("en-US");

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType.Name == "Size")
            {
                double[] percentages = parameter as double[];
                // Example: percentages {0.5, 0.25} with values 400 and 200 give Size(200, 50).
                Size output = new Size(percentages[0] * System.Convert.ToDouble(values[0], usCulture), percentages[1] * System.Convert.ToDouble(values[1], usCulture));
                System.Diagnostics.Debug.WriteLine("Size:" + output);
                return output;
            }
            else if (targetType.Name == "Point")
            {
                double[] percentages = parameter as double[];
                Point output = new Point(percentages[0] * System.Convert.ToDouble(values[0], usCulture), percentages[1] * System.Convert.ToDouble(values[1], usCulture));
                System.Diagnostics.Debug.WriteLine("Point:" + output);
                return output;
            }
            else if (targetType.Name == "Thickness")
            {
                double thickness0 = System.Convert.ToDouble(parameter, usCulture) * System.Convert.ToDouble(values[0], usCulture);
                System.Diagnostics.Debug.WriteLine("Thickness:" + thickness0);
                // Only left and top get the scaled value. For example, parameter "0.1" with
                // values[0] of 300 gives Thickness(30, 30, 0, 0).
                return new Thickness(thickness0, thickness0, 0, 0);
            }

            // Every target type other than Size, Point and Thickness lands here and gets a bare
            // double. For example, parameter "0.25" with values[0] of 200 returns 50.
            double percentage = System.Convert.ToDouble(parameter, usCulture);
            double result = System.Convert.ToDouble(values[0], usCulture) * percentage;
            System.Diagnostics.Debug.WriteLine("Double:" + result);
            return result;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
