using System.Windows.Forms;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.Controls.Presenters
{
	using GaltaVan.Metadata;
	using GaltaVan.NetMemProfiler.Presenters;
	using GaltaVan.UI;
}
