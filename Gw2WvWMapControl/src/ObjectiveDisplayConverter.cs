/*
 * Turns a WvWObjectiveDisplay into multi-line status text. The text holds the name with its owner,
 * an optional claiming-guild line, and a countdown to five minutes after the ts timestamp.
 */
using System;
using System.Windows.Data;

namespace Gw2WvWMapControl
{
    public class ObjectiveDisplayConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (null == value) return "";
            return ObjectiveDisplayToText(value as WvWObjectiveDisplay);
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        private string ObjectiveDisplayToText( WvWObjectiveDisplay obj )
        {
            // Please excuse the hackiness.  This is fairly cheap and dirty.
            TimeSpan timeToEnd = new TimeSpan(0,5,0) - (DateTime.UtcNow - obj.ts);
            string owner = ( string.IsNullOrEmpty(obj.owner_guild) ? "" : "\nClaimed by " + obj.owner_guild );
            // ts is measured against UtcNow, so it must be UTC. If ts was 2 minutes ago the line
            // reads "RI ends in 03:00". After five minutes, or when ts is DateTime.MinValue, the
            // span is negative and the line is dropped.
            string time = ( timeToEnd.TotalSeconds >= 0 ? "\nRI ends in " + timeToEnd.ToString( "mm\\:ss" ) : "" );
            return obj.name + " (" + obj.owner + ")" + owner + time;
        }
    }
}
