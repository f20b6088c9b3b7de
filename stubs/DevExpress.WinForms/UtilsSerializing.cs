// Stand-in for DevExpress Utils serializing: marks a property that a layout save writes and a layout restore reads.
using System;

namespace DevExpress.Utils.Serializing
{
    [AttributeUsage(AttributeTargets.Property)]
    public class XtraSerializablePropertyAttribute : Attribute
    {
    }
}
