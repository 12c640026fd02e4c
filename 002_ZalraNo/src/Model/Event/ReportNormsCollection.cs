using System;
using System.Collections.Generic;

namespace ZalraNo.Model.Event
{
    /// <summary>
    /// The report norms a meter can apply, by name.
    /// </summary>
    [Serializable]
    public class ReportNormsCollection : Dictionary<string, ParameterCollection>
    {
    }
}
