/*
 * Holds the result of the dip classification: a tally of sector counts, the window size, the
 * winning class and its share. ScoreCard has one slot per Type value, with indices 0–5 for the
 * sectors and 6 for N_A. DominatingClass is stored as an int that starts at −1, which makes
 * DisplayDipClass throw until a class is assigned. DisplayRatioPercentage multiplies the share by
 * 100 and shows two decimals, e.g. 0.75 → "75.00 %", using the current culture's decimal
 * separator.
 */
using System;

namespace ZalraNo.Model.Event
{
    public class DipClassInfo
    {
         public enum Type
        {
            CA, DC, CB, DA, CC, DB, N_A
        }

        private int[] scoreCard = new int[7];
        private int noOfValues = -1;
        private double dominationRatio = -1;
        private int dominatingClass = -1;
        
        
        public int[] ScoreCard
        {
            get { return scoreCard; }
        }

        public int NoOfValues
        {
            get { return noOfValues; }
            set { noOfValues = value; }
        }

        public double DominationRatio
        {
            get { return dominationRatio; }
            set { dominationRatio = value; }
        }

        public Type DominatingClass
        {
            get { return (Type)dominatingClass; }
            set { dominatingClass = (int)value; }
        }


        public string DisplayDipClass
        {
            get
            {
                switch (DominatingClass)
                {
                    case Type.CA: return "Ca";
                    case Type.CB: return "Cb";
                    case Type.CC: return "Cc";
                    case Type.DA: return "Da";
                    case Type.DB: return "Db";
                    case Type.DC: return "Dc";
                    case Type.N_A: return "NaN";
                    default: throw new Exception("unknown value");
                }
            }
        }

        public string DisplayRatioPercentage
        {
            get
            {
                return (dominationRatio * 100).ToString("0.00") + " %";
            }
        }
    }
}
