/*
 * Generic settable owner reference; T must be a reference type.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ISupportOwner<T>
		where T : class {
		T Owner { get; set; }
	}
}
