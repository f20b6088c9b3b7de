using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Shows the root path of an instance as a list: the root first, then each instance of the path
    /// down to the instance itself.
    /// </summary>
    public class InstancePathView : UserControl, ISupportInitialize
    {
        private readonly ListBox list = new ListBox();
        private InstanceRootPath rootPath;
        private bool enableUserInput = true;

        public InstancePathView()
        {
            this.list.Dock = DockStyle.Fill;
            this.list.IntegralHeight = false;
            this.Controls.Add(this.list);
        }

        /// <summary>
        /// Whether the path's items can be selected; a view shown in a tooltip takes no input.
        /// </summary>
        public bool EnableUserInput
        {
            get { return this.enableUserInput; }
            set
            {
                this.enableUserInput = value;
                this.list.SelectionMode = value ? SelectionMode.One : SelectionMode.None;
            }
        }

        /// <summary>
        /// The path shown; null shows nothing.
        /// </summary>
        public InstanceRootPath RootPath
        {
            get { return this.rootPath; }
            set
            {
                this.rootPath = value;
                this.list.BeginUpdate();
                this.list.Items.Clear();
                if (value != null)
                {
                    if (value.RootReferrer != null)
                        this.list.Items.Add(value.RootReferrer.RootType);
                    foreach (RootPathEntry<TypeInstanceId> entry in value.Entries)
                        this.list.Items.Add(entry.Value);
                }
                this.list.EndUpdate();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
