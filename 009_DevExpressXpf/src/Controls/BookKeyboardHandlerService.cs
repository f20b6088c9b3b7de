/*
 * Keyboard handler service for the Book that supplies no context object to its handler.
 */
using DevExpress.Services;
using DevExpress.Services.Implementation;
using DevExpress.Utils.Commands;
using DevExpress.Utils.KeyboardHandler;

namespace DevExpress.Xpf.Controls {
	public class BookKeyboardHandlerService : KeyboardHandlerService {
		public BookKeyboardHandlerService(KeyboardHandler handler) : base(handler) { }
		/// <summary>
		/// NormalKeyboardHandler builds its hash provider without reading a context, so null is
		/// what it receives.
		/// </summary>
		public override object CreateContext() {
			return null;
		}
	}
}
