/*
 * Carries one real-time reading from an SSR unit. It holds the unit's clock time and the span the
 * data covers, four calculated amplitudes, memory usage, a reserved byte area, and a map of
 * amplitude and waveform arrays keyed by numeric ID. The ID constants come in three blocks of
 * four, one ID per phase: 1–4, 17–20 and 33–36. Every field has a default, so a new instance can
 * be read before anything is filled in.
 */
using System;
using System.Collections.Generic;

namespace ZalraNo.Model
{
    /// <summary>
    /// Contains the actual real-time data from an SSR-unit
    /// </summary>
    public class SSRRealTimeData
    {
        /// <summary>
        /// Int16 constants widen implicitly to int, so they can be used directly as keys of
        /// AmplitudeAndWaveformData.
        /// </summary>
        public const Int16 ID_AMPL_1S_PH1 = 1;
        public const Int16 ID_AMPL_1S_PH2 = 2;
        public const Int16 ID_AMPL_1S_PH3 = 3;
        public const Int16 ID_AMPL_1S_PH4 = 4;
        public const Int16 ID_AMPL_10S_PH1 = 17;
        public const Int16 ID_AMPL_10S_PH2 = 18;
        public const Int16 ID_AMPL_10S_PH3 = 19;
        public const Int16 ID_AMPL_10S_PH4 = 20;
        public const Int16 ID_WAVEFORM_PH1 = 33;            // Waveform for phase 1
        public const Int16 ID_WAVEFORM_PH2 = 34;            // Waveform for phase 2
        public const Int16 ID_WAVEFORM_PH3 = 35;            // Waveform for phase 3
        public const Int16 ID_WAVEFORM_PH4 = 36;            // Waveform for phase 4

        /// <summary>
        /// Length of data area
        /// </summary>
        private int _DataLength;

        public int DataLength
        {
            get { return _DataLength; }
            set { _DataLength = value; }
        }

        /// <summary>
        /// Current time on unit
        /// </summary>
        private DateTime _CurrentTime = DateTime.ParseExact("2000-01-01;00:00:00", "yyyy-MM-dd;HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);

        public DateTime CurrentTime
        {
            get { return _CurrentTime; }
            set { _CurrentTime = value; }
        }

        /// <summary>
        /// Start for the data
        /// </summary>
        private DateTime _FromTime = DateTime.ParseExact("2000-01-01;00:00:00", "yyyy-MM-dd;HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);

        public DateTime FromTime
        {
            get { return _FromTime; }
            set { _FromTime = value; }
        }

        /// <summary>
        /// End for the data
        /// </summary>
        private DateTime _ToTime = DateTime.ParseExact("2000-01-01;00:00:00", "yyyy-MM-dd;HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);

        public DateTime ToTime
        {
            get { return _ToTime; }
            set { _ToTime = value; }
        }

        // Calculated amplitudes
        private double _IRMS1;
        private double _IRMS2;
        private double _IRMS3;
        private double _IRMS4;

        public double IRMS1
        {
            get { return _IRMS1; }
            set { _IRMS1 = value; }
        }

        public double IRMS2
        {
            get { return _IRMS2; }
            set { _IRMS2 = value; }
        }

        public double IRMS3
        {
            get { return _IRMS3; }
            set { _IRMS3 = value; }
        }

        public double IRMS4
        {
            get { return _IRMS4; }
            set { _IRMS4 = value; }
        }

        // Memory used
        private double _MemUsed;

        public double MemUsed
        {
            get { return _MemUsed; }
            set { _MemUsed = value; }
        }

        /// <summary>
        /// Starts as 20 zero bytes, but the setter accepts an array of any length, or null.
        /// </summary>
        private byte[] _Reserved = new byte[20];

        public byte[] Reserved
        {
            get { return _Reserved; }
            set { _Reserved = value; }
        }

        /// <summary>
        /// Starts empty, so indexing an ID that was never filled throws KeyNotFoundException.
        /// TryGetValue or ContainsKey avoids that.
        /// </summary>
        private Dictionary<int, double[]> _AmplitudeAndWaveformData = new Dictionary<int, double[]>();

        /// <summary>
        /// Contains double[]:s with amplitude and waveform data
        /// </summary>
        public Dictionary<int, double[]> AmplitudeAndWaveformData
        {
            get { return _AmplitudeAndWaveformData; }
            set { _AmplitudeAndWaveformData = value; }
        }
    }
}
