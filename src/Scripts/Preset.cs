/*
 * Groups a named, serializable list of channels, and a preset built from only a name starts with
 * its own empty list.
 */
using System;
using System.Collections.Generic;

namespace ConductorConnect
{
    [Serializable]
    public class Preset
    {
        public List<Channel> channels;

        public string name = string.Empty;

        public Preset(string name)
        {
            this.name = name;
            channels = new List<Channel>();
        }

        /// <summary>
        /// Stores the caller's list without copying, so later changes through either reference show
        /// in both.
        /// </summary>
        public Preset(string name, List<Channel> channels)
        {
            this.name = name;
            this.channels = channels;
        }

        /// <summary>
        /// Names come out in list order, and an empty list gives an empty array.
        /// </summary>
        public String[] channelNamesAsArray()
        {
            String[] result = new String[channels.Count];
            for(int i = 0; i < channels.Count; i++)
            {
                result[i] = channels[i].name;
            }
            return result;
        }
    }
}
