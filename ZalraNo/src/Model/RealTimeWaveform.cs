/*
 * Holds sample arrays keyed by channel name. The dictionary starts empty and can be replaced
 * wholesale through the setter.
 */
using System.Collections.Generic;

namespace ZalraNo.Model
{
    public class RealTimeWaveform
    {
        private Dictionary<string, double[]> _waveformsByChannel = new Dictionary<string, double[]>();

        public Dictionary<string, double[]> WaveformsByChannel
        {
            get { return _waveformsByChannel; }
            set { _waveformsByChannel = value; }
        }
    }
}
