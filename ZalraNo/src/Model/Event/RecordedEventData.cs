/*
 * A serializable dictionary from string keys to recorded data models, with no added behavior.
 */
using System;
using System.Collections.Generic;

namespace ZalraNo.Model.Event
{
    [Serializable()]
    public class RecordedEventData : Dictionary<string, RecordDataModel>
    {
        public RecordedEventData()
            : base()
        {

        }
    }
}
