using System;

namespace ZalraNo.Model.Event
{
    /// <summary>
    /// One power-quality event recorded by a meter.
    /// </summary>
    [Serializable]
    public class Event
    {
        private string eventType = "";
        private DateTime startTime = DateTime.MinValue;
        private bool hasData;
        private RecordedEventData data;
        private EventPostAnalysis postAnalysis;

        /// <summary>
        /// Creates an event with no type; its post analysis is created with it.
        /// </summary>
        public Event()
        {
            postAnalysis = new EventPostAnalysis(this);
        }

        /// <summary>
        /// Event type code such as "020", empty when there is no event.
        /// </summary>
        public string EventType
        {
            get { return eventType; }
            set { eventType = value; }
        }

        /// <summary>
        /// When the event started.
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// True when records belong to the event.
        /// </summary>
        public bool HasData
        {
            get { return hasData; }
            set { hasData = value; }
        }

        /// <summary>
        /// The event's records, or null.
        /// </summary>
        public RecordedEventData Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Results of the analysis made after recording.
        /// </summary>
        public EventPostAnalysis PostAnalysis
        {
            get { return postAnalysis; }
            set { postAnalysis = value; }
        }
    }
}
