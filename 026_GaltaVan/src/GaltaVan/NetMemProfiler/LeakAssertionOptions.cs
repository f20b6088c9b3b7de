namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// What to do after a failed memory assertion, as chosen by the user.
    /// </summary>
    public class LeakAssertionOptions
    {
        public bool CollectFullSnapshot { get; set; }

        public bool StopSession { get; set; }

        public bool StartUI { get; set; }
    }
}
