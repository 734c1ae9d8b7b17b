/*
 * Holds one named numeric value that can be serialized, and a channel built from only a name keeps
 * its value at zero.
 */
using System;

namespace ConductorConnect
{
    [Serializable]
    public class Channel
    {
        public string name = string.Empty;
        public double val;

        public Channel(string name)
        {
            this.name = name;
        }

        public Channel(string name, double val)
        {
            this.name = name;
            this.val = val;
        }
    }
}
