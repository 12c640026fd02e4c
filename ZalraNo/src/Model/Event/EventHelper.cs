/*
 * Classifies a recorded three-phase voltage dip from its waveform. PostAnalyze takes the event's
 * WAVE record and demodulates channels 0, 1 and 2 at 50 Hz into phasors averaged over one period.
 * It normalizes every phasor to the U1 phasor at index ppp and forms the positive, negative and
 * zero sequence components. The angle of negative / (1 − positive) is rounded to a 60° sector for
 * each sample, and the sectors in a 1.5-period window around the trigger are tallied into a
 * DipClassInfo. RMS values, sequence magnitudes, sector values and the result are also stored on
 * ev.PostAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace ZalraNo.Model.Event
{
    [Serializable]
    public static class EventHelper
    {        
        /// <summary>
        /// The 120° rotation operator for symmetrical components, a = −1/2 + j√3/2; a·a is the 240°
        /// rotation and a³ = 1.
        /// </summary>
        private static Complex a = new Complex(-0.5, Math.Sqrt(3) / 2);

        /// <summary>
        /// Returns the first record in ev.Data whose type matches, or null when there is none or
        /// when Data is null.
        /// </summary>
        public static RecordDataModel GetRecordedData(Model.Event.Event ev, RecordDataModel.EventDataType dataType)
        {
            if (ev.Data != null)
            {
                foreach (RecordDataModel rdm in ev.Data.Values)
                {
                    if (rdm.DataTypeAsType == dataType)
                    {
                        return rdm;
                    }
                }
            }
            return null;
        }

        public static DipClassInfo PostAnalyze(Event ev)
        {
            // When IsDipClassPossible is false, nothing is computed or stored and the result is
            // null.
            if (ev.PostAnalysis.IsDipClassPossible)
            {
                RecordDataModel rdm = GetRecordedData(ev,RecordDataModel.EventDataType.WAVE);
                
                // Samples per 50 Hz period; for example, a 6400 Hz sample rate gives 128.
                int ppp = GetPointsPerPeriod(rdm);
                
                List<double> values_U1 = rdm.getChannelData("0").GetValues();
                List<double> values_U2 = rdm.getChannelData("1").GetValues();
                List<double> values_U3 = rdm.getChannelData("2").GetValues();
                
                // Multiplying by √2·cos and √2·sin at the 50 Hz phase, then averaging over one
                // period, leaves the in-phase and quadrature parts of the fundamental, scaled to
                // its RMS value.
                List<double> vd_U1 = GetVDValues(values_U1, ppp);
                List<double> vq_U1 = GetVQValues(values_U1, ppp);
                List<double> vd_U2 = GetVDValues(values_U2, ppp);
                List<double> vq_U2 = GetVQValues(values_U2, ppp);
                List<double> vd_U3 = GetVDValues(values_U3, ppp);
                List<double> vq_U3 = GetVQValues(values_U3, ppp);

                List<double> vd_avg_U1 = GetOnePeriodAvgs(vd_U1, ppp);
                List<double> vq_avg_U1 = GetOnePeriodAvgs(vq_U1, ppp);
                List<double> vd_avg_U2 = GetOnePeriodAvgs(vd_U2, ppp);
                List<double> vq_avg_U2 = GetOnePeriodAvgs(vq_U2, ppp);
                List<double> vd_avg_U3 = GetOnePeriodAvgs(vd_U3, ppp);
                List<double> vq_avg_U3 = GetOnePeriodAvgs(vq_U3, ppp);

                ev.PostAnalysis.RMS_U1 = GetRMS(values_U1, ppp);
                ev.PostAnalysis.RMS_U2 = GetRMS(values_U2, ppp);
                ev.PostAnalysis.RMS_U3 = GetRMS(values_U3, ppp);
                
                // With v = √2·U·cos(ωt+φ) the averages are U·cos φ and −U·sin φ, so negating the
                // quadrature part gives the phasor U·e^{jφ}.
                List<Complex> U1_zvalues = GetComplexVectors(vd_avg_U1, vq_avg_U1);
                List<Complex> U2_zvalues = GetComplexVectors(vd_avg_U2, vq_avg_U2);
                List<Complex> U3_zvalues = GetComplexVectors(vd_avg_U3, vq_avg_U3);

                // Index ppp is the first full-period average, because the first ppp entries are
                // NaN. Dividing by it puts U1 at 1∠0° there and expresses every later value per
                // unit of that U1.
                Complex U1_at_trigger = U1_zvalues[ppp];
                
                List<Complex> U1_vectors = NormalizeVectors(U1_zvalues, U1_at_trigger);
                List<Complex> U2_vectors = NormalizeVectors(U2_zvalues, U1_at_trigger);
                List<Complex> U3_vectors = NormalizeVectors(U3_zvalues, U1_at_trigger);
                
                List<Complex> SVect1_pos = GetSymmetricalComponent_1(U1_vectors,U2_vectors,U3_vectors);
                List<Complex> SVect1_neg = GetSymmetricalComponent_2(U1_vectors, U2_vectors, U3_vectors);
                List<Complex> SVect1_zero = GetSymmetricalComponent_0(U1_vectors, U2_vectors, U3_vectors);

                List<double> SC_pos = GetModulus(SVect1_pos);
                List<double> SC_neg = GetModulus(SVect1_neg);
                List<double> SC_zero = GetModulus(SVect1_zero);

                ev.PostAnalysis.SymmComp_Positive = SC_pos;
                ev.PostAnalysis.SymmComp_Negative = SC_neg;
                ev.PostAnalysis.SymmComp_Zero = SC_zero;
                
                // Each sample's sector comes from the angle of the negative sequence divided by (1
                // − positive sequence).
                List<double> angles = GetAngles(SVect1_pos, SVect1_neg);
                List<double> classValues = GetClassValues(angles);

                ev.PostAnalysis.DipClassValues = classValues;

                DipClassInfo dipClassInfo = GetDipClass(classValues, rdm);
                
                ev.PostAnalysis.DipClass = dipClassInfo;
                return dipClassInfo;
            }
            return null;
        }


        /// <summary>
        /// Integer division truncates rates that are not a multiple of 50, e.g. 6000 → 120 and 6010
        /// → 120.
        /// </summary>
        private static int GetPointsPerPeriod(RecordDataModel rdm)
        {
            int systemFrequency = 50; // the system frequency is 50 Hz
            return rdm.SampleRate / systemFrequency;
        }

        /// <summary>
        /// Sliding one-period RMS. The first ppp entries are NaN, and entry i (i ≥ ppp) is the RMS
        /// of samples i−ppp to i−1, updated by removing the oldest square and adding the newest.
        /// Needs at least two periods of input.
        /// </summary>
        private static List<double> GetRMS(List<double> values, int ppp)
        {
            if (values.Count < ppp * 2)
            {
                throw new Exception("Too few values to get RMS");
            }

            List<double> rms = new List<double>();
            double sum = 0;

            for (int i = 0; i < ppp; i++)
            {
                rms.Add(Double.NaN);
                sum += Math.Pow(values[i], 2);
            }

            for (int i = ppp; i < values.Count; i++)
            {
                rms.Add(Math.Sqrt(sum / ppp));
                   sum -= Math.Pow(values[i-ppp], 2);
                   sum += Math.Pow(values[i], 2);
            }

            return rms;
        }


        /// <summary>
        /// Maps an angle in degrees to sector 0–5. For example, −130° → Round(−2.17) = −2 →
        /// (−2+6)%6 = 4, which is CC in DipClassInfo.Type, and 180° → 3, which is DA. Math.Round
        /// rounds halves to even, so −150° → −2 → 4. NaN angles stay NaN.
        /// </summary>
        private static List<double> GetClassValues(List<double> angles)
        {
            List<double> classValues = new List<double>();

            foreach (double value in angles)
            {
                classValues.Add((Math.Round(value / 60) + 6) % 6);
            }

            return classValues;
        }

        
        /// <summary>
        /// Tallies sectors from half a period before the trigger to one period after it. For
        /// example, at 6400 Hz with PreTrigTime 100 ms, the trigger index is 0.1 / (1/6400) = 640,
        /// the start is 576 and 192 values are counted. NaN entries go to slot 6 (N_A).
        /// </summary>
        private static DipClassInfo GetDipClass(List<double> classValues, RecordDataModel rdmWave)
        {
            DipClassInfo dci = new DipClassInfo();
            
            int ppp = GetPointsPerPeriod(rdmWave);
            float samplePeriod = 1.0f / rdmWave.SampleRate;
            float preTrigTime = rdmWave.PreTrigTime / 1000.0f;

            int triggerIndex = (int)Math.Round(preTrigTime / samplePeriod);

            int startIndex = triggerIndex - ppp/2;
            
            int noOfValues = (int)(ppp * 1.5);

            if (classValues.Count <  startIndex + noOfValues)
            {
                throw new Exception("Too few values to evaluate class");
            }

            dci.NoOfValues = noOfValues;
            for (int i = startIndex; i < startIndex + noOfValues; i++)
            {
                double value = classValues[i];
                if (!Double.IsNaN(value))
                {
                    int index = (int)value;
                    if (index >= 0 && index <= 5)
                    {
                        dci.ScoreCard[index]++;
                    }
                    else
                    {
                        throw new Exception("Invalid int value: " + index);
                    }
                }
                else
                {
                    dci.ScoreCard[6]++;
                }
            }

            // The strict > keeps the lowest index on a tie, so 96 CA and 96 N_A give CA with a
            // ratio of 0.5.
            int maxIndx = -1;
            int max = 0;

            for (int i = 0; i < dci.ScoreCard.Length; i++)
            {
                if (dci.ScoreCard[i] > max)
                {
                    maxIndx = i;
                    max = dci.ScoreCard[i];
                }
            }
            dci.DominatingClass = (DipClassInfo.Type)maxIndx;
            dci.DominationRatio = ((double)max) / ((double)noOfValues);

            return dci;
        }

        /// <summary>
        /// Phase is in radians from −π to π and is converted to degrees; NaN phasors give NaN
        /// angles.
        /// </summary>
        private static List<double> GetAngles(List<Complex> Vsymm1, List<Complex> Vsymm2)
        {
            List<double> angles = new List<double>();

            for (int i = 0; i < Vsymm1.Count; i++)
            {
                Complex c = Vsymm2[i] / (Complex.One - Vsymm1[i]);
                angles.Add(((double)360) / (2 * Math.PI) * c.Phase);
            }

            return angles;
        }

        private static List<double> GetVDValues(List<double> values, int ppp)
        {
            List<double> vd = new List<double>();

            int index = 0;
            foreach (double value in values)
            {
                vd.Add(Math.Sqrt(2) * value * Math.Cos((2 * Math.PI * index) / ppp));
                index++;
            }
            return vd;
        }

        private static List<double> GetVQValues(List<double> values, int ppp)
        {
            List<double> vq = new List<double>();

            int index = 0;
            foreach (double value in values)
            {
                vq.Add(Math.Sqrt(2) * value * Math.Sin((2 * Math.PI * index) / ppp));
                index++;
            }
            return vq;
        }

        /// <summary>
        /// Same sliding window as GetRMS, but for the plain mean: entry i is the mean of samples
        /// i−ppp to i−1, and the first ppp entries are NaN.
        /// </summary>
        private static List<double> GetOnePeriodAvgs(List<double> values, int ppp)
        {
            if (values.Count < ppp * 2)
            {
                throw new Exception("Too few values to get average");
            }

            List<double> avgs = new List<double>();
            double sum = 0;

            for (int i = 0; i < ppp; i++)
            {
                avgs.Add(Double.NaN);
                sum += values[i] / ppp;
            }

            for (int i = ppp; i < values.Count; i++)
            {
                avgs.Add(sum);
                sum -= values[i - ppp] / ppp;
                sum += values[i] / ppp;
            }

            return avgs;
        }


        private static List<Complex> GetComplexVectors(List<double> vdAvg, List<double> vqAvg)
        {
            List<Complex> complexVectors = new List<Complex>();

            for (int i = 0; i < vdAvg.Count; i++)
            {
                complexVectors.Add(new Complex(vdAvg[i], -vqAvg[i]));
            }

            return complexVectors;
        }

        /// <summary>
        /// Dividing by za rotates and scales all three phases by the same factor, so their relative
        /// angles and ratios are kept.
        /// </summary>
        private static List<Complex> NormalizeVectors(List<Complex> zValues, Complex za)
        {
            List<Complex> normalizedVectors = new List<Complex>();

            for (int i = 0; i < zValues.Count; i++)
            {
                normalizedVectors.Add(zValues[i] / za);
            }

            return normalizedVectors;
        }

        /// <summary>
        /// Positive sequence (Va + a·Vb + a²·Vc)/3. For the balanced set Va = 1, Vb = a², Vc = a,
        /// it gives (1+1+1)/3 = 1.
        /// </summary>
        private static List<Complex> GetSymmetricalComponent_1(List<Complex> va, List<Complex> vb, List<Complex> vc)
        {
            List<Complex> sym = new List<Complex>();
            for (int i = 0; i < va.Count; i++)
            {
                sym.Add((1.0 / 3) * (va[i] + a * vb[i] + a * a * vc[i]));
            }
            return sym;
        }
        /// <summary>
        /// Negative sequence (Va + a²·Vb + a·Vc)/3. For the balanced set above it gives (1 + a +
        /// a²)/3 = 0.
        /// </summary>
        private static List<Complex> GetSymmetricalComponent_2(List<Complex> va, List<Complex> vb, List<Complex> vc)
        {
            List<Complex> sym = new List<Complex>();
            for (int i = 0; i < va.Count; i++)
            {
                sym.Add((1.0 / 3) * (va[i] + a * a * vb[i] + a * vc[i]));
            }
            return sym;
        }
        /// <summary>
        /// Zero sequence, the plain mean of the three phasors.
        /// </summary>
        private static List<Complex> GetSymmetricalComponent_0(List<Complex> va, List<Complex> vb, List<Complex> vc)
        {
            List<Complex> sym = new List<Complex>();
            for (int i = 0; i < va.Count; i++)
            {
                sym.Add((1.0 / 3) * (va[i] + vb[i] + vc[i]));
            }
            return sym;
        }

        private static List<double> GetModulus(List<Complex> values)
        {
            List<double> modulus = new List<double>();
            foreach (Complex c in values)
            {
                modulus.Add(c.Magnitude);
            }
            return modulus;
        }
    }
}
