/*
 * Masks and shifts for splitting a primitive type index into mode bits 8–10, type bits 4–7 and
 * size bits 0–3; indices from FirstNonPrimitive upward are not primitive.
 */
namespace A
{
    #region Using Directives

    #endregion

    internal struct PrimitiveTypeLayout
    {
        private const uint ModeMask = 0x0700;
        private const uint TypeMask = 0x00F0;
        private const uint SizeMask = 0x000F;
        private const int ModeShift = 8;
        private const int TypeShift = 4;
        private const int SizeShift = 0;
        private const uint FirstNonPrimitive = 0x1000;
    }
}
