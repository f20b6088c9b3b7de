/*
 * Holds two UI commands as static fields. The static constructor creates each one with
 * UICommandManager.AddCommand under its string identifier and then registers this class with
 * AddCommandClass. Because the fields are readonly and are assigned there, each is set once,
 * before the class is first used.
 */
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraNavBar;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraTreeList.Registrator;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Designer;
using DevExpress.XtraBars.Docking;

using GaltaVan.UI;




namespace ProfilerUi
{
    public sealed class RealTimeCommands
	{
		public static readonly UICommand ConnectGcsCommand;
        public static readonly UICommand IncludeZeroCommand;

		static RealTimeCommands()
		{
            ConnectGcsCommand = UICommandManager.AddCommand("rtpConnectGcs");
            IncludeZeroCommand = UICommandManager.AddCommand("rtpIncludeZero");
            UICommandManager.AddCommandClass(typeof(RealTimeCommands));
        }

        /// <summary>
        /// The private constructor stops instances from being created, since every member is
        /// static.
        /// </summary>
        private RealTimeCommands()
        {
        }
    }
}
