/*
 * Holds one real-time readout from a meter's extra port: a timestamp, frequency, three voltages
 * and currents with phase angles, total active and reactive power for import and export, three cos
 * phi values and three flicker values. Every numeric field starts as NaN and the time as
 * DateTime.MinValue, so a value that was never set can be told apart from a real zero. All
 * properties are plain get/set pairs with no checks or conversion.
 */
using ZalraNo.Model.Event;
using System;

namespace ZalraNo.Model
{
    /// <summary>
    /// Real-time data readout of extra-port.
    /// </summary>
    public class RealTimeExtraPort
    {
        /// <summary>
        /// Timestamp of readout
        /// </summary>
        public DateTime Time
        {
            get { return this.time; }
            // Any DateTime is accepted, including one earlier than a previous readout.
            set { this.time = value; }
        }

        /// <summary>
        /// Voltage frequency
        /// </summary>
        public double Freq
        {
            get { return this.freq; }
            // No range check, so a caller may write NaN back to mark the frequency as unknown
            // again.
            set { this.freq = value; }
        }

        /// <summary>
        /// U1
        /// </summary>
        public double U1
        {
            get { return this.u1; }
            // Until set, this returns NaN, and NaN == NaN is false, so callers must test with
            // double.IsNaN rather than comparing to double.NaN.
            set { this.u1 = value; }
        }

        /// <summary>
        /// U2
        /// </summary>
        public double U2
        {
            get { return this.u2; }
            set { this.u2 = value; }
        }

        /// <summary>
        /// U3
        /// </summary>
        public double U3
        {
            get { return this.u3; }
            set { this.u3 = value; }
        }

        /// <summary>
        /// Phase U2
        /// </summary>
        public double PhU2
        {
            get { return this.phU2; }
            // Voltage phase is kept only for U2 and U3, while current phase is kept for all three
            // phases.
            set { this.phU2 = value; }
        }

        /// <summary>
        /// Phase U3
        /// </summary>
        public double PhU3
        {
            get { return this.phU3; }
            set { this.phU3 = value; }
        }

        /// <summary>
        /// I1
        /// </summary>
        public double I1
        {
            get { return this.i1; }
            // An unset current stays NaN and spreads through arithmetic: with I1 set to 5 and I2
            // unset, I1 + I2 gives NaN, not 5.
            set { this.i1 = value; }
        }

        /// <summary>
        /// I2
        /// </summary>
        public double I2
        {
            get { return this.i2; }
            set { this.i2 = value; }
        }

        /// <summary>
        /// I3
        /// </summary>
        public double I3
        {
            get { return this.i3; }
            set { this.i3 = value; }
        }

        /// <summary>
        /// Phase I1
        /// </summary>
        public double PhI1
        {
            get { return this.phI1; }
            set { this.phI1 = value; }
        }

        /// <summary>
        /// Phase I2
        /// </summary>
        public double PhI2
        {
            get { return this.phI2; }
            set { this.phI2 = value; }
        }

        /// <summary>
        /// Phase I3
        /// </summary>
        public double PhI3
        {
            get { return this.phI3; }
            set { this.phI3 = value; }
        }

        /// <summary>
        /// Total import active power
        /// </summary>
        public double PTotImp
        {
            get { return this.pTotImp; }
            // With PTotImp at 10 and PTotExp never set, PTotImp - PTotExp is NaN, so both
            // directions must be filled before combining them.
            set { this.pTotImp = value; }
        }

        /// <summary>
        /// Total export active power
        /// </summary>
        public double PTotExp
        {
            get { return this.pTotExp; }
            set { this.pTotExp = value; }
        }

        /// <summary>
        /// Total import reactive power
        /// </summary>
        public double QTotImp
        {
            get { return this.qTotImp; }
            set { this.qTotImp = value; }
        }

        /// <summary>
        /// Total export reactive power
        /// </summary>
        public double QTotExp
        {
            get { return this.qTotExp; }
            set { this.qTotExp = value; }
        }

        /// <summary>
        /// Cos phi 1
        /// </summary>
        public double CosPhi1
        {
            get { return this.cosPhi1; }
            // The value is stored as given, with no clamping.
            set { this.cosPhi1 = value; }
        }

        /// <summary>
        /// Cos phi 2
        /// </summary>
        public double CosPhi2
        {
            get { return this.cosPhi2; }
            set { this.cosPhi2 = value; }
        }

        /// <summary>
        /// Cos phi 3
        /// </summary>
        public double CosPhi3
        {
            get { return this.cosPhi3; }
            set { this.cosPhi3 = value; }
        }

        /// <summary>
        /// Flicker 1
        /// </summary>
        public double Ifl1
        {
            get { return this.ifl1; }
            // The flicker values are independent fields, and setting one leaves the other two
            // unchanged.
            set { this.ifl1 = value; }
        }

        /// <summary>
        /// Flicker 2
        /// </summary>
        public double Ifl2
        {
            get { return this.ifl2; }
            set { this.ifl2 = value; }
        }

        /// <summary>
        /// Flicker 3
        /// </summary>
        public double Ifl3
        {
            get { return this.ifl3; }
            set { this.ifl3 = value; }
        }

        /// <summary>
        /// DateTime.MinValue is the not-set marker for the readout time, so a readout without a
        /// timestamp can be detected by comparing against it.
        /// </summary>
        private DateTime time = DateTime.MinValue;
        /// <summary>
        /// NaN rather than 0 is the default, so a value the meter never reported does not show up
        /// as a measured zero.
        /// </summary>
        private double freq = double.NaN;
        private double u1 = double.NaN;
        private double u2 = double.NaN;
        private double u3 = double.NaN;
        private double phU2 = double.NaN;
        private double phU3 = double.NaN;

        private double i1 = double.NaN;
        private double i2 = double.NaN;
        private double i3 = double.NaN;
        /// <summary>
        /// The three current phase fields default to NaN independently, so some phases can be known
        /// while others are not.
        /// </summary>
        private double phI1 = double.NaN;
        private double phI2 = double.NaN;
        private double phI3 = double.NaN;

        /// <summary>
        /// The four power totals are separate fields, with none derived from the others.
        /// </summary>
        private double pTotImp = double.NaN;
        private double pTotExp = double.NaN;
        private double qTotImp = double.NaN;
        private double qTotExp = double.NaN;
        private double cosPhi1 = double.NaN;
        private double cosPhi2 = double.NaN;
        private double cosPhi3 = double.NaN;

        /// <summary>
        /// The flicker fields also start as NaN, which keeps the not-set rule the same across every
        /// numeric value in the class.
        /// </summary>
        private double ifl1 = double.NaN;
        private double ifl2 = double.NaN;
        private double ifl3 = double.NaN;
    }
}
