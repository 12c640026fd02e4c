/*
 * Describes a device unit through settable text, identifier and capacity properties. Nothing is
 * computed or checked, and each setter overwrites its field directly.
 */
namespace DomainEntities
{
    public class PQSmartUnit
    {
        private string _modelname = "";
        private string _serial = "";
        /// <summary>
        /// VendorId and ProductId start with these fixed defaults, so a new instance reports them
        /// until a caller assigns other values.
        /// </summary>
        private short _vendorId = 0x03eb;
        private short _productId = 0x2013;
        /// <summary>
        /// MemoryMax starts at zero until set, while the version and name strings start empty
        /// rather than null.
        /// </summary>
        private double _memoryMax;
        private string _aVRVersion = "";
        private string _dSPVersion = "";

        public string ModelName
        {
            get { return _modelname; }
            set { _modelname = value; }
        }

        public string Serial
        {
            get { return _serial; }
            set { _serial = value; }
        }

        public short VendorId
        {
            get { return _vendorId; }
            set { _vendorId = value; }
        }

        public short ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        public double MemoryMax
        {
            get { return _memoryMax; }
            set { _memoryMax = value; }
        }

        public string AVRVersion
        {
            get { return _aVRVersion; }
            set { _aVRVersion = value; }
        }

        public string DSPVersion
        {
            get { return _dSPVersion; }
            set { _dSPVersion = value; }
        }
    }
}
