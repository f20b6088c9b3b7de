/*
 * Keeps process-wide registries of commands and their display data, plus helpers for WinForms
 * focus and context-menu state. m_idToCmd maps ids to CommandEntry wrappers. It is filled when
 * UICommand constructors call addCommand (which includes commands that AddCommand creates) and by
 * AddDefaultCommandData. idToCmdData maps ids to CommandData and is filled only by
 * AddDefaultCommandData and the static constructor. Lookups return null for unknown ids.
 * MergeCommandDatas interleaves two entry lists by their commands' MergeOrder.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows.Forms;

using System.Drawing.Design;

namespace GaltaVan.UI
{
	/// <summary>
	/// General command management facility.
	/// 
	/// This class manages commands and their associated command data.
	/// 
	/// Uses a UICommand as a unique identifier for a command.
	/// </summary>
	public static class UICommandManager
	{
		static Dictionary<string, CommandEntry> m_idToCmd = new Dictionary<string, CommandEntry>();
		static Hashtable idToCmdData = new Hashtable();

		static ArrayList addedCommandClasses = new ArrayList();

		static ArrayList docCommandListeners = new ArrayList();
		/// <summary>
		/// List of all document controls, whose commands are managed by the UICommandManager.
		/// </summary>
		static ArrayList documentControls = new ArrayList();

		/// <summary>
		/// Each thread sees its own value, which starts as false, so setting it on one thread does
		/// not affect the others.
		/// </summary>
		[ThreadStatic]
		private static bool s_useLargeIcons;

		private const int HAS_TOOLTIP = 1;
		private const int HAS_DESCRIPTION = 2;
		private const int HAS_SMALL_IMAGE = 4;
		private const int HAS_LARGE_IMAGE = 8;

		static UICommandManager()
		{
			// Add the invalid command to the hash table.
			CommandData dummyCmdData = new CommandData("-", "-", null, null, null, null);
			// Only data is stored here. No UICommand is registered for "-", so calling getCommand
			// on this entry creates one through AddCommand on first use.
			idToCmdData["-"] = dummyCmdData;
		}

		public static bool UseLargeIcons
		{
			get { return s_useLargeIcons; }
			set
			{
				if (s_useLargeIcons != value)
				{
					s_useLargeIcons = value;
				}
			}
		}

		#region UI related methods

		/// <summary>
		/// With both lists in ascending MergeOrder, each cd2 entry is placed before the first cd1
		/// entry with a higher order, and a cd2 entry with the same order as a cd1 entry goes after
		/// it. getCommand may create commands as a side effect.
		/// </summary>
		private static CommandData[] MergeCommandDatas(CommandData[] cd1, CommandData[] cd2)
		{
			// When one side is empty, the other array itself is returned, not a copy.
			if (cd2.Length == 0)
				return cd1;
			if (cd1.Length == 0)
				return cd2;

			ArrayList mergeArray = new ArrayList();

			int prevVal = Int32.MinValue;
			int curVal = Int32.MinValue;

			for (int i = 0; i < cd1.Length; i++)
			{
				curVal = cd1[i].getCommand().MergeOrder;

				for (int j = 0; j < cd2.Length; j++)
				{
					int val = cd2[j].getCommand().MergeOrder;
					if (val < curVal && val > prevVal)
					{
						mergeArray.Add(cd2[j]);
					}
					else if (val != curVal && val == prevVal)
					{
						mergeArray.Add(cd2[j]);
					}
				}
				prevVal = curVal;
				mergeArray.Add(cd1[i]);
			}

			// cd2 entries at or above the last cd1 order go at the end. Example: cd1 orders 10, 20
			// and cd2 orders 5, 15, 25 give 5, 10, 15, 20, 25, and a cd2 entry of order 10 lands
			// right after the cd1 entry of order 10.
			for (int i = 0; i < cd2.Length; i++)
			{
				if (cd2[i].getCommand().MergeOrder >= prevVal)
					mergeArray.Add(cd2[i]);
			}

			CommandData[] all = new CommandData[mergeArray.Count];
			mergeArray.CopyTo(all);
			return all;
		}

		public static StaticCommandSet MergeCommandSets(StaticCommandSet cs1, StaticCommandSet cs2)
		{
			// The merged set has a null id, so it is not registered in the command table.
			return new StaticCommandSet(MergeCommandDatas(cs1.GetEntries(), cs2.GetEntries()));
		}
		#endregion

		#region UICommand factories

		sealed class CommandEntry
		{
			/// <summary>
			/// Numeric ids start at 10001 and rise with every entry created, across all commands.
			/// </summary>
			static int s_lastId = 10000;

			internal UICommand m_command;
			internal CommandEntry(UICommand command)
			{
				m_command = command;
				m_id = ++s_lastId;
				m_imageIndex = -1;
			}

			internal int m_id;
			internal int m_imageIndex;
		}

		internal static void addCommand(UICommand entry)
		{
			if (entry.Id != null)
			{
				// A duplicate id throws, while a null id is skipped without registering anything.
				if (m_idToCmd.ContainsKey(entry.Id))
					throw new InvalidOperationException("A command with id " + entry.Id + " has already been added");
				CreateCommandEntry(entry);
			}
		}

		private static CommandEntry CreateCommandEntry(UICommand cmd)
		{
			CommandEntry cmdEntry;
			if (!m_idToCmd.TryGetValue(cmd.Id, out cmdEntry))
			{
				// Create a new entry
				cmdEntry = new CommandEntry(cmd);
				m_idToCmd[cmd.Id] = cmdEntry;
			}
			return cmdEntry;
		}

		#endregion

		#region Control hierarchy and border commands

		private static ContainerControl activeForm;
		public static ContainerControl ActiveForm
		{
			get { return activeForm; }
			set { activeForm = value; }
		}

		public static Control FindActiveControl(Control containerControl)
		{
			Control control = containerControl;
			// Follows ActiveControl downward and stops at the innermost control, or at the given
			// control when nothing inside it is active.
			while (control is IContainerControl)
			{
				Control control2 = ((IContainerControl) control).ActiveControl;
				if (control2 == null)
					break;
				control = control2;
			}
			return control;
		}

		/// <summary>
		/// Also returns true when child and parent are the same control.
		/// </summary>
		private static bool IsDescendant(Control child, Control parent)
		{
			if (parent == null)
				return false;
			while (child != null)
			{
				if (child == parent)
					return true;
				child = child.Parent;
			}
			return false;
		}
		#endregion

		#region Public Commands & Methods

		public static void AddDefaultCommandData(CommandData cmdData)
		{
			UICommand c = cmdData.getCommand();
				
			// The first registration wins: an existing entry or existing data for the id is kept,
			// and a later call does not replace it.
			if (!m_idToCmd.ContainsKey(c.Id))
				m_idToCmd[c.Id] = new CommandEntry(c);
			if (!idToCmdData.Contains(c.Id))
				idToCmdData[c.Id] = cmdData;
		}

		public static CommandSet GetCommandSet(string cmdSetId)
		{
			CommandEntry cmdEntry;

			if (m_idToCmd.TryGetValue(cmdSetId, out cmdEntry))
			{
				return cmdEntry.m_command as CommandSet;
			}
			return null;
		}

		public static CommandData GetCommandData(string cmdId)
		{
			// Hashtable gives null for an unknown id, so this returns null rather than throwing,
			// but a null id throws ArgumentNullException.
			return idToCmdData[cmdId] as CommandData;
		}

		public static CommandData GetCommandData(UICommand cmd)
		{
			return idToCmdData[cmd.Id] as CommandData;
		}

		#endregion

		public static CommandData getCommandData(UICommand cmd)
		{
			// Unlike GetCommandData(UICommand), this returns null for a null or empty Id instead
			// of passing it to the Hashtable.
			if (!String.IsNullOrEmpty(cmd.Id))
				return idToCmdData[cmd.Id] as CommandData;
			else
				return null;
		}

		#region Command Emulation
		public static UICommand getCommand(string cmdId)
		{
			CommandEntry cmdEntry;
			if (m_idToCmd.TryGetValue(cmdId, out cmdEntry))
			{
				return cmdEntry.m_command;
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Always returns false, so no key is handled here.
		/// </summary>
		public static bool ProcessCmdKey(ref Message msg, Keys key)
		{
			return false;
		}

		public static UICommand AddCommand(string cmdId)
		{
			CommandEntry cmdEntry;
			UICommand cmd;
			// Returns the registered command for a known id. Otherwise it constructs a new one,
			// whose constructor registers it, so repeated calls with the same id return the same
			// object.
			if (m_idToCmd.TryGetValue(cmdId, out cmdEntry))
			{
				cmd = cmdEntry.m_command;
			}
			else
			{
				cmd = new UICommand(cmdId);
			}
			
			return cmd;
		}

		static Control s_activeContextMenuControl;

		public static bool IsContextMenuActive(Control owner)
		{
			if (s_activeContextMenuControl != null && owner != null)
			{
				// Walks up through Parent and returns true if the control passed to
				// BeginShowContextMenu is owner or one of its ancestors.
				for (var ctl = owner; ctl != null; ctl = ctl.Parent)
				{
					if (ctl == s_activeContextMenuControl)
						return true;
				}
			}
			return false;
		}

		internal static void BeginShowContextMenu(Control owner)
		{
			// Only one owner is tracked: a second call replaces the first, and EndShowContextMenu
			// clears it whatever the owner was.
			s_activeContextMenuControl = owner;
		}

		internal static void EndShowContextMenu()
		{
			s_activeContextMenuControl = null;
		}
	}
}
