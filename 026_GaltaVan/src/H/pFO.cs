/*
 * Declares two named UI commands and registers the class with UICommandManager in its static
 * constructor.
 */
using GaltaVan.UI;

namespace H
{
    public sealed class pFO
    {
        static pFO()
        {
            GaltaVan.UI.UICommandManager.AddCommandClass(typeof(pFO));
        }

        private pFO()
        {
        }

        public static readonly UICommand ConnectGcsCommand = UICommandManager.AddCommand("rtpConnectGcs");
        public static readonly UICommand IncludeZeroCommand = UICommandManager.AddCommand("rtpIncludeZero");
    }
}
