/*
 * Holds a channel selection as three lists of names plus a flag for whether subtypes apply; the
 * lists start empty and UseSubtypes starts true. Empty is true only when both MainChannels and
 * ExtraChannels have no entries, and SubTypes is not checked. The getters return the list objects
 * themselves, so callers edit them in place, and the setters replace them.
 */
using System.Collections.Generic;

namespace ZalraNo.Model.Event
{
    public class ChannelSelection
    {
        public bool Empty
        {
            get
            {
                if (MainChannels.Count == 0 && ExtraChannels.Count == 0)
                {
                    return true;
                }

                return false;
            }
        }

        private bool useSubtypes = true;

        public bool UseSubtypes
        {
            get { return useSubtypes; }
            set { useSubtypes = value; }
        }

        private List<string> mainChannels = new List<string>();

        public List<string> MainChannels
        {
            get { return mainChannels; }
            set { mainChannels = value; }
        }

        private List<string> subTypes = new List<string>();

        public List<string> SubTypes
        {
            get { return subTypes; }
            set { subTypes = value; }
        }

        private List<string> extraChannels = new List<string>();

        public List<string> ExtraChannels
        {
            get { return extraChannels; }
            set { extraChannels = value; }
        }
    }
}
