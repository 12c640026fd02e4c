/*
 * Holds the post-analysis results for one event: RMS series for three voltages,
 * symmetrical-component series, dip class information and dip class values. All of these are
 * filled in from outside through setters. The only logic is IsDipClassPossible, which inspects the
 * wrapped event.
 */
using System;
using System.Collections.Generic;

namespace ZalraNo.Model.Event {
    /// <summary>
    /// Class for all postanalysis information
    /// </summary>
    public class EventPostAnalysis {

        #region private-members
        /// <summary>
        /// Kept only so that IsDipClassPossible can inspect the event's type and data.
        /// </summary>
        private Event ev;
        private DipClassInfo dipClass;
        /// <summary>
        /// Nothing here fills these lists; they stay null until a caller sets them.
        /// </summary>
        private List<double> rMS_U1;
        private List<double> rMS_U2;
        private List<double> rMS_U3;
        private List<double> symmComp_Positive;
        private List<double> symmComp_Negative;
        private List<double> symmComp_Zero;
        private List<double> dipClassValues;
        #endregion

        #region constructors
        public EventPostAnalysis(Event ev) {
            this.ev = ev;
        }

        #endregion

        #region properties

        public DipClassInfo DipClass {
            get { return dipClass; }
            set { dipClass = value; }
        }

        /// <summary>
        /// True only when the event type is "020", "021" or "030", HasData is set, Data is not
        /// null, and at least one record in Data has the WAVE data type; every other case returns
        /// false.
        /// </summary>
        public bool IsDipClassPossible {
            get {
                if (ev.EventType.Equals("020") || ev.EventType.Equals("021") || ev.EventType.Equals("030")) {
                    if (ev.HasData && ev.Data != null) {
                        foreach (RecordDataModel rdm in ev.Data.Values) {
                            if (rdm.DataTypeAsType == RecordDataModel.EventDataType.WAVE) {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        public List<double> RMS_U1 {
            get { return rMS_U1; }
            set { rMS_U1 = value; }
        }

        public List<double> RMS_U2 {
            get { return rMS_U2; }
            set { rMS_U2 = value; }
        }

        public List<double> RMS_U3 {
            get { return rMS_U3; }
            set { rMS_U3 = value; }
        }

        public List<double> SymmComp_Positive {
            get { return symmComp_Positive; }
            set { symmComp_Positive = value; }
        }

        public List<double> SymmComp_Negative {
            get { return symmComp_Negative; }
            set { symmComp_Negative = value; }
        }

        public List<double> SymmComp_Zero {
            get { return symmComp_Zero; }
            set { symmComp_Zero = value; }
        }

        /// <summary>
        /// Set from outside like the other result lists; nothing here computes it from DipClass.
        /// </summary>
        public List<double> DipClassValues {
            get { return dipClassValues; }
            set { dipClassValues = value; }
        }
        #endregion
    }
}
