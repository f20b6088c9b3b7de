/*
 * Batch update contract: begin, end or cancel, with a lock flag.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ISupportBatchUpdate {
		bool IsUpdateLocked { get; }
		void BeginUpdate();
		void EndUpdate();
		void CancelUpdate();
	}
}
