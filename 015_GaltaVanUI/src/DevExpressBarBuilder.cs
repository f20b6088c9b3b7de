/*
 * Builds and maintains DevExpress toolbars, menus and context menus whose items stand for UI
 * commands. Each bar item is tied to a command state through an ItemData kept in the item's Tag or
 * its link's Data. Items either come from designer-made bars (through AssociateCommand or the
 * static constructor path) or are generated from CommandSets by FillItems and CreateBarItem.
 * Clicks and combo edits go to UICommandManager.InvokeCommand, while UpdateCommands and the popup
 * handlers ask UICommandManager.UpdateCommand for enabled, visible, checked and text state, and
 * rebuild bar contents when a CommandSet's Version changes. The command-to-item map, the list of
 * refreshed bars and one image list builder are shared by all paths, and Disposed handlers remove
 * entries from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.XtraBars;
using Dx = DevExpress;
using System.Windows.Forms;
using System.Drawing;

namespace GaltaVan.UI
{
    using GaltaVan.Diagnostics;
    using GaltaVan.UI.Properties;
    using PopupMenu = DevExpress.XtraBars.PopupMenu;

    /// <summary>
    /// One instance serves one BarManager and its form. Further BarManagers are created only for
    /// AddControlBar destinations and are tracked in m_controlBarManagers.
    /// </summary>
    public class DevExpressBarBuilder : ICommandUIBuilder, IDisposable
    {
        readonly DevExpress.XtraBars.BarManager m_barManager;
        /// <summary>
        /// Captured once from barManager.Form at construction. Later changes to the manager's Form
        /// do not reach ShowContextMenu, which passes this value to BeginShowContextMenu.
        /// </summary>
        readonly System.Windows.Forms.Control m_form;
        /// <summary>
        /// Chosen at construction. The public CreateToolBar is allowed only when this is true.
        /// </summary>
        readonly bool m_isDynamic;

        /// <summary>
        /// Describes one bar that UpdateCommands refreshes. Entries are copied out of the list by
        /// value, but m_cmdSetState is a class instance (it is cast from CommandState), so Version
        /// updates made through a copy still persist.
        /// </summary>
        struct BarData
        {
            internal DevExpress.XtraBars.Bar m_bar;
            internal IUICommandListener m_listener;
            /// <summary>
            /// Null for bars adopted from the designer in the constructor; such bars are refreshed
            /// but never refilled from a command set.
            /// </summary>
            internal CommandSetState m_cmdSetState;
            /// <summary>
            /// Passed back to FillItems when the bar is refilled, so refilled links keep their
            /// captions.
            /// </summary>
            internal bool m_alwaysShowText;

            internal BarData(DevExpress.XtraBars.Bar bar, IUICommandListener listener, CommandSetState cmdSetState, bool alwaysShowText)
            {
                m_bar = bar;
                m_listener = listener;
                m_cmdSetState = cmdSetState;
                m_alwaysShowText = alwaysShowText;
            }
        };

        /// <summary>
        /// Carried by an item's Tag (associated or created items) or by a link's Data (links added
        /// by FillItems). m_listener stays null when the single-argument constructor is used.
        /// </summary>
        sealed class ItemData
        {
            internal readonly CommandState m_cmdState;
            internal readonly IUICommandListener m_listener;

            internal ItemData(CommandState cmdState, IUICommandListener listener)
            {
                m_cmdState = cmdState;
                m_listener = listener;
            }

            internal ItemData(CommandState cmdState)
            {
                m_cmdState = cmdState;
            }
        }

        /// <summary>
        /// Thin wrapper handed back by AddControlBar and AddControlBar2 so callers can toggle the
        /// bar and ask whether one of its menus is open.
        /// </summary>
        sealed class CommandControlBar : ICommandControlBar
        {
            DevExpress.XtraBars.Bar m_bar;

            internal CommandControlBar(DevExpress.XtraBars.Bar bar)
            {
                m_bar = bar;
            }

            public bool Visible
            {
                get
                {
                    return m_bar.Visible;
                }
                set
                {
                    m_bar.Visible = value;
                }
            }

            public bool HasPopup
            {
                // Checks only the bar's top-level links. A sub-menu open deeper inside another
                // sub-menu is not seen unless its parent link reports Opened.
                get
                {
                    foreach (BarItemLink link in m_bar.ItemLinks)
                    {
                        BarSubItemLink subItemLink = link as BarSubItemLink;
                        if (subItemLink != null && subItemLink.Opened)
                            return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Maps each command to the single item it was bound to. Dictionary.Add in AssociateCommand
        /// throws if a command is bound twice. CreateBarItem reuses these items, CreateBarSubItem
        /// rejects them, contextMenu_CloseUp keeps them alive, and barItem_Disposed removes them.
        /// </summary>
        readonly Dictionary<UICommand, DevExpress.XtraBars.BarItem> m_associatedCommands = new Dictionary<UICommand, DevExpress.XtraBars.BarItem>();
        /// <summary>
        /// Extra managers created by AddControlBar, one per destination control. Each is disposed
        /// and removed when its control is disposed.
        /// </summary>
        readonly Dictionary<Control, DevExpress.XtraBars.BarManager> m_controlBarManagers = new Dictionary<Control, DevExpress.XtraBars.BarManager>();
        /// <summary>
        /// Bars that UpdateCommands walks. Entries are added by the constructor and the
        /// CreateToolBar methods and removed by bar_Disposed.
        /// </summary>
        readonly List<BarData> bars = new List<BarData>();
        /// <summary>
        /// One 16x16 image list with a transparent background, shared by the main manager in
        /// dynamic mode and by every control-bar manager, so one ImageIndex means the same image in
        /// all of them.
        /// </summary>
        readonly ImageListBuilder m_imageListBuilder =
            new ImageListBuilder(16, 16, Color.Transparent);

        /// <summary>
        /// In dynamic mode the manager starts empty, gets this builder's image list, and has user
        /// customization, docking and the toolbar popup turned off. In static mode the designer's
        /// images and bars are adopted as they are.
        /// </summary>
        internal DevExpressBarBuilder(DevExpress.XtraBars.BarManager barManager, bool dynamic)
        {
            m_barManager = barManager;
            m_form = barManager.Form;
            m_isDynamic = dynamic;

            if (dynamic)
            {
                // Setting the builder's list here makes the indexes returned by addImage in
                // InitBarItem valid for this manager.
                m_barManager.Images = m_imageListBuilder.getImageList(); ;

                m_barManager.AllowCustomization = false;
                m_barManager.AllowMoveBarOnToolbar = false;
                m_barManager.AllowQuickCustomization = false;
                m_barManager.AllowShowToolbarsPopup = false;
                m_barManager.AutoSaveInRegistry = true;
                m_barManager.CloseButtonAffectAllTabs = false;
                m_barManager.DockingEnabled = false;
                m_barManager.MaxItemId = 0;
            }
            else
            {
                // The cast requires the designer's Images to be a DevExpress ImageCollection; any
                // other type throws InvalidCastException. The existing collection is handed to the
                // builder.
                m_imageListBuilder.InitInitialImages((Dx.Utils.ImageCollection)m_barManager.Images);

                foreach (DevExpress.XtraBars.Bar bar in barManager.Bars)
                {
                    // Main-menu bars are not put in bars, so UpdateCommands never touches them.
                    // Instead each top-level sub-menu refreshes its contents only when it opens,
                    // and UpdateItems recurses into nested sub-menus from there.
                    if (bar.IsMainMenu)
                    {
                        foreach (BarItemLink link in bar.ItemLinks)
                        {
                            BarSubItem item = link.Item as BarSubItem;
                            if (item != null)
                                item.Popup += mainMenuSubItem_Popup;
                        }

                        continue;
                    }

                    // Registered with no listener and no CommandSetState, so UpdateCommands
                    // refreshes the state of these items but never rebuilds them.
                    bars.Add(new BarData(bar, null, null, false));
                }
            }
        }

        public DevExpress.XtraBars.BarManager BarManager
        {
            get { return m_barManager; }
        }

        public System.Windows.Forms.Control Form
        {
            get { return m_form; }
        }

        /// <summary>
        /// Binds a command to an item made in the designer. The command must not be a CommandSet,
        /// the item's Tag must be empty because ItemData will go there, and the command must not be
        /// bound already. On success the item raises clicks, popups or edit changes through this
        /// builder until it is disposed.
        /// </summary>
        public void AssociateCommand(UICommand cmd, BarItem barItem)
        {
            if (cmd is CommandSet)
                throw new NotImplementedException("Command sets cannot be associated with a DevExpress BarItem");

            if (barItem.Tag != null)
                throw new InvalidOperationException("Associated command items must not use the Tag property");

            // Data already registered for the command takes priority. ExtractCommandData only adds
            // what is missing, such as the caption or the image, except for combo edit items,
            // whose data is always rebuilt from their current list.
            var result = UICommandManager.GetCommandData(cmd.Id);
            result = ExtractCommandData(cmd, barItem, result);

            if (result == null)
                throw new ArgumentException("Cannot extract command data from the provided barItem", "barItem");

            UICommandManager.AddDefaultCommandData(result);

            if (result is ItemsCommandData)
            {
                ItemsCommandData itemsData = (ItemsCommandData)result;
                switch (itemsData.Placement)
                {
                    case ItemsPlacement.Menu:
                        throw new NotImplementedException("Inplace bar items is not implemented");
                    // Sub-menu entries are generated each time the menu opens, by subItem_Popup.
                    // The Tag holds an ItemsCommandState with no selection yet.
                    case ItemsPlacement.SubMenu:
                        BarSubItem subItem = barItem as BarSubItem;
                        if (subItem == null)
                            throw new InvalidOperationException("ItemsCommandData must be associated with a BarSubItem");

                        subItem.Popup += subItem_Popup;

                        subItem.Tag = new ItemData(new ItemsCommandState(itemsData));

                        // Add a placeholder menu item that will be replaced later
                        if (subItem.ItemLinks.Count == 0)
                        {
                            // The placeholder carries the same ItemsCommandData.
                            // UpdateItemsCommandItems inserts new entries from index 0 and then
                            // deletes following links that belong to this data, so the placeholder
                            // disappears on the first popup.
                            BarStaticItem defaultCmdSetItem = new BarStaticItem();
                            defaultCmdSetItem.Tag = new ItemData(
                                new ItemsCommandState(itemsData, null, null, false));
                            subItem.ItemLinks.Add(defaultCmdSetItem);
                        }
                        break;
                    // List placement needs a BarEditItem whose editor is a combo box. Selection
                    // changes reach the command through editItem_EditValueChanged.
                    case ItemsPlacement.List:
                        BarEditItem editItem = barItem as BarEditItem;
                        if (editItem == null)
                            throw new InvalidProgramException("ItemsPlacement.List requires an EditItem");

                        Dx.XtraEditors.Repository.RepositoryItemComboBox comboEdit =
                            editItem.Edit as Dx.XtraEditors.Repository.RepositoryItemComboBox;

                        if (comboEdit == null)
                            throw new InvalidProgramException("ItemsPlacement.List requires a combobox");

                        editItem.ItemClick += editItem_ItemClick;

                        comboEdit.SelectedIndexChanged += comboBox_SelectedIndexChanged;
                        comboEdit.SelectedValueChanged += comboBox_SelectedValueChanged;
                        editItem.Tag = new ItemData(new ItemsCommandState(itemsData));

                        editItem.EditValueChanged += editItem_EditValueChanged;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected items placement");
                }
            }
            else
            {
                // Plain commands run on click. Their ItemData has no listener.
                barItem.Tag = new ItemData(new CommandState(result));

                barItem.ItemClick += barItem_ItemClick;
            }
            
            // Removes the entry from m_associatedCommands again when the item is disposed.
            barItem.Disposed += barItem_Disposed;

            // Throws ArgumentException if the command is already bound to another item; by this
            // point the handlers above and the Tag are already attached.
            m_associatedCommands.Add(cmd, barItem);
        }

        /// <summary>
        /// Stores the combo's new value in the ItemsCommandState before invoking, so the command
        /// sees the chosen entry. The form is passed as the target and the listener from the Tag is
        /// passed along.
        /// </summary>
        void editItem_EditValueChanged(object sender, EventArgs e)
        {
            var editItem = (DevExpress.XtraBars.BarEditItem)sender;

            ItemData data = editItem.Tag as ItemData;
            if (data != null)
            {
                ItemsCommandState cmdstate = data.m_cmdState as ItemsCommandState;
                if (cmdstate != null)
                {
                    cmdstate.SelectedItem = editItem.EditValue;
                    UICommandManager.InvokeCommand(cmdstate.getCommand(), cmdstate, m_barManager.Form, null,
                        data.m_listener);
                }
            }
        }

        void comboBox_SelectedValueChanged(object sender, EventArgs e)
        {
        }

        void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        void editItem_ItemClick(object sender, ItemClickEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes every visible bar in bars. Hidden bars are skipped completely, so a bar hidden
        /// while its command set changes is refilled only once it becomes visible again.
        /// </summary>
        public void UpdateCommands()
        {
            System.Windows.Forms.Control activeControl = m_barManager.Form;
            System.Windows.Forms.Control containerControl = UICommandManager.FindActiveControl(activeControl);

            for (int i = 0; i < bars.Count; i++)
            {
                BarData barData = bars[i];

                if (barData.m_bar.Visible)
                {
                    CommandSetState cmdSetState = barData.m_cmdSetState;
                    if (cmdSetState != null)
                    {
                        CommandSet cmdSet = (CommandSet)cmdSetState.cmdData.getCommand();

                        // A differing Version means the set's entries changed. FillItems clears
                        // the bar and rebuilds it, and the stored Version is then updated so the
                        // next call does not rebuild again.
                        if (cmdSet.Version != cmdSetState.Version)
                        {
                            FillItems(cmdSet, m_barManager,
                                m_imageListBuilder,
                                barData.m_bar.ItemLinks, barData.m_alwaysShowText, false, false, barData.m_listener);
                            cmdSetState.Version = cmdSet.Version;
                        }
                    }

                    // Runs after any refill so the new links get their enabled, checked and text
                    // state straight away.
                    UpdateItems(barData.m_bar.ItemLinks, activeControl, containerControl, true);
                }
            }
        }

        /// <summary>
        /// Applies the current command state to each link that carries an ItemData, and, if
        /// recursive is true, descends into sub-menus. Each CommandUpdater from
        /// UICommandManager.UpdateCommand is returned with ReleaseCommandUpdater at the end of its
        /// link's step, so nothing may read it after that call.
        /// </summary>
        private void UpdateItems(BarItemLinkCollection barItems, Control container, Control activeControl, bool recursive)
        {
            for (int i = 0; i < barItems.Count; i++)
            {
                BarItemLink barItemLink = barItems[i];
                
                CommandState cmdState = null;
                
                // Link Data is checked first because FillItems stores the listener per link. An
                // associated item can appear in several places, while its Tag holds only one
                // state.
                ItemData itemData = barItemLink.Data as ItemData;
                if (itemData == null)
                    itemData = barItemLink.Item.Tag as ItemData;

                if (itemData != null)
                {
                    cmdState = itemData.m_cmdState;
                } 

                if (cmdState != null)
                {
                    UICommand cmd = cmdState.cmdData.getCommand();

                    CommandUpdater cu = UICommandManager.UpdateCommand(cmd, container, activeControl, itemData.m_listener);
                    // The test reads the link's Enabled but sets the item's, so the change shows
                    // in every link of that item.
                    if (cu.enabled != barItemLink.Enabled)
                        barItemLink.Item.Enabled = cu.enabled;

                    barItemLink.Item.Visibility = cu.Visible ? DevExpress.XtraBars.BarItemVisibility.Always : DevExpress.XtraBars.BarItemVisibility.Never;

                    if (barItemLink.Item is BarCheckItem)
                    {
                        BarCheckItem checkedCommand = (BarCheckItem)barItemLink.Item;
                        // Any state other than Unchecked, including Indeterminate, counts as
                        // checked.
                        bool isChecked = cu.checkState != CheckState.Unchecked;
                        if (isChecked != checkedCommand.Checked)
                        {
                            checkedCommand.Checked = isChecked;
                        }
                    }
                    else if (barItemLink.Item is BarButtonItem)
                    {
                        BarButtonItem toggleButton = (BarButtonItem)barItemLink.Item;
                        bool isToggled = cu.checkState != CheckState.Unchecked;
                        if (toggleButton.Down != isToggled)
                        {
                            // The button is switched to check style only when it goes down.
                            // Releasing it leaves the style as Check.
                            if(isToggled)
                                toggleButton.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
                            
                            toggleButton.Down = isToggled;
                        }
                    }
                    else if (barItemLink.Item is BarEditItem)
                    {
                        BarEditItem editCommand = (BarEditItem)barItemLink.Item;
                        UpdateEditItem(cu, editCommand);
                    }
                    
                    // Links whose state is a FirstCommandState keep their caption and hint
                    // unchanged.
                    if (!(cmdState is FirstCommandState))
                    {
                        // The caption is replaced only when the link already shows one and the
                        // updater gives non-empty text. An icon-only toolbar button with an empty
                        // caption therefore gets the text as its hint instead.
                        if (barItemLink.Caption.Length > 0 && cu.text != null && cu.text.Length > 0)
                        {
                            string text = cu.text != null ? cu.text : cmdState.getText();
                            barItemLink.Caption = text;
                        }
                        else
                        {
                            // Fallback order for the hint: the updater's tooltip, the updater's
                            // Text, the state's tooltip, then the state's text.
                            string toolTipText = cu.toolTipText;
                            if (toolTipText == null)
                                toolTipText = cu.Text;
                            if (toolTipText == null)
                                toolTipText = cmdState.getToolTipText();
                            if (toolTipText == null)
                                toolTipText = cmdState.getText();

                            barItemLink.Item.Hint = toolTipText;
                        }
                    }

                    // A nested command set is rebuilt only while it is enabled and its Version
                    // differs from the link's state. The link's item is assumed to be a
                    // BarSubItem, as FillItems creates for command sets.
                    if (cmd is CommandSet && cu.Enabled)
                    {
                        CommandSetState cmdSetState = (CommandSetState)cmdState;
                        CommandSet cmdSet = (CommandSet)cmd;
                        if (cmdSet.Version != cmdSetState.Version)
                        {
                            FillItems(cmdSet, barItemLink.Manager,
                                m_imageListBuilder,
                                ((BarSubItem)barItemLink.Item).ItemLinks,
                                    true, false, true, itemData.m_listener);
                        }
                    }

                    // The state is initialised from the updater before the updater is released.
                    cmdState.init(cu);
                    
                    UICommandManager.ReleaseCommandUpdater(cu);
                }

                // Recursion happens whether or not the link had a command state, so plain
                // sub-menus from the designer still have their children refreshed.
                BarSubItem subItem = barItemLink.Item as BarSubItem;
                if (subItem != null)
                {
                    if (recursive)
                    {
                        UpdateItems(subItem.ItemLinks, container, activeControl, true);
                    }
                }
            }
        }

        /// <summary>
        /// Only combo-box edit items fed by an ItemsCommandUpdater are changed. The list is
        /// compared element by element with Object.Equals and rebuilt only on a difference. For
        /// example, a combo holding [A, B] and an updater offering [A, C] differ at index 1, so the
        /// combo is cleared and refilled. Identical lists are left untouched.
        /// </summary>
        private static void UpdateEditItem(CommandUpdater cu, BarEditItem editItem)
        {
            var comboEdit = editItem.Edit as Dx.XtraEditors.Repository.RepositoryItemComboBox;
            if (comboEdit != null)
            {
                ItemsCommandUpdater icu = cu as ItemsCommandUpdater;
                if(icu != null)
                {
                    if (icu.Items != null)
                    {
                        int count = icu.Items.Count;
                        bool different = comboEdit.Items.Count != count;
                        if (!different)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                if (!Object.Equals(comboEdit.Items[i], icu.Items[i]))
                                {
                                    different = true;
                                    break;
                                }
                            }
                        }

                        if (different)
                        {
                            comboEdit.Items.Clear();
                            // AddRange takes a non-generic ICollection, so the updater's Items
                            // must also implement it or the cast throws.
                            comboEdit.Items.AddRange((System.Collections.ICollection)icu.Items);
                        }
                    }


                    // The selection is pushed only when the updater marks it as set, which leaves
                    // the user's current value alone otherwise.
                    if (icu.SelectedItemSet)
                    {
                        editItem.EditValue = icu.SelectedItem;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the contents of a sub-menu that is opening, recursing into its nested
        /// sub-menus. Exceptions go to ExceptionManager instead of escaping into the DevExpress
        /// event.
        /// </summary>
        private void mainMenuSubItem_Popup(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.Control activeControl = m_barManager.Form;
                System.Windows.Forms.Control containerControl = UICommandManager.FindActiveControl(activeControl);

                BarSubItem subItem = (BarSubItem)sender;

                UpdateItems(subItem.ItemLinks, activeControl, containerControl, true);
            }
            catch (Exception er)
            {
                ExceptionManager.UnexpectedException(er);
            }
        }

        /// <summary>
        /// Picks or creates the command data that fits the item's type. Sub-items require
        /// ItemsCommandData; existing data of another type throws InvalidOperationException.
        /// Buttons and check items get a plain CommandData when none is registered. For a combo
        /// edit item, fresh list data is built from the combo's current entries. Any other type
        /// with no registered data yields null, which AssociateCommand turns into an
        /// ArgumentException.
        /// </summary>
        private static CommandData ExtractCommandData(UICommand cmd, BarItem barItem, CommandData cmdData)
        {
            if (barItem is DevExpress.XtraBars.BarSubItem)
            {
                if (cmdData == null)
                {
                    cmdData = new ItemsCommandData(cmd, ItemsPlacement.SubMenu);
                }
                else
                {
                    if (!(cmdData is ItemsCommandData))
                        throw new InvalidOperationException();
                }
            }
            else if (barItem is DevExpress.XtraBars.BarButtonItem)
            {
                if (cmdData == null)
                {
                    cmdData = new CommandData(cmd);
                }
            }
            else if (barItem is DevExpress.XtraBars.BarCheckItem)
            {
                if (cmdData == null)
                {
                    cmdData = new CommandData(cmd);
                }
            }
            else if (barItem is DevExpress.XtraBars.BarEditItem)
            {
                DevExpress.XtraBars.BarEditItem editItem = (DevExpress.XtraBars.BarEditItem)barItem;
                DevExpress.XtraEditors.Repository.RepositoryItemComboBox comboBox =
                    editItem.Edit as DevExpress.XtraEditors.Repository.RepositoryItemComboBox;
                if (comboBox != null)
                {
                    // The combo's entries are copied into an array, so the command data keeps the
                    // list as it is at binding time.
                    object[] items = new object[comboBox.Items.Count];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = comboBox.Items[i];
                    }
                    cmdData = new ItemsCommandData(cmd, items, null, ItemsPlacement.List);
                }
            }

            if (cmdData != null)
            {
                // Gaps in the data are filled from the item. An empty Text takes the caption, and
                // a missing image is read at ImageIndex from the item's Images, which is used as
                // an ImageCollection.
                if (String.IsNullOrEmpty(cmdData.Text))
                {
                    cmdData.Text = barItem.Caption;
                }

                if ((cmdData.SmallImage == null) && (barItem.ImageIndex >= 0))
                {
                    Dx.Utils.ImageCollection images = barItem.Images as Dx.Utils.ImageCollection;
                    cmdData.SmallImage = images.Images[barItem.ImageIndex];
                }
            }

            return cmdData;
        }

        /// <summary>
        /// Regenerates the entries of an items command inside a sub-menu. One check-style button
        /// per item is inserted starting at index, and then the following links that belong to the
        /// same ItemsCommandData (the previous round or the placeholder) are removed, stopping at
        /// the first link that belongs to something else. For example, links [placeholder] with
        /// items [X, Y] become [X, Y, placeholder]. The placeholder at index 2 is then removed and
        /// 2 is returned.
        /// </summary>
        private int UpdateItemsCommandItems(
            BarItemLinkCollection itemLinks, int index, ItemsCommandData itemsCmdData, ICollection<object> items,
            object selectedItem, bool enabled)
        {
            if (items == null || items.Count == 0)
            {
                BarStaticItem noItem = new BarStaticItem();
                noItem.Caption = Properties.Resources.NoMenuItemsItem;
                noItem.Tag = new ItemData(new ItemsCommandState(itemsCmdData, null, items, false));
            }
            else
            {
                foreach (object item in items)
                {
                     BarButtonItem subItem = new BarButtonItem(m_barManager, item.ToString());
                     subItem.ButtonStyle = BarButtonStyle.Check;
                     subItem.ItemClick += barItem_ItemClick;
                     subItem.Enabled = enabled;
                     // The selected entry is matched with Equals and shown pressed.
                     if (selectedItem != null && selectedItem.Equals(item))
                     {
                         subItem.Down = true;
                     }
                     // Each button's state records its own item, so barItem_ItemClick passes the
                     // chosen entry to the command.
                     subItem.Tag = new ItemData(new ItemsCommandState(itemsCmdData, item, items, enabled));
                     itemLinks.Insert(index++, subItem);
                }
            }

            // The returned position is the first index after the inserted buttons. It is fixed
            // before the stale links are removed, so it stays valid.
            int result = index;
            
            while (index < itemLinks.Count)
            {
                BarItemLink itemLink = itemLinks[index];
                BarItem barItem = itemLink.Item;

                ItemData itemData = barItem.Tag as ItemData;
                CommandState cmdState = null;
                if (itemData != null)
                {
                    cmdState = itemData.m_cmdState;
                }

                if ((cmdState != null) && (cmdState.cmdData == itemsCmdData))
                {
                    // Stale entries are unhooked, unlinked and disposed. Disposal also runs
                    // barItem_Disposed for them.
                    barItem.ItemClick -= barItem_ItemClick;
                    itemLinks.RemoveAt(index);
                    barItem.Dispose();
                }
                else
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Refreshes a link collection against the form and its active control; used for context
        /// menus.
        /// </summary>
        private void UpdateLinks(DevExpress.XtraBars.BarItemLinkCollection links, bool recursive)
        {
            System.Windows.Forms.Control activeControl = m_barManager.Form;
            System.Windows.Forms.Control containerControl = UICommandManager.FindActiveControl(activeControl);

            UpdateItems(links, activeControl, containerControl, recursive);
        }

        /// <summary>
        /// Builds one item per command from its registered data. CreateBarItem reuses an associated
        /// item when its listener matches, so the same item can appear both on a bar and in the
        /// menu.
        /// </summary>
        private DevExpress.XtraBars.PopupMenu CreateContextMenu(
            ICollection<UICommand> commands,
            IUICommandListener listener)
        {
            DevExpress.XtraBars.PopupMenu menu = new DevExpress.XtraBars.PopupMenu(m_barManager);
            menu.BeforePopup += contextMenu_BeforePopup;

            foreach (UICommand cmd in commands)
            {
                CommandData cmdData = UICommandManager.getCommandData(cmd);
                BarItem item = CreateBarItem(m_barManager, m_imageListBuilder, cmdData, listener);
                menu.AddItem(item);
            }

            return menu;
        }

        /// <summary>
        /// Wraps the entries in a StaticCommandSet so FillItems can handle separators and nested
        /// sets the same way it does for toolbars.
        /// </summary>
        private DevExpress.XtraBars.PopupMenu CreateContextMenu(
            ICollection<CommandData> commands,
            IUICommandListener listener)
        {
            DevExpress.XtraBars.PopupMenu menu = new DevExpress.XtraBars.PopupMenu(m_barManager);
            menu.BeforePopup += contextMenu_BeforePopup;

            ImageListBuilder ilb = m_imageListBuilder;
            FillItems(
                new StaticCommandSet(CollectionHelper.ToList<CommandData>(commands).ToArray()),
                m_barManager, ilb, menu.ItemLinks, true, false, true, listener);

            return menu;
        }

        /// <summary>
        /// When a control with a context menu is disposed, its menu is detached and disposed.
        /// </summary>
        private void popupMenuControl_Disposed(object sender, EventArgs e)
        {
            SetControlContextMenu((Control)sender, null, null);
        }

        /// <summary>
        /// A new menu is built for each call. contextMenu_CloseUp disposes it and calls
        /// EndShowContextMenu, which pairs with the BeginShowContextMenu call made here.
        /// </summary>
        public void ShowContextMenu(System.Drawing.Point position, ICollection<UICommand> commands,
            IUICommandListener listener)
        {
            PopupMenu menu = CreateContextMenu(commands, listener);
            menu.CloseUp += contextMenu_CloseUp;
            UICommandManager.BeginShowContextMenu(m_form);
            menu.ShowPopup(position);
        }

        public void ShowContextMenu(System.Drawing.Point position, ICollection<CommandData> commands,
            IUICommandListener listener)
        {
            PopupMenu menu = CreateContextMenu(commands, listener);
            menu.CloseUp += contextMenu_CloseUp;
            UICommandManager.BeginShowContextMenu(m_form);
            menu.ShowPopup(position);
        }

        /// <summary>
        /// Replaces the control's context menu and disposes any previous one. Null or empty
        /// commands, or a disposed control, leave the control with no menu.
        /// </summary>
        public void SetControlContextMenu(Control control, ICollection<UICommand> commands, IUICommandListener listener)
        {
            PopupMenu oldMenu = m_barManager.GetPopupContextMenu(control);
            if (oldMenu != null)
            {
                m_barManager.SetPopupContextMenu(control, null);
                oldMenu.Dispose();
            }

            if (commands != null && commands.Count > 0 && (!control.IsDisposed))
            {
                PopupMenu menu = CreateContextMenu(commands, listener);
                control.Disposed += popupMenuControl_Disposed;
                m_barManager.SetPopupContextMenu(control, menu);
            }
        }

        /// <summary>
        /// Adds a toolbar to a destination control. On the first call for that control, a
        /// BarManager is created that shares this builder's image list. The bar is also registered
        /// in bars, so UpdateCommands refreshes it. Every bar of that manager is put back at dock
        /// column and row 0 inside one BeginUpdate/EndUpdate batch.
        /// </summary>
        public ICommandControlBar AddControlBar(Control dest, CommandSet cs, IUICommandListener listener)
        {
            BarManager barManager;
            if (!m_controlBarManagers.TryGetValue(dest, out barManager))
            {
                barManager = new BarManager();
                barManager.Images = m_imageListBuilder.getImageList();

                // The dictionary entry and the Disposed handler are set up together, so
                // controlBarDest_Disposed finds the manager later.
                m_controlBarManagers[dest] = barManager;
                dest.Disposed += controlBarDest_Disposed;
                barManager.Form = dest;
            }

            Bar toolBarBar = CreateToolBar(barManager, m_imageListBuilder, cs, false, null, listener);

            barManager.BeginUpdate();
            try
            {
                barManager.Bars.Add(toolBarBar);

                foreach (DevExpress.XtraBars.Bar bar in barManager.Bars)
                {
                    bar.DockCol = 0;
                    bar.DockRow = 0;
                    bar.ApplyDockRowCol();
                }
            }
            finally
            {
                barManager.EndUpdate();
            }
            return new CommandControlBar(toolBarBar);
        }

        /// <summary>
        /// Puts the toolbar in a standalone dock control docked at the top of dest, owned by the
        /// main BarManager instead of a per-control one.
        /// </summary>
        public ICommandControlBar AddControlBar2(Control dest, CommandSet cs, IUICommandListener listener)
        {
            StandaloneBarDockControl dock = new StandaloneBarDockControl();
            dock.Dock = DockStyle.Top;
            dest.Controls.Add(dock);

            Bar toolBarBar = CreateToolBar2(m_barManager, dock, cs, false, null, listener);

            return new CommandControlBar(toolBarBar);
        }

        /// <summary>
        /// Builds a standalone toolbar with no image list builder, so FillItems creates items
        /// without images. The bar is registered in bars with a new CommandSetState. UpdateCommands
        /// rebuilds it whenever that state's Version differs from the set's.
        /// </summary>
        private DevExpress.XtraBars.Bar CreateToolBar2(DevExpress.XtraBars.BarManager barManager,
            StandaloneBarDockControl dockControl, CommandSet cmdSet, bool alwaysShowText, string name, IUICommandListener listener)
        {
            Bar toolBar = new DevExpress.XtraBars.Bar(barManager, null, BarDockStyle.None, (BarOptionFlags)4169,
                Rectangle.Empty, null, new Point(0, 0), 0, BarCanDockStyle.Top);
            if (name != null)
            {
                toolBar.BarName = name;
            }
            // The option flags turn off delete, rename, close, customization and the drag and size
            // grips, so users cannot alter the generated bar.
            toolBar.OptionsBar.AllowDelete = false;
            toolBar.OptionsBar.AllowQuickCustomization = false;
            toolBar.OptionsBar.AllowRename = false;
            toolBar.OptionsBar.DisableClose = true;
            toolBar.OptionsBar.DisableCustomization = true;
            toolBar.OptionsBar.DrawDragBorder = false;
            toolBar.OptionsBar.DrawSizeGrip = false;

            toolBar.StandaloneBarDockControl = dockControl;
            toolBar.DockStyle = BarDockStyle.Standalone;
            toolBar.CanDockStyle = BarCanDockStyle.Standalone;

            FillItems(cmdSet, barManager, null, toolBar.ItemLinks, alwaysShowText, true, false, listener);

            CommandSetState cmdSetState = new CommandSetState(new CommandData(cmdSet));

            bars.Add(new BarData(toolBar, listener, cmdSetState, alwaysShowText));

            toolBar.Disposed += bar_Disposed;

            return toolBar;
        }

        /// <summary>
        /// Builds a top-docked toolbar on the given manager with images and registers it in bars.
        /// bar_Disposed removes it again when the bar is disposed.
        /// </summary>
        private DevExpress.XtraBars.Bar CreateToolBar(DevExpress.XtraBars.BarManager barManager,
            ImageListBuilder imageListBuilder, CommandSet cmdSet, bool alwaysShowText, string name, IUICommandListener listener)
        {
            Bar toolBar = new DevExpress.XtraBars.Bar(barManager, null, BarDockStyle.None, (BarOptionFlags)4169,
                Rectangle.Empty, null, new Point(0, 0), 0, BarCanDockStyle.Top);
            if (name != null)
            {
                toolBar.BarName = name;
            }
            toolBar.OptionsBar.AllowDelete = false;
            toolBar.OptionsBar.AllowQuickCustomization = false;
            toolBar.OptionsBar.AllowRename = false;
            toolBar.OptionsBar.DisableClose = true;
            toolBar.OptionsBar.DisableCustomization = true;
            toolBar.OptionsBar.DrawDragBorder = false;
            toolBar.OptionsBar.DrawSizeGrip = false;

            toolBar.DockStyle = BarDockStyle.Top;
            toolBar.CanDockStyle = BarCanDockStyle.Top;

            FillItems(cmdSet, barManager, imageListBuilder, toolBar.ItemLinks, alwaysShowText, true, false, listener);

            CommandSetState cmdSetState = new CommandSetState(new CommandData(cmdSet));

            bars.Add(new BarData(toolBar, listener, cmdSetState, alwaysShowText));

            toolBar.Disposed += bar_Disposed;

            return toolBar;
        }

        /// <summary>
        /// Finds the disposed bar by reference and drops it from bars so UpdateCommands stops
        /// touching it. An unknown bar gives index -1 and is ignored.
        /// </summary>
        void bar_Disposed(object source, EventArgs e)
        {
            int index = bars.FindIndex(delegate(BarData bd)
            {
                return bd.m_bar == source;
            });
            if (index >= 0)
            {
                bars.RemoveAt(index);
            }
        }

        /// <summary>
        /// Only dynamic builders may add toolbars. The bar gets no listener and no name.
        /// </summary>
        public void CreateToolBar(CommandSet cmdSet, bool alwaysShowText)
        {
            if (!m_isDynamic)
                throw new InvalidOperationException("Toolbars can only be created on dynamic builders");

            CreateToolBar(m_barManager, m_imageListBuilder, cmdSet, alwaysShowText, null, null);
        }

        /// <summary>
        /// Clears the collection and rebuilds it from the set's entries. Separators become no item
        /// and instead mark the next link as the start of a group, so [A, SEP, SEP, B] gives A and
        /// then B beginning a group. Nested command sets are filled right away as sub-menus that
        /// refresh when opened. Each link stores its own ItemData with the listener, and sub-menu
        /// links carry a CommandSetState so UpdateItems can rebuild them when their Version
        /// changes.
        /// </summary>
        private void FillItems(CommandSet cmdSet, DevExpress.XtraBars.BarManager barManager, ImageListBuilder imageListBuilder,
            DevExpress.XtraBars.BarItemLinkCollection items, bool alwaysShowText, bool isTopLevel, bool isMenu,
            IUICommandListener listener)
        {
            CommandData[] cmdDatas = cmdSet.GetEntries();
            items.Clear();
            bool nextIsBeginGroup = false;
            for (int i = 0; i < cmdDatas.Length; i++)
            {
                CommandData cmdData = cmdDatas[i];
                UICommand cmd = cmdData.getCommand();
                if (cmd == UICommand.SEPARATOR)
                {
                    nextIsBeginGroup = true;
                }
                else
                {
                    if (!(cmd is CommandSet))
                    {
                        BarItem barItem = CreateBarItem(barManager, imageListBuilder, cmdData, listener);
                        BarItemLink link = items.Add(barItem, nextIsBeginGroup);
                        // The link's Data gets its own state with this listener, even when
                        // CreateBarItem returned a reused associated item.
                        link.Data = new ItemData(new CommandState(cmdData), listener);

                        if (alwaysShowText)
                            link.Caption = cmdData.getText();
                    }
                    else
                    {
                        BarSubItem barSubItem = CreateBarSubItem(barManager, imageListBuilder, cmdData);
                        barSubItem.Popup += mainMenuSubItem_Popup;
                        FillItems((CommandSet)cmd, barManager, imageListBuilder, barSubItem.ItemLinks, alwaysShowText, false, false, listener);
                        BarItemLink link = items.Add(barSubItem, nextIsBeginGroup);
                        link.Data = new ItemData(new CommandSetState(cmdData), listener);

                        if (alwaysShowText)
                            link.Caption = cmdData.getText();
                    }

                    nextIsBeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Disposes the manager created for the control and forgets it. The handler is unhooked
        /// only when an entry was found.
        /// </summary>
        void controlBarDest_Disposed(object source, EventArgs e)
        {
            BarManager manager;
            if (m_controlBarManagers.TryGetValue((Control)source, out manager))
            {
                manager.Dispose();
                m_controlBarManagers.Remove((Control)source);
                ((Control)source).Disposed -= controlBarDest_Disposed;
            }
        }

        /// <summary>
        /// Returns the associated item for the command when its Tag's listener is the same
        /// reference as the requested one; two nulls also match. Otherwise it builds a new item.
        /// Items commands become a sub-menu with a placeholder and are filled when opened. Only
        /// SubMenu placement is supported here. Every other command becomes a button that runs on
        /// click.
        /// </summary>
        private DevExpress.XtraBars.BarItem CreateBarItem(DevExpress.XtraBars.BarManager barManager, ImageListBuilder imageListBuilder, CommandData cmdData, IUICommandListener listener)
        {
            DevExpress.XtraBars.BarItem result = null;
            if (m_associatedCommands.TryGetValue(cmdData.getCommand(), out result))
            {
                DevExpressBarBuilder.ItemData tag = result.Tag as DevExpressBarBuilder.ItemData;
                if (tag != null && tag.m_listener == listener)
                    return result;
            }

            if (cmdData is ItemsCommandData)
            {
                ItemsCommandData itemsCmdData = (ItemsCommandData)cmdData;
                switch (itemsCmdData.Placement)
                {
                    case ItemsPlacement.Menu:
                        throw new NotImplementedException("Inplace bar items is not implemented");
                    case ItemsPlacement.SubMenu:
                        BarSubItem subItem = new BarSubItem();

                        InitBarItem(subItem, barManager, imageListBuilder, new ItemsCommandState(itemsCmdData), listener);

                        // This placeholder shares the ItemsCommandData, so the first
                        // UpdateItemsCommandItems run removes it.
                        BarButtonItem withoutCmdSetItem = new BarButtonItem();
                        withoutCmdSetItem.Tag = new ItemData(new ItemsCommandState(itemsCmdData, null, null, false));
                        subItem.ItemLinks.Add(withoutCmdSetItem);

                        subItem.Popup += subItem_Popup;

                        result = subItem;
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected items placement");
                }
            }
            else
            {
                result = new BarButtonItem();

                InitBarItem(result, barManager, imageListBuilder, new CommandState(cmdData), listener);

                result.ItemClick += barItem_ItemClick;
            }

            if(result != null)
                result.Disposed += barItem_Disposed;

            return result;
        }

        /// <summary>
        /// Sets up a new item from its command state: owning manager, caption, Tag with the
        /// listener, image and hint. Images go only into m_imageListBuilder, and only when a
        /// builder is passed and the data has a small image. A sub-menu with an image is painted
        /// with both caption and glyph.
        /// </summary>
        private void InitBarItem(BarItem item, BarManager barManager, ImageListBuilder imageListBuilder, CommandState cmdState, IUICommandListener listener)
        {
            CommandData cmdData = cmdState.cmdData;
            item.Manager = barManager;
            item.Caption = cmdData.Text;
            item.Tag = new ItemData(cmdState, listener);

            if (imageListBuilder != null && cmdData.getSmallImage() != null)
            {
                int imageIndex = m_imageListBuilder.addImage(cmdData.getSmallImage());
                item.ImageIndex = imageIndex;
                if (item is BarSubItem)
                    item.PaintStyle =  BarItemPaintStyle.CaptionGlyph;
            }
            // Hint fallback: the state's tooltip, otherwise the command text.
            string toolTipText = cmdState.toolTipText;
            if (toolTipText == null)
                toolTipText = cmdData.getText();
            item.Hint = toolTipText;
        }

        /// <summary>
        /// Nested command sets always get a new sub-item; a command already bound to a designer
        /// item throws here. The Tag gets no listener, and FillItems stores the listener in the
        /// link's Data instead.
        /// </summary>
        private BarSubItem CreateBarSubItem(BarManager barManager, ImageListBuilder imageListBuilder, CommandData cmdData)
        {
            if (m_associatedCommands.ContainsKey(cmdData.getCommand()))
                throw new InvalidOperationException();

            BarSubItem item = new BarSubItem();
            InitBarItem(item, barManager, imageListBuilder, new CommandState(cmdData), null);

            return item;
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Refreshes only the top-level links of a context menu before it opens. Nested sub-menus
        /// refresh themselves through their own Popup handlers.
        /// </summary>
        void contextMenu_BeforePopup(object sender, CancelEventArgs e)
        {
            try
            {
                PopupMenu menu = (PopupMenu)sender;
                UpdateLinks(menu.ItemLinks, false);
            }
            catch (Exception er)
            {
                ExceptionManager.UnexpectedException(er);
            }
        }

        /// <summary>
        /// Tears the menu down once it closes. The links are copied to an array first because
        /// disposing them changes the collection. Items bound through AssociateCommand are kept
        /// because they still belong to their bars, while generated items are disposed. An item
        /// with no ItemData is disposed as well.
        /// </summary>
        void contextMenu_CloseUp(object sender, EventArgs e)
        {
            PopupMenu menu = (PopupMenu)sender;
            BarItemLink[] links = CollectionHelper.ToArray<BarItemLink>(menu.ItemLinks);
            foreach (BarItemLink link in links)
            {
                BarItem item = link.Item;
                ItemData itemData = item.Tag as ItemData;
                if (itemData == null || !m_associatedCommands.ContainsKey(itemData.m_cmdState.getCommand()))
                {
                    item.Dispose();
                }

                link.Dispose();
            }

            menu.Dispose();

            // Pairs with the BeginShowContextMenu call in ShowContextMenu.
            UICommandManager.EndShowContextMenu();
        }

        /// <summary>
        /// Regenerates the entries of an items-command sub-menu each time it opens. It asks for a
        /// fresh updater, lets the state take its Items and SelectedItem from it, and then rebuilds
        /// the entries from index 0, enabling them only if the command is enabled.
        /// </summary>
        void subItem_Popup(object sender, EventArgs e)
        {
            try
            {
                BarItem barItem = (BarItem)sender;
                ItemData itemData = barItem.Tag as ItemData;
                if (itemData != null)
                {
                    ItemsCommandState cmdState = itemData.m_cmdState as ItemsCommandState;
                    if (cmdState != null)
                    {
                        System.Windows.Forms.Control activeControl = m_barManager.Form;
                        System.Windows.Forms.Control containerControl = UICommandManager.FindActiveControl(activeControl);
                        BarSubItem subItem = sender as BarSubItem;

                        CommandUpdater cu = UICommandManager.UpdateCommand(cmdState.getCommand(), activeControl, containerControl, itemData.m_listener);
                        cmdState.init(cu);
                        UpdateItemsCommandItems(subItem.ItemLinks, 0, (ItemsCommandData)cmdState.cmdData, cmdState.Items, cmdState.SelectedItem, cu.Enabled);
                    }
                }
            }
            catch (Exception er)
            {
                ExceptionManager.UnexpectedException(er);
            }
        }

        /// <summary>
        /// Undoes what binding or creation attached: removes the Disposed and ItemClick handlers
        /// and drops the command from m_associatedCommands. The removal uses the command in the
        /// item's Tag.
        /// </summary>
        void barItem_Disposed(object sender, EventArgs e)
        {
            BarItem barItem = sender as BarItem;
            if (barItem != null)
            {
                barItem.Disposed -= barItem_Disposed;

                barItem.ItemClick -= barItem_ItemClick;
                ItemData itemData = barItem.Tag as ItemData;
                if (itemData != null)
                {
                    m_associatedCommands.Remove(itemData.m_cmdState.getCommand());
                }
            }

            // Sub-menus driven by an items command also lose their Popup handler.
            BarSubItem subMenuItem = sender as BarSubItem;
            if (subMenuItem != null)
            {
                ItemData itemData = barItem.Tag as ItemData;
                if (itemData != null && itemData.m_cmdState is ItemsCommandState)
                {
                    subMenuItem.Popup -= subItem_Popup;
                }
            }
        }

        /// <summary>
        /// Runs the command of the clicked item. State and listener come from the item's Tag, not
        /// from link Data. Exceptions are reported to ExceptionManager instead of reaching
        /// DevExpress.
        /// </summary>
        void barItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            try
            {
                ItemData itemData = e.Item.Tag as ItemData;
                if (itemData != null)
                {
                    UICommandManager.InvokeCommand(itemData.m_cmdState.getCommand(), itemData.m_cmdState, m_barManager.Form, null, itemData.m_listener);
                }
            }
            catch (Exception er)
            {
                ExceptionManager.UnexpectedException(er);
            }
        }
    }
}
