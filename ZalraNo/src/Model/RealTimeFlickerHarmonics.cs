/*
 * Holds one snapshot of measured flicker and THD values plus per-channel harmonic arrays, as a
 * plain data object with no logic between its members. Each numeric property reads and writes its
 * own backing field, and none validates or limits its input. Every scalar starts as NaN and the
 * harmonics dictionary starts empty, so a fresh instance reports nothing measured.
 */
using System;
using System.Collections.Generic;
namespace ZalraNo.Model
{
    /// <summary>
    /// Object to store the real time flicker values (Ifl, Pst, Plt) for U1, U2, U3, the THD values
    /// for U1-U4 and I1-I4, and the individual harmonics by channel.
    /// </summary>
    public class RealTimeFlickerHarmonics
    {
        /// <summary>
        /// Only three voltage channels carry Ifl, Pst and Plt, while the THD properties below cover
        /// four voltage and four current channels.
        /// </summary>
        public double Ifl_U1 { get { return _ifl_U1; } set { _ifl_U1 = value; } }
        public double Ifl_U2 { get { return _ifl_U2; } set { _ifl_U2 = value; } }
        public double Ifl_U3 { get { return _ifl_U3; } set { _ifl_U3 = value; } }

        public double Pst_U1 { get { return _pst_U1; } set { _pst_U1 = value; } }
        public double Pst_U2 { get { return _pst_U2; } set { _pst_U2 = value; } }
        public double Pst_U3 { get { return _pst_U3; } set { _pst_U3 = value; } }

        public double Plt_U1 { get { return _plt_U1; } set { _plt_U1 = value; } }
        public double Plt_U2 { get { return _plt_U2; } set { _plt_U2 = value; } }
        public double Plt_U3 { get { return _plt_U3; } set { _plt_U3 = value; } }

        public double THD_U1 { get { return _tHD_U1; } set { _tHD_U1 = value; } }
        public double THD_U2 { get { return _tHD_U2; } set { _tHD_U2 = value; } }
        public double THD_U3 { get { return _tHD_U3; } set { _tHD_U3 = value; } }
        public double THD_U4 { get { return _tHD_U4; } set { _tHD_U4 = value; } }
        public double THD_I1 { get { return _tHD_I1; } set { _tHD_I1 = value; } }
        public double THD_I2 { get { return _tHD_I2; } set { _tHD_I2 = value; } }
        public double THD_I3 { get { return _tHD_I3; } set { _tHD_I3 = value; } }
        public double THD_I4 { get { return _tHD_I4; } set { _tHD_I4 = value; } }


        /// <summary>
        /// The setter stores the given reference as is, so a null or shared dictionary replaces the
        /// default empty one, and neither keys nor array lengths are checked.
        /// </summary>
        public Dictionary<string, double[]> IndHarmsByChannel { get { return _indHarmsByChannel; } set { _indHarmsByChannel = value; } }

        /// <summary>
        /// NaN marks a value never assigned, keeping it distinct from a measured zero; test it with
        /// double.IsNaN, since NaN compares unequal even to itself.
        /// </summary>
        private double _ifl_U1 = double.NaN;
        private double _ifl_U2 = double.NaN;
        private double _ifl_U3 = double.NaN;
        private double _pst_U1 = double.NaN;
        private double _pst_U2 = double.NaN;
        private double _pst_U3 = double.NaN;
        private double _plt_U1 = double.NaN;
        private double _plt_U2 = double.NaN;
        private double _plt_U3 = double.NaN;
        private double _tHD_U1 = double.NaN;
        private double _tHD_U2 = double.NaN;
        private double _tHD_U3 = double.NaN;
        private double _tHD_U4 = double.NaN;
        private double _tHD_I1 = double.NaN;
        private double _tHD_I2 = double.NaN;
        private double _tHD_I3 = double.NaN;
        private double _tHD_I4 = double.NaN;
        private Dictionary<string, double[]> _indHarmsByChannel = new Dictionary<string, double[]>();
    }
}
