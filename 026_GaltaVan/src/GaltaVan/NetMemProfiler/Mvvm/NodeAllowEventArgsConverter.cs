/*
 * Turns tree-list node-allow event arguments into the content object of their node, so a bound
 * command receives the data item; any other argument type gives null.
 */
using System;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid.TreeList;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    public class NodeAllowEventArgsConverter : IEventArgsConverter
    {
        public static readonly NodeAllowEventArgsConverter Default = new NodeAllowEventArgsConverter();

        public object Convert(object sender, object args)
        {
            var nodeArgs = args as TreeListNodeAllowEventArgs;
            if (nodeArgs != null)
                return nodeArgs.Node.Content;
            return null;
        }
    }
}
