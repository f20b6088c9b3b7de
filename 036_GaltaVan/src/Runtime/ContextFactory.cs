/*
 * Builds a new SessionContext per request, after the constructor captures stores, options, limit
 * and cloned names from an existing context.
 */
namespace Runtime
{
    public class ContextFactory : ContextFactoryBase
    {
        #region Constructors (1) 

        internal ContextFactory(SessionContext context)
            : base(context)
        {
            // Each cast throws InvalidCastException if Resolve returns something other than a
            // ServiceHandle.
            PrimaryStore = (ServiceHandle)context.GetPrimaryStore().Resolve();
            SecondaryStore = (ServiceHandle)context.GetSecondaryStore().Resolve();
            Options = context.GetOptions();
            Limit = context.Limit;
            Snapshot = (NameTable)context.Names.Clone();
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 

        public override Session CreateContext(RequestInfo request)
        {
            // Nothing is cached, so every call yields a distinct session.
            SessionContext session = new SessionContext(request, this);
            return session;
        }

        #endregion Methods 
    }
}
