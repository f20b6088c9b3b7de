namespace GaltaVan.Util
{
    /// <summary>
    /// Class for custom integers
    /// </summary>
    public sealed class ExtInteger : ExtType
    {
        private int value;

        /// <summary>
        /// Increments the value by one
        /// </summary>
        /// <returns>The value after increment</returns>
        public int increase()
        {
            // Calls access() before the arithmetic, so whatever it does for an undefined value
            // happens before the count changes.
            access();
            return value = value + 1;
        }

        /// <summary>
        /// Decrements the value by one
        /// </summary>
        /// <returns>The value after decrement</returns>
        public int decrease()
        {
            access();
            return value = value - 1;
        }

        /// <summary>
        /// Sets a Integer value
        /// </summary>
        public void Set(ExtInteger other)
        {
            // Copies the defined state along with the number, so an undefined source leaves this
            // instance undefined too.
            undefined = other.undefined;
            value = other.value;
        }

        /// <summary>
        /// Sets the value of the custom value
        /// </summary>
        /// <param name="value">Value to set</param>
        public void setInteger(int value)
        {
            // Setting a number always marks the value as defined.
            undefined = false;
            this.value = value;
        }

        /// <summary>
        /// Gets the value of the custom value
        /// </summary>
        /// <returns>The integer value</returns>
        public double getInteger()
        {
            access();
            // Widens to double, so callers get the integer as a floating value.
            return (double)value;
        }

        /// <summary>
        /// Constructs a new empty ExtInteger
        /// </summary>
        public ExtInteger()
        {
        }

        /// <summary>
        /// Constructs and sets a new ExtInteger
        /// </summary>
        /// <param name="value">Value to set</param>
        public ExtInteger(int value)
        {
            // Marks the value as defined; the parameterless constructor leaves undefined
            // untouched.
            undefined = false;
            this.value = value;
        }
    }
}
