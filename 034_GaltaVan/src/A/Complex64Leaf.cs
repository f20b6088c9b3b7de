/*
 * Complex number stored as two doubles, the real part first and then the imaginary part.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct Complex64Leaf
    {
        internal double Real;
        internal double Imaginary;
    }
}
