using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// The members of an enum type, and whether the type is a flags enum.
    /// </summary>
    public class EnumValueCollection : ReadOnlyCollection<EnumValue>
    {
        private readonly bool isFlags;

        public EnumValueCollection(IList<EnumValue> values, bool isFlags) : base(values)
        {
            this.isFlags = isFlags;
        }

        public bool IsFlags
        {
            get { return this.isFlags; }
        }
    }
}
