/*
 * Stores a curve's axis providers, series, options and a clone of its config, and creates child
 * scopes as new curves tied to the given parent and this scope.
 */
using System.Windows.Forms;

namespace App.Scales {
	public class ExecutionScope : ScopeBase {
		internal ExecutionScope(XyCurve b) : base(b) {
			// Both casts throw InvalidCastException if an axis provider is not a ValueProvider.
			this.PrimaryProvider = (ValueProvider)b.GetPrimaryAxis().GetProvider();
			this.SecondaryProvider = (ValueProvider)b.GetSecondaryAxis().GetProvider();
			this.Series = b.GetSeries();
			this.Options = b.Options;
			this.Config = (ConfigTable)b.Config.Clone();
		}

		public override Scope CreateChild(ParentScope b) {
			XyCurve c = new XyCurve(b, this);
			return (Scope)c;
		}
	}
}
