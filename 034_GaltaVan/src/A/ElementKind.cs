/*
 * Twenty-nine int values numbered 1 through 29, each member's value matching the number in its
 * name.
 */
using System.Reflection.Emit;
using System.Security.Cryptography;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace A {
    internal enum ElementKind : int {
        /// <summary>
        /// Numbering starts at 1, so default(ElementKind) is 0 and matches no member; handle that
        /// before switching on a value.
        /// </summary>
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        Value18 = 18,
        Value19 = 19,
        Value20 = 20,
        Value21 = 21,
        Value22 = 22,
        Value23 = 23,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value27 = 27,
        Value28 = 28,
        Value29 = 29,
    }
}
