/*
 * Holds six view managers. Each is created by its property on first read, from d and a new helper
 * object, then cached in a one-letter field so later reads reuse it.
 */
using GaltaVan.Profiler.Memory;


namespace S
{
	#region hIC

	internal sealed partial class hIC : hMK<TypeInstanceId>
	{
		public hIC()
		{
		}
	
		/// <summary>
		/// Disposes only the managers that were created; fields whose properties were never read
		/// stay null and are skipped.
		/// </summary>
		public override void Dispose()
		{
			if(n != null)
				n.Dispose();
			
			if(O != null)
				O.Dispose();
			
			if(I != null)
				I.Dispose();
				
			if(f != null)
				f.Dispose();
			
			if(s != null)
				s.Dispose();
			
			if(E != null)
				E.Dispose();
		}
		
		#region Properties
		
		private hIr BacktraceViewMgr
		{
			get
			{
				if(n == null)
					n = new hIr(d, new hYA());
				return n;
			}
		}
		
		private hIx ReferringMethodsViewMgr
		{
			get
			{
				if(E == null)
					E = new hIx(d, new hYC());
				return E;
			}
		}
		
		private hIt ReferencesViewMgr
		{
			get
			{
				if(f == null)
					f = new hIt(d, new hYA());
				return f;
			}
		}
		
		private hIl ReferringTypesViewMgr
		{
			get
			{
				if(O == null)
					O = new hIl(d, new hYI());
				return O;
			}
		}
		
		private hIP FilterStackViewMgr
		{
			get
			{
				if(I == null)
					I = new hIP(d, new hYA());
				return I;
			}
		}
		private hIV FilterMethodViewMgr
		{
			get
			{
				if(s == null)
					s = new hIV(d, new hYA());
				return s;
			}
		}
	
		#endregion
	}
	
	#endregion
}
