using System;
using System.Collections.Generic;

namespace ZalraNo.Model.Event
{
    /// <summary>
    /// One record of an event: samples of several channels at one sample rate.
    /// </summary>
    [Serializable]
    public class RecordDataModel
    {
        /// <summary>
        /// Kinds of recorded data.
        /// </summary>
        public enum EventDataType
        {
            WAVE,
            RMS
        }

        private EventDataType dataTypeAsType = EventDataType.WAVE;
        private int sampleRate;
        private int preTrigTime;
        private Dictionary<string, ChannelDataModel> channels = new Dictionary<string, ChannelDataModel>();

        /// <summary>
        /// The kind of data in this record.
        /// </summary>
        public EventDataType DataTypeAsType
        {
            get { return dataTypeAsType; }
            set { dataTypeAsType = value; }
        }

        /// <summary>
        /// Samples per second (Hz).
        /// </summary>
        public int SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; }
        }

        /// <summary>
        /// Time recorded before the trigger, in ms.
        /// </summary>
        public int PreTrigTime
        {
            get { return preTrigTime; }
            set { preTrigTime = value; }
        }

        /// <summary>
        /// Channels by their number, "0" upwards.
        /// </summary>
        public Dictionary<string, ChannelDataModel> Channels
        {
            get { return channels; }
        }

        /// <summary>
        /// The channel with this number.
        /// </summary>
        public ChannelDataModel getChannelData(string channel)
        {
            return channels[channel];
        }
    }
}
