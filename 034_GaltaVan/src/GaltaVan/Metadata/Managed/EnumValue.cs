namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A member of an enum type: its field name and its value, widened to 64 bits.
    /// </summary>
    public class EnumValue
    {
        private readonly string fieldName;
        private readonly long value;

        public EnumValue(string fieldName, long value)
        {
            this.fieldName = fieldName;
            this.value = value;
        }

        public string FieldName
        {
            get { return this.fieldName; }
        }

        public long Value
        {
            get { return this.value; }
        }
    }
}
