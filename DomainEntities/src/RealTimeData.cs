/*
 * Holds one meter's latest readings: a constructor binds a PQSmartUnit, and after that any code
 * may assign the properties in any order. Each property reads and writes one backing field
 * directly, with no conversion, notification or cross-field checks. MemoryRatio is the only
 * derived value. It combines MemoryUsed with the bound unit's MemoryMax at the moment it is read.
 * The unit reference is the only state the object shares with something outside it.
 */
using System;

namespace DomainEntities
{
    /// <summary>
    /// Latest readings from one meter, each property simply holding what was last assigned, with no
    /// range checks.
    /// </summary>
    public class RealTimeData
    {
        /// <summary>
        /// The members take the implicit values 0, 1 and 2, so default(ReportStatus) is OK. The
        /// field below therefore has to set NO_REPORT explicitly. Reordering these members would
        /// change both their numeric values and that default.
        /// </summary>
        public enum ReportStatus
        {
            OK,
            FAILED,
            NO_REPORT
        }

        /// <summary>
        /// Needed only by MemoryRatio, which divides by this unit's MemoryMax.
        /// </summary>
        private PQSmartUnit _pqSmartUnit;

        /// <summary>
        /// The numeric fields here start at 0.0 because they are never initialised. A reading that
        /// has not arrived yet cannot be told apart from a genuine zero, unlike the DateTime fields
        /// further down, which use MinValue as a marker.
        /// </summary>
        private double _voltageLN_halfperiod;
        private double _voltageNEarth_halfperiod;
        private double _voltageLN_10periods;
        private double _voltageNEarth_10periods;
        private double _voltageLN_avgSinceLastCommand;
        private double _voltageNEarth_avgSinceLastCommand;
        private double _voltageLN_10min;
        private double _voltageNEarth_10min;
        private double _voltageLN_latestMin;
        private double _voltageNEarth_latestMin;
        private double _voltageLN_latestMax;
        private double _voltageNEarth_latestMax;
        private double _voltageLN_minSinceLastCommand;
        private double _voltageNEarth_minSinceLastCommand;
        private double _voltageLN_maxSinceLastCommand;
        private double _voltageNEarth_maxSinceLastCommand;
        private double _phaseAngle;
        private double _hF;
        private double _hF_latestPeakMax;
        private double _hF_latestPeakMin;
        private double _frequency;
        private double _tHD_LN_10periods;
        private double _tHD_NEarth_10periods;
        private double _tHD_LN_10min;
        private double _tHD_NEarth_10min;
        /// <summary>
        /// Both harmonic tables start empty rather than null, so readers can enumerate them before
        /// any data has arrived.
        /// </summary>
        private Harmonics _individualHarmonicsLN = new Harmonics();
        /// <summary>
        /// Each table is its own instance, so changes made through one never show in the other. Its
        /// setter may still replace it with null or with a shared object.
        /// </summary>
        private Harmonics _individualHarmonicsNEarth = new Harmonics();
        private double _flickerPst;
        private double _flickerIfl;
        private double _flickerPlt;
        /// <summary>
        /// Both waveform buffers start with 256 zero-filled points; a setter may replace one with
        /// an array of any length or null, so readers should not assume 256.
        /// </summary>
        private double[] _curveFormLN = new double[256];
        /// <summary>
        /// Each buffer gets its own array, so writing into the LN curve leaves the NEarth curve
        /// untouched.
        /// </summary>
        private double[] _curveFormNEarth = new double[256];
        /// <summary>
        /// The counters start at 0 and have no increment helper. A caller counting events must
        /// read, add and write back, e.g. NoOfSags = NoOfSags + 1. Negative values are accepted as
        /// they are.
        /// </summary>
        private int _noOfSags;
        private int _noOfSwells;
        private int _noOfShortInterrupts;
        private int _noOfLongInterrupts;
        private int _noOfTransients;
        private int _noOfHFTransients;
        private int _noOfVoltageLeapsUstat;
        private int _noOfVoltageLeapsUmax;
        /// <summary>
        /// Until a report is recorded the status reads NO_REPORT rather than OK.
        /// </summary>
        private ReportStatus _latestReportStatus = ReportStatus.NO_REPORT;
        /// <summary>
        /// DateTime.MinValue marks a time that has not been received yet.
        /// </summary>
        private DateTime _dataStartTime = DateTime.MinValue;
        /// <summary>
        /// Start and end times are set independently, and nothing enforces DataStartTime &lt;=
        /// DataEndTime.
        /// </summary>
        private DateTime _dataEndTime = DateTime.MinValue;
        private DateTime _unitTime = DateTime.MinValue;
        /// <summary>
        /// MemoryRatio divides this value by the unit's MemoryMax, so the two must be in the same
        /// unit for the ratio to mean a fraction.
        /// </summary>
        private double _memoryUsed;
        /// <summary>
        /// Stays null until assigned, so readers must expect null before the first event.
        /// </summary>
        private ZalraNo.Model.Event.Event _latestEvent;


        /// <summary>
        /// The unit must not be null if MemoryRatio is ever read; the constructor does not check
        /// it.
        /// </summary>
        public RealTimeData(PQSmartUnit pqSmartUnit)
        {
            // Only the unit reference is kept. MemoryMax is not cached here and is fetched again
            // on every MemoryRatio read.
            _pqSmartUnit = pqSmartUnit;
        }

        /// <summary>
        /// Like the other voltage properties, this returns exactly the last value assigned, or 0.0
        /// if none has been.
        /// </summary>
        public double VoltageLN_halfperiod
        {
            get { return _voltageLN_halfperiod; }
            set
            {
                _voltageLN_halfperiod = value;
            }
        }


        public double VoltageNEarth_halfperiod
        {
            get { return _voltageNEarth_halfperiod; }
            set
            {
                _voltageNEarth_halfperiod = value;
            }
        }

        public double VoltageLN_10periods
        {
            get { return _voltageLN_10periods; }
            set
            {
                _voltageLN_10periods = value;
            }
        }

        public double VoltageNEarth_10periods
        {
            get { return _voltageNEarth_10periods; }
            set
            {
                _voltageNEarth_10periods = value;
            }
        }

        public double VoltageLN_avgSinceLastCommand
        {
            get { return _voltageLN_avgSinceLastCommand; }
            set
            {
                _voltageLN_avgSinceLastCommand = value;
            }
        }

        public double VoltageNEarth_avgSinceLastCommand
        {
            get { return _voltageNEarth_avgSinceLastCommand; }
            set
            {
                _voltageNEarth_avgSinceLastCommand = value;
            }
        }

        public double VoltageLN_10min
        {
            get { return _voltageLN_10min; }
            set
            {
                _voltageLN_10min = value;
            }
        }

        public double VoltageNEarth_10min
        {
            get { return _voltageNEarth_10min; }
            set
            {
                _voltageNEarth_10min = value;
            }
        }

        /// <summary>
        /// The latest-min and latest-max pairs are written separately, so a reader may briefly see
        /// a new minimum together with an old maximum. Nothing checks that min &lt;= max.
        /// </summary>
        public double VoltageLN_latestMin
        {
            get { return _voltageLN_latestMin; }
            set
            {
                _voltageLN_latestMin = value;
            }
        }

        public double VoltageNEarth_latestMin
        {
            get { return _voltageNEarth_latestMin; }
            set
            {
                _voltageNEarth_latestMin = value;
            }
        }

        public double VoltageLN_latestMax
        {
            get { return _voltageLN_latestMax; }
            set
            {
                _voltageLN_latestMax = value;
            }
        }

        public double VoltageNEarth_latestMax
        {
            get { return _voltageNEarth_latestMax; }
            set
            {
                _voltageNEarth_latestMax = value;
            }
        }

        /// <summary>
        /// The since-last-command minimum and maximum are plain stores too. Any resetting after a
        /// command has to be done by the caller assigning new values.
        /// </summary>
        public double VoltageLN_minSinceLastCommand
        {
            get { return _voltageLN_minSinceLastCommand; }
            set
            {
                _voltageLN_minSinceLastCommand = value;
            }
        }

        public double VoltageNEarth_minSinceLastCommand
        {
            get { return _voltageNEarth_minSinceLastCommand; }
            set
            {
                _voltageNEarth_minSinceLastCommand = value;
            }
        }

        public double VoltageLN_maxSinceLastCommand
        {
            get { return _voltageLN_maxSinceLastCommand; }
            set
            {
                _voltageLN_maxSinceLastCommand = value;
            }
        }

        public double VoltageNEarth_maxSinceLastCommand
        {
            get { return _voltageNEarth_maxSinceLastCommand; }
            set
            {
                _voltageNEarth_maxSinceLastCommand = value;
            }
        }

        public double PhaseAngle
        {
            get { return _phaseAngle; }
            set
            {
                _phaseAngle = value;
            }
        }

        public double HF
        {
            get { return _hF; }
            set
            {
                _hF = value;
            }
        }

        /// <summary>
        /// The HF peak max and min are independent fields, and neither is compared with HF or with
        /// the other.
        /// </summary>
        public double HF_latestPeakMax
        {
            get { return _hF_latestPeakMax; }
            set
            {
                _hF_latestPeakMax = value;
            }
        }

        public double HF_latestPeakMin
        {
            get { return _hF_latestPeakMin; }
            set
            {
                _hF_latestPeakMin = value;
            }
        }

        public double Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
            }
        }
        public double THD_LN_10periods
        {
            get { return _tHD_LN_10periods; }
            set
            {
                _tHD_LN_10periods = value;
            }
        }

        public double THD_NEarth_10periods
        {
            get { return _tHD_NEarth_10periods; }
            set
            {
                _tHD_NEarth_10periods = value;
            }
        }

        public double THD_LN_10min
        {
            get { return _tHD_LN_10min; }
            set
            {
                _tHD_LN_10min = value;
            }
        }

        public double THD_NEarth_10min
        {
            get { return _tHD_NEarth_10min; }
            set
            {
                _tHD_NEarth_10min = value;
            }
        }

        /// <summary>
        /// Assigning null here undoes the empty-not-null guarantee of the field initialiser. Code
        /// that enumerates the table right after a setter call should guard against null.
        /// </summary>
        public Harmonics IndividualHarmonicsLN
        {
            get { return _individualHarmonicsLN; }
            set
            {
                _individualHarmonicsLN = value;
            }
        }

        public Harmonics IndividualHarmonicsNEarth
        {
            get { return _individualHarmonicsNEarth; }
            set
            {
                _individualHarmonicsNEarth = value;
            }
        }

        /// <summary>
        /// The flicker values are stored without any range or ordering check among Pst, Ifl and
        /// Plt.
        /// </summary>
        public double FlickerPst
        {
            get { return _flickerPst; }
            set { _flickerPst = value; }
        }

        public double FlickerIfl
        {
            get { return _flickerIfl; }
            set { _flickerIfl = value; }
        }

        public double FlickerPlt
        {
            get { return _flickerPlt; }
            set { _flickerPlt = value; }
        }

        /// <summary>
        /// The array is handed out by reference, so callers that change its elements change this
        /// object's data.
        /// </summary>
        public double[] CurveFormLN
        {
            get { return _curveFormLN; }
            set { _curveFormLN = value; }
        }

        /// <summary>
        /// Like CurveFormLN, this returns the stored array itself. The setter also keeps the
        /// caller's array, so later edits the caller makes to that array show up here.
        /// </summary>
        public double[] CurveFormNEarth
        {
            get { return _curveFormNEarth; }
            set
            {
                _curveFormNEarth = value;
            }
        }

        /// <summary>
        /// Assigning a count overwrites it and does not add to it.
        /// </summary>
        public int NoOfSags
        {
            get { return _noOfSags; }
            set { _noOfSags = value; }
        }

        public int NoOfSwells
        {
            get { return _noOfSwells; }
            set { _noOfSwells = value; }
        }

        public int NoOfShortInterrupts
        {
            get { return _noOfShortInterrupts; }
            set { _noOfShortInterrupts = value; }
        }

        public int NoOfLongInterrupts
        {
            get { return _noOfLongInterrupts; }
            set { _noOfLongInterrupts = value; }
        }

        public int NoOfTransients
        {
            get { return _noOfTransients; }
            set { _noOfTransients = value; }
        }

        public int NoOfHFTransients
        {
            get { return _noOfHFTransients; }
            set { _noOfHFTransients = value; }
        }

        public int NoOfVoltageLeapsUstat
        {
            get { return _noOfVoltageLeapsUstat; }
            set { _noOfVoltageLeapsUstat = value; }
        }

        public int NoOfVoltageLeapsUmax
        {
            get { return _noOfVoltageLeapsUmax; }
            set { _noOfVoltageLeapsUmax = value; }
        }

        /// <summary>
        /// Changing the status does not touch the times or LatestEvent, so a caller recording a
        /// report must update those fields itself.
        /// </summary>
        public ReportStatus LatestReportStatus
        {
            get { return _latestReportStatus; }
            set { _latestReportStatus = value; }
        }

        /// <summary>
        /// Compare against DateTime.MinValue to find out whether a start time has been received.
        /// </summary>
        public DateTime DataStartTime
        {
            get { return _dataStartTime; }
            set { _dataStartTime = value; }
        }

        public DateTime DataEndTime
        {
            get { return _dataEndTime; }
            set { _dataEndTime = value; }
        }

        /// <summary>
        /// UnitTime is kept apart from the data window, and no code here relates it to
        /// DataStartTime or DataEndTime.
        /// </summary>
        public DateTime UnitTime
        {
            get { return _unitTime; }
            set { _unitTime = value; }
        }

        /// <summary>
        /// Writing here changes the next MemoryRatio result, since that ratio is computed on each
        /// read and not stored.
        /// </summary>
        public double MemoryUsed
        {
            get { return _memoryUsed; }
            set { _memoryUsed = value; }
        }

        /// <summary>
        /// Fraction of memory used, e.g. 250 used of a MemoryMax of 1000 gives 0.25. Being double
        /// division, a zero MemoryMax yields infinity or NaN rather than an exception; a null unit
        /// throws NullReferenceException.
        /// </summary>
        public double MemoryRatio
        {
            get
            {
                // The result is not clamped to 0..1. For example, 1200 used of a MemoryMax of 1000
                // gives 1.2, and 0 used of 0 gives NaN.
                return _memoryUsed / _pqSmartUnit.MemoryMax;
            }
        }

        /// <summary>
        /// The setter stores whatever reference it is given, including null, and replaces the
        /// previous event without keeping any history.
        /// </summary>
        public ZalraNo.Model.Event.Event LatestEvent
        {
            get { return _latestEvent; }
            set { _latestEvent = value; }
        }
    }
}
