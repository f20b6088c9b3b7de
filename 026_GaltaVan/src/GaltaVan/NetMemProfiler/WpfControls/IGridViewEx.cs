/*
 * Grid view extension exposing a pending selection flag, the data provider and the bottom row
 * index.
 */
using DevExpress.Xpf.Data;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    interface IGridViewEx
   {
#pragma warning disable 0108
      bool HasPendingSelection { get; set; }
#pragma warning restore 0108 

      DataProviderBase DataProviderBase { get; }

      int BottomRowIndex { get;}
   }
}
