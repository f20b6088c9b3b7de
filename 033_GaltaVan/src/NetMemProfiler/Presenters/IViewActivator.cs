namespace GaltaVan.NetMemProfiler.Presenters
{
	using System;

	/// <summary>
	/// Lets a presenter bring its view forward; Activated fires on every Activate call, even when
	/// IsActive was already true.
	/// </summary>
	public interface IViewActivator
	{
		/// <summary>
		/// Gets a value indicating whether the view is active.
		/// </summary>
		bool IsActive { get; }

		/// <summary>
		/// Activates the view.
		/// </summary>
		void Activate();

		/// <summary>
		/// Occurs when the Activate method has been called. This may or may not have changed the value of IsActive 
		/// </summary>
		event EventHandler? Activated;
	}
}
