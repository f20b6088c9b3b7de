namespace A
{
    /// <summary>
    /// What an ActiveSession was created to do; S: follow (load online) a session that a remote
    /// agent runs.
    /// </summary>
    internal enum MK
    {
        S
    }
}
