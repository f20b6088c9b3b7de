/*
 * Builds a JN from a Jy's values, and AE turns a JN back into a Jy for a context.
 */
namespace I
{
    public class JN:Dc
    {
        internal JN(Jy source)
            : base(source)
        {
            // Casting through object throws InvalidCastException at runtime unless the b() result
            // is actually a Vo.
            M = (Vo)(object)source.xE().b();
            y = (Vo)(object)source.xR().b();
            f = source.xH();
            D = source.mo;
            oe = (DJ)source.mp.Clone();
        }

        public override Sb AE(VK context)
        {
            Jy result = new Jy(context, this);
            return result;
        }
    }
}
