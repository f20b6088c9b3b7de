/*
 * Internal contract passing touch manipulation events (starting, delta, inertia starting,
 * completed) to an element, plus an enabled flag.
 */
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Xpf.WindowsUI {
	interface ISupportManipulation {
		void OnManipulationStarting(ManipulationStartingEventArgs e);
		void OnManipulationCompleted(ManipulationCompletedEventArgs e);
		void OnManipulationDelta(ManipulationDeltaEventArgs e);
		void OnManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e);
		bool IsManipulationEnabled { get; }
	}
}
