namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// What an IExceptionHandler does with an exception that it does not expect.
    /// </summary>
    public enum UnexpectedExceptionAction
    {
        /// <summary>Leaves it unhandled: HandleException returns false.</summary>
        None,
        /// <summary>Reports it to the user.</summary>
        Report,
        /// <summary>Throws it.</summary>
        Throw,
        /// <summary>Throws it while tests run, else reports it.</summary>
        ThrowIfTesting,
        /// <summary>Throws it when no handler of the application takes it.</summary>
        ThrowIfUnhandled,
        /// <summary>Rethrows it unless it is expected.</summary>
        RethrowUnexpected,
        /// <summary>Hands it to the application's unhandled exception handling.</summary>
        UnhandledException,
    }
}
