/*
 * Builds session state by taking keys, mode, flags and configuration from a context, and creates
 * new sessions whose contexts receive this state along with the given options.
 */
namespace App.Sessions {
	public class SessionState : SessionBase {
		internal SessionState(SessionContext context)
			: base(context) {
			primaryKey = (LookupKey)context.GetPrimaryKey().Duplicate();
			secondaryKey = (LookupKey)context.GetSecondaryKey().Duplicate();
			mode = context.GetMode();
			flags = context.Flags;
			config = (ConfigTable)context.Config.Clone();
		}

		public override SessionHandle CreateSession(SessionOptions options) {
			SessionContext session = new SessionContext(options, this);
			return session;
		}
	}
}
