/*
 * Base record whose id, time and owner are fixed once by its protected constructor.
 */
using System;

namespace A {
    class TimedRecord {
        internal readonly UInt32 Id;
        internal readonly System.TimeSpan Time;
        internal readonly PO Owner;
        protected TimedRecord(BJ reader, PO owner) {
            Id = reader.DQ(); Time = YL.ER(reader.IQ()); Owner = owner;
        }
    }
}
