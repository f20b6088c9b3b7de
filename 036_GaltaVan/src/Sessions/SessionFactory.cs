namespace Sessions
{
	public class SessionFactory : FactoryBase
	{
		internal SessionFactory(ServerSession source) : base(source)
		{
			StateStore noDataColor = (StateStore)source.sw().g();
			StateStore defaultColor = (StateStore)source.sN().g();

			this.N = noDataColor;
			this.i = defaultColor;
			this.qf = source.vs();
            this.a = source.nt;

            // The option set is cloned so later changes to the source session's options do not
            // reach sessions made here.
            this.D = (OptionSet)source.nu.Clone();
		}
		
		public override Session CreateSession(Host b)
		{
			// Each new session is tied to this factory.
			ServerSession impl = new ServerSession(b, this);
			return impl;
		}
	}
}
