/*
 * Turns keyboard input for a Book into commands. A key's data serves as its own hash, and each
 * handler id is a command Type that must derive from BookCommand and is built by reflection around
 * the Book.
 */
using System;
using System.Windows;
using DevExpress.Utils.Commands;
using DevExpress.Utils.KeyboardHandler;

namespace DevExpress.Xpf.Controls {
	public class BookKeyHashProvider : IKeyHashProvider {
		public BookKeyHashProvider() {
		}
		public long CreateHash(long keyData) {
			long key = keyData;
			return key;
		}
	}
	public class NormalKeyboardHandler : CommandBasedKeyboardHandler<Type> {
		Book Control { get; set; }
		public NormalKeyboardHandler(Book control) {
			Control = control;
		}
		public override Command CreateHandlerCommand(Type handlerType) {
			// Only a public constructor taking exactly one Book matches. The commands in
			// DevExpressCommands.cs have one; a type without it yields null.
			var constructor = handlerType.GetConstructor(new Type[] { typeof(Book) });
			if(constructor != null) {
				return (Command)constructor.Invoke(new object[] { Control });
			} else {
				return null;
			}
		}
		protected override IKeyHashProvider CreateKeyHashProviderFromContext() {
			return new BookKeyHashProvider();
		}
		protected override void ValidateHandlerId(Type handlerType) {
			// Rejects any Type outside the BookCommand hierarchy before it can be registered as a
			// handler.
			if(!typeof(BookCommand).IsAssignableFrom(handlerType))
				throw new ArgumentException("handlerType");
		}
	}
}
