namespace GaltaVan.Drawing
{
    /// <summary>
    /// A raster operation, given as the binary ROP2 code used for lines and outlines and as the
    /// ternary raster code used for PatBlt fills.
    /// </summary>
    public struct RasterOp
    {
        readonly int rop2;
        readonly int rop;

        public RasterOp(int rop2, int rop)
        {
            this.rop2 = rop2;
            this.rop = rop;
        }

        public int GetRop2()
        {
            return rop2;
        }

        public int GetRop()
        {
            return rop;
        }
    }
}
