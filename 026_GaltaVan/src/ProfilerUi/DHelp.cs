/*
 * Two helpers for a profiler list UI. CultureHelper switches the current thread to a copy of the
 * invariant culture once, and it reports which culture to use for formatting. CommandListView is a
 * ListView that keeps a list of commands and rebuilds its context menu from that list whenever the
 * list changes after the control's handle exists. It enables or runs those commands, first
 * offering each request to subscribers through events. Its copy action puts every item on the
 * clipboard as tab-separated rows, with numeric cells normalised by FormatNumberText.
 */
using System;
using System.Globalization;
using System.Threading;

namespace ProfilerUi {
	/// <summary>
	/// Contains calls to switch the application to invariant culture settings.
	/// </summary>
	public sealed class CultureHelper {
		static CultureInfo invariantCulture;
		static CultureInfo originalCulture;

		private CultureHelper() { }
		/// <summary>
		/// Only the first call has any effect. It records the culture in use before switching, and
		/// it changes only the thread's CurrentCulture, not its UI culture.
		/// </summary>
		public static void Initialize() {
			if(invariantCulture == null) {
				invariantCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
				originalCulture = CultureInfo.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = invariantCulture;
			}
		}


		/// <summary>
		/// Returns the current culture info.
		/// </summary>
		public static CultureInfo FormatCulture {
			get { 
				// Before Initialize runs, this falls back to the thread's own current culture.
				if(invariantCulture == null) {
					return CultureInfo.CurrentCulture;
				}
				else {
					return invariantCulture;  
				}
			}
		}

		/// <summary>
		/// Returns the current ui culture info.
		/// </summary>
		public static CultureInfo UICulture {
			get { 
				if(invariantCulture == null) {
					return CultureInfo.CurrentUICulture;
				}
				else {
					return invariantCulture;  
				}
			}
		}

		/// <summary>
		/// Returns the original culture info.
		/// </summary>
		public static CultureInfo OriginalCulture {
			// This stays null until Initialize has run.
			get { return originalCulture; }
		}
	}

	internal sealed class CommandListView : System.Windows.Forms.ListView, GaltaVan.UI.IUICommandListener
	{
		public event GaltaVan.UI.ProcessUICommandEventHandler ProcessCommandRequested;
		public event GaltaVan.UI.UpdateUICommandEventHandler UpdateCommandRequested;

		const int LVM_FIRST = 0x1000;
		const int LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1036;
		const int LVS_EX_LABELTIP = 0x4000;
		const int LVS_EX_INFOTIP = 0x0400;

		System.Collections.ArrayList commands = new System.Collections.ArrayList();
		/// <summary>
		/// The current command is always held in the commands list as well, so it appears in the
		/// context menu and runs on item activation.
		/// </summary>
		GaltaVan.UI.UICommand currentCommand = ProfilerCommands.ShowDetailsCommand;

		public CommandListView()
		{
			commands.Add(GaltaVan.UI.UICommand.COPY);
			commands.Add(currentCommand);
		}

		public GaltaVan.UI.UICommand CurrentCommand {
			get { return currentCommand; }
			set {
				// Only a different instance, compared by reference, causes a change. Assigning
				// null removes the command from the menu and disables activation.
				if ((object)currentCommand != (object)value) {
					if ((object)currentCommand != null) {
						commands.Remove(currentCommand);
					}
					currentCommand = value;
					if ((object)currentCommand != null) {
						commands.Add(currentCommand);
					}
					UpdateContextMenu();
				}
			}
		}

		public void AddCommand(GaltaVan.UI.UICommand command) {
			commands.Add(command);
			UpdateContextMenu();
		}

		public void RemoveCommand(GaltaVan.UI.UICommand command) {
			commands.Remove(command);
			UpdateContextMenu();
		}

		private void UpdateContextMenu() {
			// If the handle does not exist yet, the menu is left for OnHandleCreated to build, so
			// earlier list changes are not lost.
			if (!IsHandleCreated) {
				return;
			}

			// The old menu is disposed before it is replaced, so menus do not pile up.
			if (ContextMenu != null) {
				ContextMenu.Dispose();
				ContextMenu = null;
			}

			// Menu entries follow list order: COPY first, then the others in the order they were
			// added. A newly set current command goes to the end.
			GaltaVan.UI.CommandData[] commandData = new GaltaVan.UI.CommandData[commands.Count];
			for (int index = 0; index < commandData.Length; index++) {
				commandData[index] = GaltaVan.UI.UICommandManager.getCommandData((GaltaVan.UI.UICommand)commands[index]);
			}
			ContextMenu = CommandContextMenu.Create(this, commandData, this);
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			UpdateContextMenu();
			const int style = LVS_EX_LABELTIP | LVS_EX_INFOTIP;
			// The same value is passed as the mask and as the style, so only the label-tip and
			// info-tip bits are set.
			GaltaVan.WinInterop.User.UnsafeNativeMethods.SendMessage(Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, style, style);	
		}

		protected override void OnItemActivate(EventArgs e) {
			base.OnItemActivate(e);
			if ((object)currentCommand != null) {
				GaltaVan.UI.UICommandManager.InvokeCommand(currentCommand, null, null, this);
			}
		}

		/// <summary>
		/// Group separators are stripped and numbers are reformatted. For example, under the
		/// invariant culture "1,234.50" becomes "1234.50" with two decimals, which parses and
		/// prints back with "f2" as "1234.50". "abc" stops at 'a' and is returned as it was.
		/// </summary>
		private static string FormatNumberText(string text) {
			if (text.Length > 0) {
				string decimalSeparator = CultureHelper.FormatCulture.NumberFormat.NumberDecimalSeparator;
				string groupSeparator = CultureHelper.FormatCulture.NumberFormat.NumberGroupSeparator;
				bool isNumber = true;
				bool hasDecimals = false;
				int decimalCount = 0;

				for (int index = 0; index < text.Length; index++) {
					char ch = text[index];
					// A sign is accepted only as the first character.
					if (ch == '-' || ch == '+') {
						if (index > 0) {
							isNumber = false;
							break;
						}
					}
					else if (char.IsDigit(ch)) {
						if (hasDecimals) {
							decimalCount++;
						}
					}
					else {
						// Separators longer than one character are matched by substring, and the
						// index skips past them.
						if ((decimalSeparator[0] == ch) &&
							(decimalSeparator.Length <= 1 || text.Length >= index + decimalSeparator.Length && text.Substring(index, decimalSeparator.Length) == decimalSeparator)) {
							if (hasDecimals) {
								isNumber = false;
								break;
							}
							hasDecimals = true;
							index += decimalSeparator.Length - 1;
						}
						else if (groupSeparator.Length > 0 && (groupSeparator[0] == ch) &&
							(groupSeparator.Length <= 1 || text.Length >= index + groupSeparator.Length && text.Substring(index, groupSeparator.Length) == groupSeparator)) {
							text = text.Remove(index, groupSeparator.Length);
							// Stepping back makes the loop's increment land on the character that
							// moved into the removed position.
							index--;
						}
						else {
							isNumber = false;
							break;
						}
					}
				}

				if (isNumber) {
					try {
						if (hasDecimals) {
							text = double.Parse(text, CultureHelper.FormatCulture).ToString("f" + decimalCount);
						}
						else {
							text = long.Parse(text, CultureHelper.FormatCulture).ToString();
						}
					}
					catch (Exception ex) {
                            if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex)) {
                                throw;
                            }
						// Intentionally fail silently.
					}
				}
			}

			return text;
		}

		private void CopyItems(bool selectedOnly) {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();

			System.Collections.ICollection items = selectedOnly ? (System.Collections.ICollection)SelectedItems : Items;
			foreach (System.Windows.Forms.ListViewItem item in items) {
				// A newline goes between rows only, so there is no trailing newline.
				if (builder.Length > 0) {
					builder.Append(Environment.NewLine);
				}

				bool first = true;
				foreach (System.Windows.Forms.ListViewItem.ListViewSubItem subItem in item.SubItems) {
					if (!first) {
						builder.Append("\t");
					}
					first = false;
					string text = subItem.Text;
					text = FormatNumberText(text);
					builder.Append(text);
				}
			}

			GaltaVan.UI.ClipboardHelper.SetDataObject(builder.ToString(), true);
		}

		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
			// The context menu is not disposed by the base class, so it is disposed here.
			if(disposing && ContextMenu != null) {
				ContextMenu.Dispose();
				ContextMenu = null;
			}
		}

		public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
		{
			// Subscribers get the first chance. If one sets Handled, the built-in handling below
			// is skipped.
			if(UpdateCommandRequested != null) {
				GaltaVan.UI.UpdateUICommandEventArgs args = new GaltaVan.UI.UpdateUICommandEventArgs(command, updater);
				UpdateCommandRequested(this, args);
				if(args.Handled) {
					return true;
				}
			}

			if ((object)command == (object)GaltaVan.UI.UICommand.COPY) {
				updater.Enabled = Items.Count > 0;
				return true;
			}
			else if ((object)command == (object)ProfilerCommands.CopyAllCommand) {
				// CopyAllCommand is always reported as disabled by this control.
				updater.Enabled = false;
				return true;
			}
			else if ((object)command == (object)currentCommand) {
				// The current command is enabled only when exactly one item is selected.
				updater.Enabled = SelectedItems.Count == 1;
				return true;
			}
			else {
				// Returning false tells the caller this control does not handle the command.
				return false;
			}
		}

		public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
		{
			if(ProcessCommandRequested != null) {
				GaltaVan.UI.ProcessUICommandEventArgs args = new GaltaVan.UI.ProcessUICommandEventArgs(command, state);
				ProcessCommandRequested(this, args);
				if(args.Handled) {
					return true;
				}
			}

			if ((object)command == (object)GaltaVan.UI.UICommand.COPY) {
				// COPY copies all items, not only the selected ones.
				CopyItems(false);
				return true;
			}
			else {
				return false;
			}
		}
	}

}
