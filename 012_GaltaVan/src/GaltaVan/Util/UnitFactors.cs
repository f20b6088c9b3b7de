namespace GaltaVan.Util
{
    /// <summary>
    /// How the negative powers of a unit's factors are written: Default writes them as a division
    /// ("m/s^2"), AllExponents as negative exponents ("m*s^-2"), NegativeExponents as exponents
    /// except for runs of two or more, which are grouped in a division ("J/(K*mol)").
    /// </summary>
    public enum UnitFactors
    {
        Default,
        NegativeExponents,
        AllExponents
    }
}
