/*
 * Keeps a time series as an ordered list of samples. Each sample holds a time, two main readings,
 * and a minimum and maximum for each reading. The list adds only a start time, which it reads from
 * its first element.
 */
using System;
using System.Collections.Generic;


namespace DomainEntities
{
    public class ValuesOverTime : List<ValuesAtTime>
    {
        /// <summary>
        /// Public sample spacing in seconds; nothing in these types checks stored times against it.
        /// </summary>
        public const double NO_OF_SECONDS_BETWEEN_SAMPLES = 2;

        public DateTime StartTime
        {
            get 
            {
                // Follows list order rather than searching for the earliest time, so element 0
                // counts as the start. An empty list yields DateTime.MinValue instead of throwing.
                if (Count > 0)
                    return this[0].Time;
                else
                    return DateTime.MinValue;
            }
        }
    }

    public class ValuesAtTime
    {
        private DateTime time;
        private double lN;
        private double nEarth;
        private double lN_min;
        private double lN_max;
        private double nEarth_min;
        private double nEarth_max;

        /// <summary>
        /// Time, LN and NEarth are set only in the constructor, while the min and max values stay
        /// writable afterwards.
        /// </summary>
        public DateTime Time
        {
            get { return time; }
        }
        
        public double LN
        {
            get { return lN;}
        }

        public double NEarth
        {
            get { return nEarth; }
        }

        public double LN_min
        {
            get { return lN_min; }
            set { lN_min = value; }
        }

        public double LN_max
        {
            get { return lN_max; }
            set { lN_max = value; }
        }

        public double NEarth_min
        {
            get { return nEarth_min; }
            set { nEarth_min = value; }
        }

        public double NEarth_max
        {
            get { return nEarth_max; }
            set { nEarth_max = value; }
        }


        /// <summary>
        /// Both minimums come before both maximums, unlike the property order, so passing LN_min,
        /// LN_max, NEarth_min, NEarth_max would silently swap two values.
        /// </summary>
        public ValuesAtTime(DateTime time, double lN, double nEarth,
            double lN_min, double nE_min, double lN_max, double nE_max)
        {
            this.time = time;
            this.lN = lN;
            this.nEarth = nEarth;
            this.LN_min = lN_min;
            this.NEarth_min = nE_min;
            this.LN_max = lN_max;
            this.NEarth_max = nE_max;

        }
    }
}
