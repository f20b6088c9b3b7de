/*
 * Holds a double plus the undefined flag it inherits from ExtType: setDouble and the value
 * constructor clear the flag, getDouble runs the inherited access() before returning, and
 * ToNullable turns the undefined state into null.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.Util
{
    public sealed class ExtDouble : ExtType
    {
        /// <summary>
        /// Copies the flag as well, so an undefined source makes this instance undefined.
        /// </summary>
        public void Set(ExtDouble other)
        {
            undefined = other.undefined;
            value = other.value;
        }
        public void setDouble(double value)
        {
            undefined = false;
            this.value = value;
        }
        public double getDouble()
        {
            access();
            return value;
        }
        public ExtDouble()
        {
        }

        public ExtDouble(double value) 
        {
            undefined = false;
            this.value = value;
        }
        public Nullable<double> ToNullable()
        {
            if (undefined)
                return null;
            
            return value;
        }

        double value;
    }
}
