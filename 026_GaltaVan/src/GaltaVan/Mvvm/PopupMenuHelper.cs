using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Bars;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// A popup menu shown from a list of commands. Opening is raised as the menu opens, so the
    /// owner can set ActiveCommands for the place it was opened; a cancelled Opening closes it.
    /// </summary>
    public class PopupMenuHelper
    {
        private readonly PopupMenu menu = new PopupMenu();
        private IList<NewCommandData> activeCommands;

        /// <summary>
        /// A null placement target leaves it to the element the menu is attached to.
        /// </summary>
        public PopupMenuHelper(UIElement placementTarget)
        {
            if (placementTarget != null)
                this.menu.PlacementTarget = placementTarget;
            this.menu.Opened += this.Menu_Opened;
        }

        public event CancelEventHandler Opening;

        public PopupMenu Menu
        {
            get { return this.menu; }
        }

        /// <summary>
        /// The menu gets one item per visible command, in order; separators give no item.
        /// </summary>
        public IList<NewCommandData> ActiveCommands
        {
            get { return this.activeCommands; }
            set
            {
                this.activeCommands = value;
                this.menu.Items.Clear();
                if (value == null)
                    return;
                foreach (NewCommandData command in value)
                {
                    if (command == null || !command.Visible || command is SeparatorCommandData)
                        continue;
                    this.menu.Items.Add(new BarButtonItem { Content = command.Text, Command = command.Command, CommandParameter = command.CommandParameter });
                }
            }
        }

        private void Menu_Opened(object sender, EventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            this.Opening?.Invoke(this, args);
            if (args.Cancel)
                this.menu.IsOpen = false;
        }
    }
}
