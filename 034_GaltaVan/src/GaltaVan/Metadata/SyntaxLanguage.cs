namespace GaltaVan.Metadata
{
    /// <summary>
    /// The syntax in which type and member names are written. The first six values index the
    /// separator tables of the name classes (one entry per language, in this order).
    /// </summary>
    public enum SyntaxLanguage
    {
        IL,
        CSharp,
        Reflection,
        CPlusPlus,
        FSharp,
        Neutral,
        Raw,
        CSharpWithModules,
        Entity,
        Default = CSharp,
        CS = CSharp,
        Cpp = CPlusPlus,
        DotNet = Reflection
    }
}
