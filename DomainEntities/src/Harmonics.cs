/*
 * Maps integer keys to double values through a Dictionary that adds no behaviour of its own.
 */
using System.Collections.Generic;

namespace DomainEntities
{
    public class Harmonics : Dictionary<int, double>
    {
        public Harmonics() : base()
        {
        }
    }
}
