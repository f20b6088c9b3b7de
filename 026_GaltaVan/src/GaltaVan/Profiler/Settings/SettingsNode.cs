/*
 * A node in the settings tree: it carries a page, its label and its child nodes, and raises change
 * notifications for expansion and selection so a bound tree view can follow and update them.
 */
using GaltaVan.Collections;
using GaltaVan.Profiler.Settings.ViewModels;

using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.Settings
{
    public class SettingsNode : ObservableBase
    {
        private bool isExpanded;

        private bool isSelected;

        /// <summary>
        /// A null children array becomes empty. A group node without its own page takes its first
        /// child's page, so selecting the group shows that page.
        /// </summary>
        internal SettingsNode(SettingsPageViewModel? page, string text, SettingsNode[]? children)
        {
            this.Page = page;
            this.Text = text;
            this.Children = children ?? ArrayUtilities<SettingsNode>.Empty;

            if (page == null && this.Children.Length > 0)
                this.Page = this.Children[0].Page;
        }

        /// <summary>
        /// A leaf node labelled with the page's caption.
        /// </summary>
        internal SettingsNode(SettingsPageViewModel page)
        {
            this.Page = page;
            this.Text = page.Caption;
            this.Children = ArrayUtilities<SettingsNode>.Empty;
        }

        public string Text { get; }

        public SettingsPageViewModel? Page { get; }

        public SettingsNode[] Children { get; }

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.RaisePropertyChanged(nameof(this.IsExpanded));
                }
            }
        }


        /// <summary>
        /// Notifies only on a real change, so setting the same value again raises nothing.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged(nameof(this.IsSelected));
                }
            }
        }
    }
}
