namespace ZalraNo.Parsing
{
    /// <summary>
    /// Describes one configuration parameter: its tag and the type of its value.
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Types of parameter values.
        /// </summary>
        public enum ParameterType
        {
            IDouble,
            IString
        }

        private string tag;
        private ParameterType type;

        /// <summary>
        /// Creates the description of a parameter.
        /// </summary>
        public Parameter(string tag, ParameterType type)
        {
            this.tag = tag;
            this.type = type;
        }

        /// <summary>
        /// The parameter's tag.
        /// </summary>
        public string Tag
        {
            get { return tag; }
        }

        /// <summary>
        /// The type of its value.
        /// </summary>
        public ParameterType Type
        {
            get { return type; }
        }
    }
}
