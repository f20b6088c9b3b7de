namespace GaltaVan.Util
{
    /// <summary>
    /// The rewriting applied to a unit built from factors: None keeps the factors as given, Reorder
    /// sorts them, CancelFactors merges equal factors and drops those that cancel, Shortest writes
    /// the unit with as few factors as possible and MatchPredefined replaces it by an equal
    /// predefined unit.
    /// </summary>
    public enum UnitTransform
    {
        None,
        Reorder,
        CancelFactors,
        Shortest,
        MatchPredefined
    }
}
