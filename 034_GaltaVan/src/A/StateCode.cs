/*
 * Int32 codes 0 to 7 plus Value15; 8 through 14 name no member.
 */
using System;
using System.Security;

namespace A {
    internal enum StateCode : Int32 {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value15 = 15,
    }
}
