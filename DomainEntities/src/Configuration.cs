/*
 * Holds measurement settings as a plain mutable property bag. Each property reads and writes its
 * own backing field with no validation, so any value given is stored as is, including negatives or
 * a null norm. No property depends on another.
 */
namespace DomainEntities
{
    public class Configuration
    {

        private double _nominalVoltage;
        /// <summary>
        /// Starts as an empty string, so SelectedNorm is not null on a new instance. The numeric
        /// fields start at zero and the flag starts at false.
        /// </summary>
        private string _selectedNorm = "";
        private int _sagVoltageLimit;
        private int _swellVoltageLimit;
        private int _sagSwellPretrigTime;
        private int _sagSwellPostTrigTime;
        private int _sagSwellHysteresis;
        private bool _slidingReference;

        public double NominalVoltage
        {
            get { return _nominalVoltage; }
            set { _nominalVoltage = value; }
        }

        public string SelectedNorm
        {
            get { return _selectedNorm; }
            set { _selectedNorm = value; }
        }
        
        public int SagVoltageLimit
        {
            get { return _sagVoltageLimit; }
            set { _sagVoltageLimit = value; }
        }

        public int SwellVoltageLimit
        {
            get { return _swellVoltageLimit; }
            set { _swellVoltageLimit = value; }
        }

        public int SagSwellPretrigTime
        {
            get { return _sagSwellPretrigTime; }
            set { _sagSwellPretrigTime = value; }
        }

        public int SagSwellPostTrigTime
        {
            get { return _sagSwellPostTrigTime; }
            set { _sagSwellPostTrigTime = value; }
        }

        public int SagSwellHysteresis
        {
            get { return _sagSwellHysteresis; }
            set { _sagSwellHysteresis = value; }
        }

        public bool SlidingReference
        {
            get { return _slidingReference; }
            set { _slidingReference = value; }
        }

        /// <summary>
        /// Does nothing beyond the base constructor, so a new instance carries only the field
        /// defaults above.
        /// </summary>
        public Configuration() : base()
        {
        }
    }
}
