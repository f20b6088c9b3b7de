namespace A
{
    /// <summary>
    /// The resolved type names that a session hands back when it resolves type names at once
    /// (ActiveSession.MB); a remote session cannot.
    /// </summary>
    internal class ORS
    {
    }
}
