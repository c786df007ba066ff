/*
 * Holds the status shown for a highlighted objective: its name, owner, claiming guild, and ts. ts
 * is its latest recent change time, or DateTime.MinValue when there is none.
 */
using System;
using System.Windows;

namespace Gw2WvWMapControl
{
    public class WvWObjectiveDisplay : DependencyObject
    {
        public DateTime ts;
        public string owner;
        public string name;
        public string owner_guild;

        public WvWObjectiveDisplay( string name, string owner, string owner_guild, DateTime ts )
        {
            this.owner = owner;
            this.owner_guild = owner_guild;
            this.name = name;
            this.ts = ts;
        }
    }
}
