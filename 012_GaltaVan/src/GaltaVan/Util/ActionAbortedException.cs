using System;

namespace GaltaVan.Util {
  /// <summary>
  /// Thrown when an action has been aborted.
  /// </summary>
  public class ActionAbortedException : Exception {
    /// <summary>
    /// Define a new instance with a message.
    /// </summary>
    public ActionAbortedException(string message) : base(message) {}

    /// <summary>
    /// Define a new instance.
    /// </summary>
    public ActionAbortedException() {}
  }
}
