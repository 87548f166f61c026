/*
 * A plain data holder for one time item, with an image, IX, IY and Z integers, row and item ids,
 * the AY and ARE flags, Lay and a caller-supplied UserString, all read by the extender when it
 * serializes client data.
 */
namespace JalleLin
{
    public class TimeItemClientData
    {
        /// <summary>
        /// Backed by _ay, which is declared at the end of the class. The extender writes it as a
        /// quoted 'true' or 'false'.
        /// </summary>
        public bool AY
        {
            get { return _ay; }
            set { _ay = value; }
        }

        /// <summary>
        /// Backed by _are and serialized the same way as AY.
        /// </summary>
        public bool ARE
        {
            get { return _are; }
            set { _are = value; }
        }

        private string _img;

        public string Img
        {
            get { return _img; }
            set { _img = value; }
        }
        private int _ix;

        public int IX
        {
            get { return _ix; }
            set { _ix = value; }
        }
        private int _iy;

        public int IY
        {
            get { return _iy; }
            set { _iy = value; }
        }
        private int _z;

        /// <summary>
        /// Written unquoted. The date-scaler item uses 999.
        /// </summary>
        public int Z
        {
            get { return _z; }
            set { _z = value; }
        }

        private string _rid;

        public string Rid
        {
            get { return _rid; }
            set { _rid = value; }
        }
        private string _tid;

        public string Tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        private string _lay;

        public string Lay
        {
            get { return _lay; }
            set { _lay = value; }
        }
        private string _userString;

        /// <summary>
        /// Unset strings stay null until the caller assigns them.
        /// </summary>
        public string UserString
        {
            get { return _userString; }
            set { _userString = value; }
        }
        private bool _ay;
        private bool _are;


    }
}
