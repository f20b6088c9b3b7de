using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.UI;

namespace ProfilerUi
{
    /// <summary>
    /// Creates a context menu based on a UICommand action list that automatically updates
    /// and invokes the actions.
    /// </summary>
    /// <remarks>The context menu bases the enabled status and text of each menu item on
    /// the update of its UICommand.
    /// </remarks>
    public class CommandContextMenu
    {
        /// <summary>
        /// Parallel to m_menuItems: index i of one matches index i of the other, and both keep the
        /// order of the commands passed in.
        /// </summary>
        private CommandData[] m_commands;
        private MenuItem[] m_menuItems;
        private ContextMenu m_contextMenu;
        private IUICommandListener m_commandListener;
        private Control m_parent;

        /// <summary>
        /// Private, so instances come only from Create or CreateFromUICommands; the instance is
        /// kept alive by the menu's event handlers, not by the caller.
        /// </summary>
        private CommandContextMenu(Control parent, CommandData[] commands, IUICommandListener manager)
        {
            this.m_parent = parent;
            this.m_commands = commands;
            m_contextMenu = new ContextMenu();
            m_menuItems = new MenuItem[commands.Length];
            for(int iCommand = 0;iCommand < m_menuItems.Length;iCommand++)
            {
                // The initial text comes from the command data; Popup may replace it with updated
                // text.
                this.m_menuItems[iCommand] = new MenuItem(commands[iCommand].getText());
                this.m_menuItems[iCommand].Click += new System.EventHandler(this.UpdateContextMenuCommand_Click);
            }
            m_contextMenu.MenuItems.AddRange(m_menuItems);
            // Enabled state and text are refreshed on every popup, not at creation, so they
            // reflect the state at the moment the menu opens.
            m_contextMenu.Popup += new System.EventHandler(this.UpdateContextMenu);
            m_contextMenu.Disposed += new System.EventHandler(this.OnDispose);
            this.m_commandListener = manager;
        }

        /// <summary>
        /// Unhooks the menu events and drops references when the menu is disposed; this instance is
        /// unusable afterwards.
        /// </summary>
        private void OnDispose(object sender, System.EventArgs e)
        {
            m_contextMenu.Popup -= new System.EventHandler(this.UpdateContextMenu);
            m_contextMenu.Disposed -= new System.EventHandler(this.OnDispose);
            // m_commands and m_parent are not cleared here.
            this.m_menuItems = null;
            this.m_commandListener = null;
            this.m_contextMenu = null;
        }

        /// <summary>
        /// Gets the created context menu.
        /// </summary>
        public ContextMenu ContextMenu => this.m_contextMenu;

        /// <summary>
        /// Creates a context menu based on the indicated command data and command listener.
        /// </summary>
        /// <param name="control">The control associated with the command and update.</param>
        /// <param name="commands">The command data associated with the context menu.</param>
        /// <param name="manager">The listener implementing the commands.</param>
        public static ContextMenu Create(Control control,
            CommandData[] commands, IUICommandListener manager)
        {
            var cm = new CommandContextMenu(control, commands, manager);
            return cm.ContextMenu;
        }

        /// <summary>
        /// Creates a context menu based on the indicated UI commands and command listener.
        /// </summary>
        /// <param name="control">The control associated with the command and update.</param>
        /// <param name="commands">The UI commands associated with the context menu.</param>
        /// <param name="manager">The listener implementing the commands.</param>
        public static ContextMenu CreateFromUICommands(Control control,
            UICommand[] commands, IUICommandListener manager)
        {
            // Command data is looked up in the array's order, so menu item order matches the order
            // of the UICommand array.
            var comDatas = new CommandData[commands.Length];
            for(int i  = 0; i < commands.Length; i++)
            {
                comDatas[i] = UICommandManager.getCommandData(commands[i]);
            }
            CommandContextMenu cm = new CommandContextMenu(control, comDatas, manager);
            return cm.ContextMenu;
        }

        private void UpdateContextMenu(object sender, System.EventArgs e)
        {
            for(int iCommand = 0;iCommand < this.m_commands.Length;iCommand++)
            {
                // The updater is disposed after each command is read, so Enabled and Text must be
                // copied inside the block.
                using (CommandUpdater updater = UICommandManager.UpdateCommand(m_commands[iCommand].getCommand(), null, m_parent, m_commandListener))
                {
                    m_menuItems[iCommand].Enabled = updater.Enabled;

                    // A null update text keeps the current item text, which is the text from
                    // creation or the last non-null update.
                    if(updater.Text != null)
                        m_menuItems[iCommand].Text = updater.Text;
                }
            }
        }

        private void UpdateContextMenuCommand_Click(object sender, System.EventArgs e)
        {
            // The index is found by the item's position in the menu, so items must not be
            // reordered or inserted, or they will no longer line up with m_commands.
            int commandIndex = m_contextMenu.MenuItems.IndexOf((MenuItem)sender);
            if(commandIndex >= 0)
                UICommandManager.InvokeCommand(m_commands[commandIndex].getCommand(), null, null, m_parent, m_commandListener);
        }
    }
}
