/*
 * Keeps a static registry of commands and their resource-loaded display data, and routes both the
 * running and the enabling of commands to listeners and bindings attached to Windows Forms
 * controls. InvokeCommand and UpdateCommand search in one shared order: a listener that is not a
 * control, then listeners registered for document controls inside the container, then bindings and
 * listener controls walked from the active control up through its parents, then container
 * bindings, then top-level bindings. After all of those comes built-in handling of clipboard and
 * undo commands through window messages. Command data is stored by id through AddCommandClass or
 * AddDefaultCommandData, apart from the id-to-command map that addCommand fills. Most state is
 * static and shared, but the updater cache and UseLargeIcons are per thread.
 */
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using GaltaVan.WinInterop.User;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace GaltaVan.UI {
    public static class UICommandManager {

        static UICommandManager() {
            // Static field initializers run before this body, so idToCmdData already exists here.
            // The "-" id gets a data record built from "-" and nulls, while m_idToCmd gets no
            // entry for it.
            CommandData commandData = new CommandData("-", "-", null, null, null, null);
            // Define "-" as command data, but don't create a command for it
            idToCmdData["-"] = commandData;
        }

        /// <summary>
        /// Raised by UpdateCommands with a null sender and empty arguments, and InvokeCommand calls
        /// UpdateCommands on every exit.
        /// </summary>
        public static event EventHandler UpdateCommandsRequested;

        /// <summary>
        /// Registered commands by id, each wrapped in a CommandEntry that gives it a unique number.
        /// Filled by addCommand and AddDefaultCommandData, and read by getCommand, GetCommandSet
        /// and AddCommand.
        /// </summary>
        private static Dictionary<string, CommandEntry> m_idToCmd = new Dictionary<string, CommandEntry>();

        /// <summary>
        /// Command data by id, kept apart from m_idToCmd because an id can have data without a
        /// registered command, as "-" does. Unknown ids read as null because that is what the
        /// Hashtable indexer returns.
        /// </summary>
        private static Hashtable idToCmdData = new Hashtable();
        /// <summary>
        /// Types already passed to AddCommandClass, so a second call with the same type returns at
        /// once.
        /// </summary>
        private static ArrayList addedCommandClasses = new ArrayList();

        static ICommandUIProvider m_defaultCommandUIProvider;
        public static ICommandUIProvider DefaultCommandUIProvider {
            get {
                return m_defaultCommandUIProvider;
            }
            set {
                m_defaultCommandUIProvider = value;
            }
        }

        /// <summary>
        /// Delegates to the default provider and returns null when no provider has been set, so
        /// callers must handle a missing builder.
        /// </summary>
        public static ICommandUIBuilder GetCommandUIBuilder(Control control) {
            if (m_defaultCommandUIProvider != null) {
                return m_defaultCommandUIProvider.CreateCommandUIBuilder(control);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Interleaves two command lists by the MergeOrder of their commands. If either list is
        /// empty, the other array itself is returned, not a copy. For inputs sorted ascending, each
        /// cd1 entry is preceded by the cd2 entries whose order lies above the previous cd1 order
        /// and below its own. A cd2 entry whose order equals a cd1 entry's order is placed after
        /// that entry. Example: cd1 orders 10, 20 and cd2 orders 5, 10, 25 give 5, 10 (cd1), 10
        /// (cd2), 20, 25.
        /// </summary>
        private static CommandData[] MergeCommandDatas(CommandData[] cd1, CommandData[] cd2) {
            if (cd2.Length == 0)
                return cd1;
            if (cd1.Length == 0)
                return cd2;

            ArrayList cds = new ArrayList();

            // Starting prevOrder at int.MinValue lets any cd2 order above it but below the first
            // cd1 order go in before that first entry.
            int prevOrder = int.MinValue;
            int order = int.MinValue;

            for (int i = 0; i < cd1.Length; i++) {
                order = cd1[i].getCommand().MergeOrder;

                // Insert any menu items from list 2 that should appear before
                // menu items from list 1 in the menu
                for (int j = 0; j < cd2.Length; j++) {
                    int order2 = cd2[j].getCommand().MergeOrder;
                    if (order2 < order && order2 > prevOrder) {
                        cds.Add(cd2[j]);
                    } else if (order2 != order && order2 == prevOrder) {
                        cds.Add(cd2[j]);
                    }
                }

                prevOrder = order;

                cds.Add(cd1[i]);
            }
            // After the last cd1 entry, the cd2 entries at or above its order are appended in
            // cd2's order, so a tie with the last cd1 entry also lands after it.
            for (int j = 0; j < cd2.Length; j++) {
                int order2 = cd2[j].getCommand().MergeOrder;
                if (order2 >= prevOrder)
                    cds.Add(cd2[j]);
            }

            CommandData[] cds2 = new CommandData[cds.Count];
            cds.CopyTo(cds2);
            return cds2;
        }

        /// <summary>
        /// Merges the entries of both sets by MergeOrder into a new StaticCommandSet. Neither
        /// argument may be null, because GetEntries is called on both.
        /// </summary>
        public static StaticCommandSet MergeCommandSets(StaticCommandSet cs1, StaticCommandSet cs2) {
            return new StaticCommandSet(MergeCommandDatas(cs1.GetEntries(), cs2.GetEntries()));
        }


        /// <summary>
        /// Pairs a registered command with a number taken from the shared s_lastId counter: the
        /// first entry gets 10001 and each later entry the next integer.
        /// </summary>
        private sealed class CommandEntry {
            public UICommand m_command;
            public int m_id;
            public int m_imageIndex = -1;

            public CommandEntry(UICommand command) {
                this.m_command = command;
                m_id = ++s_lastId;
            }

            private static int s_lastId = 10000;
        }

        /// <summary>
        /// Registers a command under its Id. A command whose Id is null is ignored. A second
        /// command with an Id already present throws InvalidOperationException instead of replacing
        /// the first.
        /// </summary>
        internal static void addCommand(UICommand entry) {
            if (entry.Id != null) {
                if (m_idToCmd.ContainsKey(entry.Id)) {
                    throw new InvalidOperationException("A command with id " + entry.Id + " has already been added");
                }
                CreateCommandEntry(entry);
            }
        }

        /// <summary>
        /// Returns the existing entry for the id, or creates and stores a new one, so each id is
        /// numbered only once.
        /// </summary>
        static CommandEntry CreateCommandEntry(UICommand cmd) {
            CommandEntry cmdEntry;
            if (!m_idToCmd.TryGetValue(cmd.Id, out cmdEntry)) {
                cmdEntry = new CommandEntry(cmd);
                m_idToCmd[cmd.Id] = cmdEntry;
            }

            return cmdEntry;
        }

        /// <summary>
        /// Follows ActiveControl down through nested containers until it reaches a control that is
        /// not an IContainerControl, or a container with nothing active. Example: a form whose
        /// active control is a user control whose active control is a text box yields the text box.
        /// A form with nothing active yields the form itself.
        /// </summary>
        public static Control FindActiveControl(Control containerControl) {
            Control activeControl = containerControl;

            IContainerControl c;
            while ((c = activeControl as IContainerControl) != null) {
                Control nextControl = c.ActiveControl;
                if (nextControl == null) {
                    break;
                }
                activeControl = nextControl;
            }

            return activeControl;
        }

        /// <summary>
        /// Walks up the Parent chain from child. A control counts as its own descendant, and a null
        /// child gives false.
        /// </summary>
        private static bool IsDescendant(Control child, Control parent) {
            while (child != null) {
                if (child == parent) {
                    return true;
                }
                child = child.Parent;
            }

            return false;
        }

        /// <summary>
        /// Per-control binding collections, consulted while walking from the active control up to
        /// its parents. An entry is removed when its control is disposed.
        /// </summary>
        private static Dictionary<Control, UICommandBindingCollection> m_commandBindings = new Dictionary<Control, UICommandBindingCollection>();
        public static UICommandBindingCollection TopLevelCommandBindings {
            get {
                return m_topLevelBindings;
            }
        }

        /// <summary>
        /// Creates the collection on first request and hooks Disposed so the entry leaves the map
        /// with its control. An existing collection is returned without any disposal check; only
        /// creating a new one for a disposed control throws.
        /// </summary>
        public static UICommandBindingCollection GetCommandBindings(Control control) {
            UICommandBindingCollection bindings;
            if (!m_commandBindings.TryGetValue(control, out bindings)) {
                if (control.IsDisposed) {
                    throw new ObjectDisposedException("control");
                }
                bindings = new UICommandBindingCollection();
                m_commandBindings.Add(control, bindings);

                control.Disposed += commandBindingControl_Disposed;
            }

            return bindings;
        }

        private static void commandBindingControl_Disposed(object sender, EventArgs e) {
            m_commandBindings.Remove((Control)sender);
        }

        /// <summary>
        /// Bindings that apply whenever their control is visible inside the dispatch container,
        /// wherever focus is. They are searched after the active control's parent chain.
        /// </summary>
        private static Dictionary<Control, UICommandBindingCollection> m_containerCommandBindings = new Dictionary<Control, UICommandBindingCollection>();
        /// <summary>
        /// Bindings with no owning control, tried after all control and container bindings.
        /// </summary>
        private static UICommandBindingCollection m_topLevelBindings = new UICommandBindingCollection();
        /// <summary>
        /// Same lazy creation and cleanup on disposal as GetCommandBindings, applied to the
        /// container binding map.
        /// </summary>
        public static UICommandBindingCollection GetContainerCommandBindings(Control control) {
            UICommandBindingCollection bindings;
            if (!m_containerCommandBindings.TryGetValue(control, out bindings)) {
                if (control.IsDisposed) {
                    throw new ObjectDisposedException("control");
                }
                bindings = new UICommandBindingCollection();
                m_containerCommandBindings.Add(control, bindings);
                control.Disposed += (sender, e) => {
                    m_containerCommandBindings.Remove((Control)sender);
                };
            }

            return bindings;
        }

        private static void containerCommandBindingControl_Disposed(object sender, EventArgs e) {
        }

        /// <summary>
        /// Sends a command through the handlers in the shared search order and stops at the first
        /// one that reports it handled. A null cmd reaches no handler. The finally block raises
        /// UpdateCommandsRequested on every exit, including early returns and exceptions thrown by
        /// handlers.
        /// </summary>
        public static void InvokeCommand(UICommand cmd,
            CommandState cmdState, Control container, Control activeControl, IUICommandListener listener) {
            try {
                if (null != cmd) {
                    // A listener that is not a Control is asked first and can claim the command
                    // before any control is consulted.
                    if (listener != null && !(listener is Control) && listener.ProcessCommand(cmd, cmdState)) {
                        return;
                    }

                    // A Control listener becomes the start of the parent walk, and clearing
                    // container skips both the document listeners and the container bindings.
                    // Otherwise a missing container becomes the top-most parent of activeControl,
                    // and a missing activeControl is found by descending from the container.
                    if (listener is Control) {
                        activeControl = (Control)listener;
                        container = null;
                    } else if (container == null) {
                        if (activeControl != null) {
                            container = activeControl;
                            while (container.Parent != null) {
                                container = container.Parent;
                            }
                        }
                    } else {
                        if (activeControl == null) {
                            activeControl = FindActiveControl(container);
                        }
                    }

                    // Created by the first matching binding and passed by ref to every later
                    // binding in this call, so all of them share one Handled flag.
                    ProcessUICommandEventArgs eventArgs = null;

                    // Only visible document controls inside the container have their listener
                    // called, in registration order.
                    if (container != null) {
                        for (int i = 0; i < docCommandListeners.Count; i++) {
                            DocCommandListener listenerEntry = (DocCommandListener)docCommandListeners[i];
                            if (listenerEntry.DocumentChild.Visible) {
                                Control test = listenerEntry.DocumentChild;
                                if (IsDescendant(test, container)) {
                                    if (listenerEntry.CommandListener.ProcessCommand(cmd, cmdState)) {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // First, process commands in the control and its children 
                    // closest to the activeControl - this lets users create dialog boxes
                    // with commands, and ensures that the command is first handled
                    // by the active control.
                    for (Control control = activeControl; control != null; control = control.Parent) {
                        // A disabled control is skipped, but the walk still continues to its
                        // parents. At each enabled control, its bindings run before the control's
                        // own IUICommandListener.
                        if (control.Enabled) {
                            UICommandBindingCollection commandBindings;
                            if (m_commandBindings.TryGetValue(control, out commandBindings)) {
                                // Inside this walk activeControl is never null, so every binding
                                // receives the active control as sender, not the ancestor that
                                // owns the binding.
                                if (InvokeBindingCommands(activeControl ?? control, commandBindings, cmd, cmdState, ref eventArgs)) {
                                    return;
                                }
                            }

                            IUICommandListener controlCommandListener = control as IUICommandListener;
                            if (controlCommandListener != null) {
                                if (controlCommandListener.ProcessCommand(cmd, cmdState)) {
                                    return;
                                }
                            }
                        }
                    }

                    // Try the container bindings.
                    if (container != null && m_containerCommandBindings.Count > 0) {
                        // Container bindings run in dictionary enumeration order. Each one needs
                        // at least one binding, a visible control, and that control inside the
                        // container. The sender is the active control when there is one, otherwise
                        // the bound control.
                        foreach (KeyValuePair<Control, UICommandBindingCollection> kp in m_containerCommandBindings) {
                            UICommandBindingCollection bindings = kp.Value;
                            Control boundControl = kp.Key;
                            if (bindings.Count > 0 && boundControl.Visible) {
                                if (IsDescendant(boundControl, container)) {
                                    if (InvokeBindingCommands(activeControl ?? boundControl, kp.Value, cmd, cmdState, ref eventArgs)) {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    //handling top level commands.
                    if (InvokeBindingCommands(activeControl, m_topLevelBindings, cmd, cmdState, ref eventArgs)) {
                        return;
                    }

                    // If no command listener has handled the command, then try automatic command propagation for specific commands.
                    if (activeControl != null && activeControl.Enabled) {
                        int msgId = 0;
                        if (ReferenceEquals(cmd, UICommand.COPY)) {
                            msgId = 0x301; // WM_COPY
                        } else if (ReferenceEquals(cmd, UICommand.CUT)) {
                            msgId = 0x300; // WM_CUT
                        } else if (ReferenceEquals(cmd, UICommand.PASTE)) {
                            msgId = 0x302; // WM_PASTE
                        } else if (ReferenceEquals(cmd, UICommand.DELETE)) {
                            msgId = 0x303; // WM_CLEAR
                        } else if (ReferenceEquals(cmd, UICommand.REDO)) {
                            msgId = 0x454; // EM_REDO
                        } else if (ReferenceEquals(cmd, UICommand.UNDO)) {
                            msgId = 0x0c7; // EM_UNDO
                        }

                        // The message goes to the active control's window handle, which reading
                        // Handle creates if it does not exist yet.
                        if (msgId != 0) {
                            // Handle standard Windows commands
                            UnsafeNativeMethods.SendMessage(activeControl.Handle, msgId, IntPtr.Zero, IntPtr.Zero);
                        }
                    }
                }
            } finally {
                UpdateCommands();
            }
        }

        /// <summary>
        /// Tries bindings from the highest index down, so a binding at a later index gets the first
        /// chance to handle the command. Only bindings whose Command is the same instance as cmd
        /// are invoked, and the method returns true as soon as eventArgs.Handled is set.
        /// </summary>
        static bool InvokeBindingCommands(object sender, UICommandBindingCollection commandBindings, UICommand cmd, CommandState cmdState,
            ref ProcessUICommandEventArgs eventArgs) {
            for (int i = commandBindings.Count - 1; i >= 0; i--) {
                UICommandBinding cmdBinding = commandBindings[i];
                if (ReferenceEquals(cmdBinding.Command, cmd)) {
                    if (eventArgs == null) {
                        eventArgs = new ProcessUICommandEventArgs(cmd, cmdState);
                    }
                    cmdBinding.InvokeProcessCommand(sender, eventArgs);
                    if (eventArgs.Handled) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Overload without a listener, so the container and active-control rules alone decide
        /// where the search starts.
        /// </summary>
        public static void InvokeCommand(UICommand cmd,
            CommandState cmdState, Control container, Control activeControl) {
            InvokeCommand(cmd, cmdState, container, activeControl, null);
        }

        /// <summary>
        /// Caches one updater of each kind per thread. A [ThreadStatic] initializer runs only on
        /// the thread that initializes the class, so on any other thread these slots start null,
        /// and GetCommandUpdater allocates until ReleaseCommandUpdater fills them.
        /// </summary>
        [ThreadStatic]
        static CommandUpdater tmpCommandUpdater = new CommandUpdater();
        [ThreadStatic]
        static ItemsCommandUpdater tmpItemsCommandUpdater = new ItemsCommandUpdater();

        /// <summary>
        /// Hands out the cached updater whose kind matches the command's data and empties the slot,
        /// so a nested call during an update gets a fresh instance rather than the one in use. A
        /// command with no registered data gets a new plain CommandUpdater. Every updater is reset
        /// for cmd before it is returned.
        /// </summary>
        static CommandUpdater GetCommandUpdater(UICommand cmd) {
            CommandUpdater cu = null;
            CommandData cmdData = getCommandData(cmd);
            if (cmdData != null) {
                if (cmdData is ItemsCommandData) {
                    if (tmpItemsCommandUpdater != null) {
                        cu = tmpItemsCommandUpdater;
                        tmpItemsCommandUpdater = null;
                    } else {
                        cu = new ItemsCommandUpdater();
                    }
                } else {
                    if (tmpCommandUpdater != null) {
                        cu = tmpCommandUpdater;
                        tmpCommandUpdater = null;
                    } else {
                        cu = new CommandUpdater();
                    }
                }
            } else {
                cu = new CommandUpdater();
            }

            cu.reset(cmd);
            return cu;
        }

        /// <summary>
        /// Puts an updater back into its per-thread slot only when that slot is empty; otherwise
        /// the updater is dropped. A plain updater made for a command without data can also fill
        /// the slot.
        /// </summary>
        internal static void ReleaseCommandUpdater(CommandUpdater cu) {
            if (cu != null) {
                ItemsCommandUpdater icu = cu as ItemsCommandUpdater;
                if (icu != null) {
                    if (tmpItemsCommandUpdater == null) {
                        tmpItemsCommandUpdater = icu;
                    }
                } else {
                    if (tmpCommandUpdater == null) {
                        tmpCommandUpdater = cu;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the same chain of handlers as InvokeCommand to set the command's state on the
        /// returned updater. Here bindings receive a null sender and UpdateCommandsRequested is not
        /// raised. IsUpdated on the result is true only if a listener or binding answered. The
        /// updater can be handed back through ReleaseCommandUpdater for reuse.
        /// </summary>
        public static CommandUpdater UpdateCommand(UICommand cmd, Control container, Control activeControl, IUICommandListener listener) {
            CommandUpdater cmdUpdater = GetCommandUpdater(cmd);
            bool isUpdated = false;

            if (listener != null && !(listener is Control) && listener.UpdateCommand(cmd, cmdUpdater)) {
                isUpdated = true;
            }

            if (!isUpdated) {
                if (listener is Control) {
                    activeControl = (Control)listener;
                    container = null;
                } else if (container == null) {
                    if (activeControl != null) {
                        container = activeControl;
                        while (container.Parent != null) {
                            container = container.Parent;
                        }
                    }
                } else {
                    if (activeControl == null) {
                        activeControl = FindActiveControl(container);
                    }
                }

                if (container != null) {
                    // Unlike the later stages, this loop does not stop at the first listener that
                    // reports an update, so every visible document listener inside the container
                    // can adjust cmdUpdater.
                    for (int i = 0; i < docCommandListeners.Count; i++) {
                        DocCommandListener listenerEntry = (DocCommandListener)docCommandListeners[i];
                        if (listenerEntry.DocumentChild.Visible) {
                            Control test = listenerEntry.DocumentChild;
                            if (IsDescendant(test, container)) {
                                if (listenerEntry.CommandListener.UpdateCommand(cmd, cmdUpdater)) {
                                    isUpdated = true;
                                }
                            }
                        }
                    }
                }

                UpdateUICommandEventArgs eventArgs = null;

                if (!isUpdated) {
                    // Stops at the first enabled control whose bindings or own listener report an
                    // update. Disabled controls are passed over.
                    for (Control control = activeControl; control != null; control = control.Parent) {
                        if (control.Enabled) {
                            UICommandBindingCollection commandBindings;
                            if (m_commandBindings.TryGetValue(control, out commandBindings)) {
                                if (UpdateBindingCommands(commandBindings, cmd, cmdUpdater, ref eventArgs)) {
                                    isUpdated = true;
                                    break;
                                }
                            }

                            IUICommandListener controlCommandListener = control as IUICommandListener;
                            if (controlCommandListener != null) {
                                if (controlCommandListener.UpdateCommand(cmd, cmdUpdater)) {
                                    isUpdated = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!isUpdated && container != null && m_containerCommandBindings.Count > 0) {
                    foreach (KeyValuePair<Control, UICommandBindingCollection> kp in m_containerCommandBindings) {
                        UICommandBindingCollection bindings = kp.Value;
                        Control boundControl = kp.Key;
                        if (bindings.Count > 0 && boundControl.Visible) {
                            if (IsDescendant(boundControl, container)) {
                                if (UpdateBindingCommands(kp.Value, cmd, cmdUpdater, ref eventArgs)) {
                                    isUpdated = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!isUpdated) {
                    isUpdated = UpdateBindingCommands(m_topLevelBindings, cmd, cmdUpdater, ref eventArgs);
                }

                // These built-in rules change cmdUpdater directly but leave isUpdated false.
                if (!isUpdated) {
                    // If no command listener has handled the command, then try automatic command propagation for specific commands.
                    if (activeControl != null && activeControl.Enabled) {
                        // Copy, cut and delete call enable() for any enabled active control. Paste
                        // on a RichTextBox sets Enabled directly instead. Undo and redo set
                        // Enabled from whether the message sent to the control returns non-zero.
                        if (ReferenceEquals(cmd, UICommand.COPY)) {
                            // Copy enabled if control has focus
                            cmdUpdater.enable();
                        } else if (ReferenceEquals(cmd, UICommand.CUT)) {
                            // Cut enabled if control has focus
                            cmdUpdater.enable();
                        } else if (ReferenceEquals(cmd, UICommand.PASTE)) {
                            // Paste always enabled if rich text box
                            if (activeControl is RichTextBox) {
                                cmdUpdater.Enabled = true;
                            } else {
                                cmdUpdater.enable();
                            }
                        } else if (ReferenceEquals(cmd, UICommand.DELETE)) {
                            cmdUpdater.enable();
                        } else if (ReferenceEquals(cmd, UICommand.REDO)) {
                            cmdUpdater.Enabled = UnsafeNativeMethods.SendMessage(activeControl.Handle, 0x455, 0, 0) != IntPtr.Zero; // EM_CANREDO
                        } else if (ReferenceEquals(cmd, UICommand.UNDO)) {
                            cmdUpdater.Enabled = (UnsafeNativeMethods.SendMessage(activeControl.Handle, 0x0c6, 0, 0) != IntPtr.Zero); // EM_CANUNDO
                        }
                    }
                }
            }

            cmdUpdater.IsUpdated = isUpdated;
            return cmdUpdater;
        }

        /// <summary>
        /// Same highest-index-first search as InvokeBindingCommands, with a null sender and one
        /// UpdateUICommandEventArgs shared across the whole UpdateCommand call.
        /// </summary>
        static bool UpdateBindingCommands(UICommandBindingCollection commandBindings, UICommand cmd, CommandUpdater cmdUpdater, ref UpdateUICommandEventArgs eventArgs) {
            for (int i = commandBindings.Count - 1; i >= 0; i--) {
                UICommandBinding cmdBinding = commandBindings[i];
                if (ReferenceEquals(cmdBinding.Command, cmd)) {
                    if (eventArgs == null) {
                        eventArgs = new UpdateUICommandEventArgs(cmd, cmdUpdater);
                    }
                    cmdBinding.InvokeUpdateCommand(null, eventArgs);
                    if (eventArgs.Handled) {
                        return true;
                    }
                }
            }
            return false;
        }

        public static CommandUpdater UpdateCommand(UICommand cmd, Control container, Control activeControl) {
            return UpdateCommand(cmd, container, activeControl, null);
        }

        /// <summary>
        /// With no subscribers nothing happens.
        /// </summary>
        public static void UpdateCommands() {
            if (UpdateCommandsRequested != null) {
                UpdateCommandsRequested(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds one CommandData for each id in the string array stored under "CommandIds",
        /// keeping that array's order. For an id Open it reads Open.Text, Open.HasToolTip,
        /// Open.Description, Open.SmallImage, Open.LargeImage and Open.DefaultCommand, plus
        /// Open.ToolTip only when HasToolTip is true. HasToolTip must hold a bool, because it is
        /// unboxed directly.
        /// </summary>
        public static CommandData[] ReadCommandDatas(ResourceManager rm) {
            string[] cmdIds = (string[])rm.GetObject("CommandIds");
            CommandData[] cds = new CommandData[cmdIds.Length];
            for (int i = 0; i < cmdIds.Length; i++) {
                string cmdId = cmdIds[i];
                string text = rm.GetString(cmdId + ".Text");

                string toolTip = null;
                if ((bool)rm.GetObject(cmdId + ".HasToolTip")) {
                    toolTip = rm.GetString(cmdId + ".ToolTip");
                }

                string description = rm.GetString(cmdId + ".Description");

                Bitmap smallImage = (Bitmap)rm.GetObject(cmdId + ".SmallImage");
                Bitmap largeImage = (Bitmap)rm.GetObject(cmdId + ".LargeImage");

                // DefaultCommand is optional: a missing resource or a value that is not a bool
                // leaves it false.
                bool defaultCommand = false;
                try {
                    object tmp = rm.GetObject(cmdId + ".DefaultCommand");
                    if (tmp is bool) {
                        defaultCommand = (bool)tmp;
                    }
                } catch (MissingManifestResourceException) {
                    // No DefaultCommand property, not so important
                }

                CommandData cd = new CommandData(
                    cmdId,
                    text,
                    toolTip,
                    description,
                    smallImage,
                    largeImage,
                    defaultCommand);
                cds[i] = cd;
            }
            return cds;
        }

        /// <summary>
        /// ResourceManager(Type) looks for the resources named after the type's full name in the
        /// type's assembly.
        /// </summary>
        public static CommandData[] ReadCommandDatas(Type type) {
            ResourceManager rm = new ResourceManager(type);
            return ReadCommandDatas(rm);
        }

        /// <summary>
        /// Reads the same key layout as ReadCommandDatas from a .resx reader. Every entry is first
        /// copied into a Hashtable so keys can be looked up by name, and a missing text or image
        /// key then reads as null.
        /// </summary>
        public static CommandData[] ReadResXCommandDatas(System.Resources.ResXResourceReader reader) {
            Hashtable resources = new Hashtable();
            foreach (DictionaryEntry resource in reader) {
                resources[resource.Key] = resource.Value;
            }

            string[] cmdIds = (string[])resources["CommandIds"];
            CommandData[] cds = new CommandData[cmdIds.Length];
            for (int i = 0; i < cmdIds.Length; i++) {
                string cmdId = cmdIds[i];
                string text = (string)resources[cmdId + ".Text"];

                string toolTip = null;
                if ((bool)resources[cmdId + ".HasToolTip"]) {
                    toolTip = (string)resources[cmdId + ".ToolTip"];
                }

                string description = (string)resources[cmdId + ".Description"];

                Bitmap smallImage = (Bitmap)resources[cmdId + ".SmallImage"];
                Bitmap largeImage = (Bitmap)resources[cmdId + ".LargeImage"];

                bool defaultCommand = false;
                // Checked with Contains because unboxing the null of a missing entry would throw.
                if (resources.Contains(cmdId + ".DefaultCommand")) {
                    defaultCommand = (bool)resources[cmdId + ".DefaultCommand"];
                }

                CommandData cd = new CommandData(
                    cmdId,
                    text,
                    toolTip,
                    description,
                    smallImage,
                    largeImage,
                    defaultCommand);
                cds[i] = cd;
            }

            return cds;
        }

        /// <summary>
        /// The reader is disposed when the method returns, after all entries have been read.
        /// </summary>
        public static CommandData[] ReadResXCommandDatas(string fileName) {
            using (System.Resources.ResXResourceReader reader = new System.Resources.ResXResourceReader(fileName)) {
                return UICommandManager.ReadResXCommandDatas(reader);
            }
        }

        /// <summary>
        /// Writes the layout the Read methods expect: the id array under "CommandIds" first, then
        /// each command's keys. HasToolTip records whether a tooltip exists, and ToolTip is written
        /// only in that case, matching how the readers skip it. DefaultCommand is always written.
        /// </summary>
        public static void WriteResXCommandDatas(System.Resources.ResXResourceWriter writer, CommandData[] commandDatas) {
            string[] cmdIds = new string[commandDatas.Length];
            for (int i = 0; i < cmdIds.Length; i++) {
                cmdIds[i] = commandDatas[i].getCommandId();
            }
            writer.AddResource("CommandIds", cmdIds);

            for (int i = 0; i < commandDatas.Length; i++) {
                CommandData cmdData = commandDatas[i];
                string cmdId = cmdData.getCommandId();
                writer.AddResource(cmdId + ".Text", cmdData.getText());
                writer.AddResource(cmdId + ".HasToolTip", cmdData.ToolTipText != null);
                if (cmdData.ToolTipText != null) {
                    writer.AddResource(cmdId + ".ToolTip", cmdData.ToolTipText);
                }

                writer.AddResource(cmdId + ".Description", cmdData.getDescription());
                writer.AddResource(cmdId + ".SmallImage", cmdData.getSmallImage());
                writer.AddResource(cmdId + ".LargeImage", cmdData.getLargeImage());
                writer.AddResource(cmdId + ".DefaultCommand", cmdData.getDefaultCommand());
            }
        }

        /// <summary>
        /// A ResXResourceWriter produces its output when disposed, which happens at the end of this
        /// using block.
        /// </summary>
        public static void WriteResXCommandDatas(string fileName, CommandData[] commandDatas) {
            using (System.Resources.ResXResourceWriter writer = new System.Resources.ResXResourceWriter(fileName)) {
                WriteResXCommandDatas(writer, commandDatas);
            }
        }

        /// <summary>
        /// Registers the command data from the class's resources, then forces the class's static
        /// initialization. The data is stored before any field is touched, so it is already in
        /// idToCmdData when the class initializes. Data for an id already present is overwritten. A
        /// class with no public static fields is not initialized here.
        /// </summary>
        public static void AddCommandClass(Type commandClass) {
            if (addedCommandClasses.Contains(commandClass)) {
                // Already added
                return;
            }

            addedCommandClasses.Add(commandClass);

            CommandData[] datas = UICommandManager.ReadCommandDatas(commandClass);
            for (int i = 0; i < datas.Length; i++) {
                idToCmdData[datas[i].getCommandId()] = datas[i];
            }

            // Force the static constructor to initialize the commands
            FieldInfo[] fieldInfos = commandClass.GetFields(BindingFlags.Static | BindingFlags.Public);
            if (fieldInfos.Length > 0) {
                fieldInfos[0].GetValue(null);
            }
        }

        /// <summary>
        /// Registers a command and its data only where the id is still free, so it never replaces
        /// earlier entries, whereas AddCommandClass overwrites data. A new CommandEntry made here
        /// takes the next number from the shared counter.
        /// </summary>
        public static void AddDefaultCommandData(CommandData cmdData) {
            UICommand cmd = cmdData.getCommand();
            if (!m_idToCmd.ContainsKey(cmd.Id)) {
                m_idToCmd[cmd.Id] = new CommandEntry(cmd);
            }

            if (!idToCmdData.Contains(cmd.Id)) {
                idToCmdData[cmd.Id] = cmdData;
            }
        }

        /// <summary>
        /// Returns null when the id is unknown, or when the command registered under it is not a
        /// CommandSet.
        /// </summary>
        public static CommandSet GetCommandSet(string cmdSetId) {
            CommandEntry entry;
            if (m_idToCmd.TryGetValue(cmdSetId, out entry)) {
                return entry.m_command as CommandSet;
            }
            return null;
        }

        /// <summary>
        /// Hashtable lookup: an unknown id yields null, and a null id throws ArgumentNullException.
        /// </summary>
        public static CommandData GetCommandData(string cmdId) {
            return (CommandData)idToCmdData[cmdId];
        }

        public static CommandData GetCommandData(UICommand cmd) {
            return (CommandData)idToCmdData[cmd.Id];
        }


        /// <summary>
        /// Returns null for a command whose Id is null or empty, instead of looking it up.
        /// </summary>
        public static CommandData getCommandData(UICommand cmd) {
            if (!string.IsNullOrEmpty(cmd.Id)) {
                return (CommandData)idToCmdData[cmd.Id];
            }

            return null;
        }

        /// <summary>
        /// Looks up registered commands only and returns null for unknown ids, including "-", which
        /// has data but no command.
        /// </summary>
        public static UICommand getCommand(string cmdId) {
            CommandEntry entry;
            if (m_idToCmd.TryGetValue(cmdId, out entry)) {
                return entry.m_command;
            }
            return null;
        }


        private class ItemData {
            internal CommandState cmdState;
            internal IUICommandListener listener;

            internal ItemData(CommandState cmdState, IUICommandListener listener) {
                this.cmdState = cmdState;
                this.listener = listener;
            }

            internal ItemData(CommandState cmdState) {
                this.cmdState = cmdState;
            }
        }

        /// <summary>
        /// Links a listener to a document control. The control's visibility and its place in the
        /// container decide whether the listener is consulted.
        /// </summary>
        private class DocCommandListener {
            private IUICommandListener listener;
            private Control documentChild;

            internal DocCommandListener(IUICommandListener listener, Control documentChild) {
                this.listener = listener;
                this.documentChild = documentChild;
            }

            internal IUICommandListener CommandListener {
                get {
                    return listener;
                }
            }

            internal Control DocumentChild {
                get {
                    return documentChild;
                }
            }
        }

        /// <summary>
        /// documentControls records which controls already carry the Disposed handler, so a control
        /// with several listeners is hooked only once.
        /// </summary>
        private static void TrackDisposed(Control documentControl) {
            if (!documentControls.Contains(documentControl)) {
                documentControl.Disposed += documentControl_Disposed;
                documentControls.Add(documentControl);
            }
        }

        /// <summary>
        /// Unhooks the Disposed handler only when no listener remains for the control.
        /// </summary>
        private static void UpdateDisposed(Control documentControl) {
            if (documentControls.Contains(documentControl)) {
                // Make sure that document listener is still there
                for (int i = 0; i < docCommandListeners.Count; i++) {
                    DocCommandListener listenerEntry = (DocCommandListener)docCommandListeners[i];
                    if (listenerEntry.DocumentChild == documentControl) {
                        // Yep it's there ok
                        return;
                    }
                }
                documentControls.Remove(documentControl);
                documentControl.Disposed -= documentControl_Disposed;
            }
        }

        /// <summary>
        /// Drops every listener tied to the disposed control, scanning backwards so RemoveAt does
        /// not shift entries not yet visited. It then forgets the control and unhooks it.
        /// </summary>
        private static void documentControl_Disposed(object source, System.EventArgs e) {
            Control winControl = (Control)source;
            int i = docCommandListeners.Count;
            while (--i >= 0) {
                DocCommandListener listenerEntry = (DocCommandListener)docCommandListeners[i];
                if (listenerEntry.DocumentChild == winControl) {
                    docCommandListeners.RemoveAt(i);
                }
            }
            documentControls.Remove(winControl);
            winControl.Disposed -= documentControl_Disposed;
        }


        /// <summary>
        /// Document listeners in registration order, read on every dispatch and every update.
        /// </summary>
        private static ArrayList docCommandListeners = new ArrayList();
        private static ArrayList documentControls = new ArrayList();

        /// <summary>
        /// Duplicate pairs are kept and each one is called. RemoveDocCommandListener removes all
        /// copies of a pair together.
        /// </summary>
        public static void AddDocCommandListener(Control documentChild, IUICommandListener listener) {
            DocCommandListener listenerEntry = new DocCommandListener(listener, documentChild);
            docCommandListeners.Add(listenerEntry);

            TrackDisposed(documentChild);
        }

        public static void RemoveDocCommandListener(Control documentChild, IUICommandListener listener) {
            int i = docCommandListeners.Count;
            while (--i >= 0) {
                DocCommandListener listenerEntry = (DocCommandListener)docCommandListeners[i];
                if (listenerEntry.DocumentChild == documentChild && listenerEntry.CommandListener == listener) {
                    docCommandListeners.RemoveAt(i);
                }
            }

            UpdateDisposed(documentChild);
        }

        public static bool ProcessCmdKey(ref Message msg, Keys key) {
            return false;
        }


        /// <summary>
        /// Returns the registered command for the id, or a new UICommand built from the id when
        /// none is registered.
        /// </summary>
        public static UICommand AddCommand(string cmdId) {
            CommandEntry entry;
            UICommand cmd;

            if (m_idToCmd.TryGetValue(cmdId, out entry)) {
                cmd = entry.m_command;
            } else {
                cmd = new UICommand(cmdId);
            }

            return cmd;
        }

        #region Context Menu implementation

        /// <summary>
        /// Holds one control at a time: BeginShowContextMenu replaces it, and EndShowContextMenu
        /// clears it without checking which owner began.
        /// </summary>
        private static Control s_activeContextMenuControl;

        /// <summary>
        /// True when owner is the active context-menu control or lies inside it, found by walking
        /// up owner's parents. False when either one is null.
        /// </summary>
        public static bool IsContextMenuActive(Control owner) {
            if (s_activeContextMenuControl!=null && owner!=null) {
                for (Control c=owner;c!=null;c=c.Parent) {
                    if (c==s_activeContextMenuControl) {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void BeginShowContextMenu(Control owner) {
            s_activeContextMenuControl = owner;
        }

        internal static void EndShowContextMenu() {
            s_activeContextMenuControl = null;
        }


        #endregion


        /// <summary>
        /// Each thread sees its own value, starting false.
        /// </summary>
        [ThreadStatic]
        static bool s_useLargeIcons = false;
        public static bool UseLargeIcons {
            get {
                return s_useLargeIcons;
            }
            set {
                if (s_useLargeIcons != value) {
                    s_useLargeIcons = value;
                }
            }
        }


        const int HAS_TOOLTIP = 1;
        const int HAS_DESCRIPTION = 2;
        const int HAS_SMALL_IMAGE = 4;
        const int HAS_LARGE_IMAGE = 8;

        private static ContainerControl activeForm;
        public static ContainerControl ActiveForm {
            get {
                return activeForm;
            }
            set {
                activeForm = value;
            }
        }

        struct BarPosition {
            internal int DockLine;
            internal int DockOffset;
            internal BarPosition(int dockLine, int dockOffset) {
                this.DockLine = dockLine;
                this.DockOffset = dockOffset;
            }
        }

        class BarInfo {
            internal DevExpress.XtraBars.Bar Bar;
            internal int InitialWidth;
            internal BarInfo(DevExpress.XtraBars.Bar bar, int initialWidth) {
                Bar = bar;
                InitialWidth = initialWidth;
            }
        }
    }

}
