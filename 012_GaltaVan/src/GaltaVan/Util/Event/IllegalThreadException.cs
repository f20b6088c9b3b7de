/*
 * A SystemException subtype whose only constructors, with or without message, are private.
 */
using System;

using GaltaVan.Util;

namespace GaltaVan.Util.Event {
	public  class IllegalThreadException : SystemException {
		private IllegalThreadException(string str) : base(str) {
		}
		private IllegalThreadException() {
		}
}
}
