namespace GaltaVan.Util {
	////
    //// Integer
    ////

    /// <summary>
    /// Simple 32-bit integer class, usefull as it can be used as a pointer
    /// Hence, it can be used to simulate passing variable references to
    /// functions.
    /// 
    /// </summary>
    public sealed class Integer
    {
        private int val;

        /// <summary>Creates a new instance of Int</summary>
        public Integer(int val) {
			this.val = val;
		}

        /// <summary> Converts the integer to an int primitive</summary>
        /// <returns> the value of the integer as an <code>int</code>
        /// </returns>
        public int intValue() {
			return val;
		}
	}
}
