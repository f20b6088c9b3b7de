/*
 * Turns the arguments of a DevExpress bar item click into the control of the clicked link.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.UI;

namespace GaltaVan.NetMemProfiler.Views
{
    public class ItemClickArgsToUiElementConverter : IEventArgsConverter
    {
        public ItemClickArgsToUiElementConverter()
        {
        }

        public object Convert(object sender, object args)
        {
            // This is a direct cast, so any other args type throws InvalidCastException.
            var clickArgs = (ItemClickEventArgs)args;
            var bli = clickArgs.Link;
            return bli.LinkControl;
        }
    }
}
