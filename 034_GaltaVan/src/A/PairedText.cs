using System;

namespace A {
    /// <summary>
    /// Id and owner id with text.
    /// </summary>
    internal struct PairedText {
        internal UInt32 Id; 
        internal UInt32 OwnerId; 
        internal string Text; 
    }
}
