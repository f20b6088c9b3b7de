/*
 * Base class for layouts of a target control's children. Setting Target hooks the target's Layout
 * event, so every layout pass of the target runs the subclass's doLayout, and its Disposed event,
 * which clears Target.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GaltaVan.UI.Layouts {
	/// <summary>
	/// Base class for layouts that arrange the children of a target control.
	/// </summary>
	public abstract class Layout : Component {
		protected Control target;

		LayoutEventHandler layoutEventHandler;
		EventHandler disposeEventHandler;

		public bool CanExtend(object value) {
			return (value == target);
		}

		public virtual Control Target {
			get {
				return target;
			}

			set {
				// Unhooks the old target first, so a layout never answers events from two
				// controls.
				if (target != null) {
					target.Layout -= layoutEventHandler;
					target.Disposed -= disposeEventHandler;
				}

				target = value;
				if (target != null) {
					layoutEventHandler = new LayoutEventHandler(target_layout);
					target.Layout += layoutEventHandler;

					disposeEventHandler = new EventHandler(target_dispose);
					target.Disposed += disposeEventHandler;

					target.PerformLayout();
				}
			}
		}

		public void layout() {
			if (target != null) {
				doLayout();
			}
		}

		private void target_layout(Object sender, LayoutEventArgs e) {
			doLayout();
		}

		private void target_dispose(Object sender, EventArgs e) {
			Target = null;
		}

		protected abstract void doLayout();
	}
}
