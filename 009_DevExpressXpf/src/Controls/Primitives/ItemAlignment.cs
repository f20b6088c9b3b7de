/*
 * Internal alignment choices for items: start, center, end or stretch.
 */
namespace DevExpress.Xpf.Controls.Primitives {
	enum ItemAlignment { Start, Center, End, Stretch }
}
