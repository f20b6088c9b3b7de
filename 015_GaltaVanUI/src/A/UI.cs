/*
 * Provides the command model for a WinForms UI, plus small clipboard and geometry helpers.
 * CommandData holds a command's default text, tooltip, description, images and default flag. It
 * resolves its UICommand through UICommandManager either when it is built or the first time
 * getCommand is called. Update code fills in a CommandUpdater, and CommandState.init then takes
 * each non-null updater value, falling back to the CommandData default otherwise; the Items
 * variants add an item list and a selected item to that flow. StaticCommandSet gathers CommandData
 * entries into a growing array, looking up registered commands by id, while PointD, RectangleUtil
 * and RectangleD supply point and rectangle arithmetic.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
namespace A
{
	/// <summary>
	/// Attribute taking a single string argument; the constructor discards the argument and stores
	/// nothing.
	/// </summary>
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
 }

namespace GaltaVan.UI
{
	#region ClipboardHelper

	/// <summary>
	/// Wraps Clipboard.SetDataObject so that a non-fatal failure is logged and shown to the user as
	/// a warning box instead of propagating to the caller.
	/// </summary>
	public class ClipboardHelper
	{
		/// <summary>
		/// One logger shared by every call, used here only for the warning written when a copy
		/// fails.
		/// </summary>
		private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ClipBoardHelper");
		/// <summary>
		/// copy is passed straight to Clipboard.SetDataObject; true asks WinForms to keep the data
		/// on the clipboard after the application exits.
		/// </summary>
		public static void SetDataObject(Object data, bool copy)
		{
			try
			{
				Clipboard.SetDataObject(data, copy);
			}
			catch (Exception e)
			{
				// Exceptions that ExceptionManager classes as fatal are rethrown with their
				// original stack. Every other exception is swallowed after the log entry and
				// message box, so the caller gets no signal that the copy failed.
				if (ExceptionManager.IsFatalException(e))
					throw;
				dbgLogger.Warn("Failed to SetDataObject");
				MessageBox.Show("Failed to copy data to clipboard.", ".NET Memory Profiler Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
		/// <summary>
		/// Passes copy = false, so the data is not kept on the clipboard once the application
		/// exits.
		/// </summary>
		public static void SetDataObject(Object data)
		{
			SetDataObject(data, false);
		}
	}

	#endregion

	#region UICommand

	#region CommandData

	/**
		Contains immutable data that is associated with a UI command.
		Command data can be associated with zero or more menu items
		or other UI elements that should be processed in response to
		a specific event.
	*/
	public class CommandData
	{
		/// <summary>
		/// The resolved command; it can stay null until getCommand registers it from cmdId.
		/// </summary>
		private UICommand	cmd;
		/// <summary>
		/// getCommandId prefers this id over cmd.Id whenever both are set.
		/// </summary>
		private string		cmdId;		// If the command has not been registred.
		private string		text;
		private string		toolTipText;
		private string		description;
		private Image		smImage;
		private Image		lgImage;
		/// <summary>
		/// Read through getDefaultCommand; setDefaultCommand returns a copy rather than changing
		/// this instance.
		/// </summary>
		private bool		defaultCommand;

		/// <summary>
		/// Resolves the command through UICommandManager.AddCommand at once, instead of getCommand.
		/// cmdId, text and every other field are left unset, so getText returns null for data built
		/// this way.
		/// </summary>
		public CommandData(string cmdId)
		{
			this.cmd = UICommandManager.AddCommand(cmdId);
		}
		public CommandData(string cmdId, string text, string toolTipText,
			string description, Image smImage, Image lgImage, bool defaultCommand)
		{
			// getCommand can return null when the id is not registered yet; only then is cmdId
			// kept, so a later getCommand call can register it through AddCommand.
			this.cmd = UICommandManager.getCommand(cmdId);
			if ( cmd == null )
				this.cmdId = cmdId;
			// A null text becomes the empty string in this overload, while the six-argument
			// overload below stores text exactly as given.
			this.text = text != null ? text : "";
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
			this.defaultCommand = defaultCommand;
		}
		public CommandData(string cmdId, string text, string toolTipText,
							string description, Image smImage, Image lgImage)
		{
			this.cmd = UICommandManager.getCommand(cmdId);
			if ( cmd == null )
				this.cmdId = cmdId;
			// text is stored as passed, so it can be null here.
			this.text = text;
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
		}
		public CommandData(string cmdId, string text, bool defaultCommand)
		{
			this.cmd = UICommandManager.getCommand(cmdId);
			// cmdId is kept even when the command resolves, so getCommandId returns this id rather
			// than cmd.Id.
			this.cmdId = cmdId;
			this.text = text != null ? text : "";
			this.defaultCommand = defaultCommand;
		}
		public CommandData(string cmdId, string text)
		{
			this.cmd = UICommandManager.getCommand(cmdId);
			this.cmdId = cmdId;
			// text is not defaulted to the empty string here.
			this.text = text;
		}
		public CommandData(UICommand cmd, string text, bool defaultCommand)
		{
			this.cmd = cmd;
			this.text = text != null ? text : "";
			this.defaultCommand = defaultCommand;
		}
		public CommandData(UICommand cmd, string text)
		{
			this.cmd = cmd;
			this.text = text != null ? text : "";
		}
		/// <summary>
		/// Copies every display value from other but takes a new id. Neither other's cmd nor its
		/// cmdId is carried over.
		/// </summary>
		public CommandData(string cmdId, CommandData other)
		{
			this.cmd = UICommandManager.getCommand(cmdId);
			this.cmdId = cmdId;
			text = other.text;
			toolTipText = other.toolTipText;
			description = other.description;
			smImage = other.smImage;
			lgImage = other.lgImage;
			defaultCommand = other.defaultCommand;
		}
		public CommandData(UICommand cmd, bool defaultCommand)
		{
			this.cmd = cmd;
			this.defaultCommand = defaultCommand;
		}
		public CommandData(UICommand cmd)
		{
			this.cmd = cmd;
		}
		public CommandData(UICommand cmd, string text, string toolTipText,
			string description, Image smImage, Image lgImage, bool defaultCommand)
		{
			this.cmd = cmd;
			this.text = text != null ? text : "";
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
			this.defaultCommand = defaultCommand;
		}
		public CommandData(UICommand cmd, string text, string toolTipText,
			string description, Image smImage, Image lgImage)
		{
			this.cmd = cmd;
			this.text = text != null ? text : "";
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
		}
		/// <summary>
		/// Copies other's text, tooltip, description and images but replaces both the command and
		/// the default flag; cmdId stays null.
		/// </summary>
		public CommandData(UICommand cmd, CommandData other, bool defaultCommand)
		{
			this.cmd = cmd;
			text = other.text;
			toolTipText = other.toolTipText;
			description = other.description;
			smImage = other.smImage;
			lgImage = other.lgImage;
			this.defaultCommand = defaultCommand;
		}
		public CommandData(UICommand cmd, CommandData other)
		{
			this.cmd = cmd;
			text = other.text;
			toolTipText = other.toolTipText;
			description = other.description;
			smImage = other.smImage;
			lgImage = other.lgImage;
			defaultCommand = other.defaultCommand;
		}
		/// <summary>
		/// Copy constructor carrying over every field, including cmd and cmdId; SetText,
		/// SetToolTipText and setDefaultCommand build on it. Image references are shared with
		/// other, not cloned.
		/// </summary>
		public CommandData(CommandData other)
		{
			this.cmd = other.cmd;
			this.cmdId = other.cmdId;
			text = other.text;
			toolTipText = other.toolTipText;
			description = other.description;
			smImage = other.smImage;
			lgImage = other.lgImage;
			defaultCommand = other.defaultCommand;
		}

		/// <summary>
		/// Resolves the command lazily. When only an id was stored, the first call registers it via
		/// AddCommand and caches the result in cmd, and later calls return the cached command.
		/// Returns null when neither cmd nor cmdId is set.
		/// </summary>
		public UICommand getCommand()
		{
			if ( cmd == null && cmdId != null )
				cmd = UICommandManager.AddCommand(cmdId);
			return cmd;
		}
		/// <summary>
		/// Returns the stored id first, then the resolved command's Id, and null if both are
		/// absent. Unlike getCommand, this never registers a command.
		/// </summary>
		public string getCommandId()
		{
			if ( cmdId != null )
				return cmdId;
			else if ( cmd != null )
				return cmd.Id;
			else
				return null;
		}

		internal void CheckModify()
		{
		}

		public string getText()
		{
			return text;
		}

		/// <summary>
		/// The setter changes this instance in place and turns null into the empty string; the
		/// inequality test skips CheckModify and the assignment when the value is unchanged.
		/// </summary>
		public string Text
		{
			get
			{
				return getText();
			}
			set
			{
				if ( text != value )
				{
					CheckModify();
					text = (value != null) ? value : "";
				}
			}
		}

		/// <summary>
		/// Returns a modified copy made through the copy constructor and leaves this instance
		/// untouched. Example: a.SetText(null).getText() returns an empty string while a keeps its
		/// own text.
		/// </summary>
		public CommandData SetText(string value)
		{
			CommandData clone = new CommandData(this);
			clone.text = (value != null) ? value : "";
			return clone;
		}

		/// <summary>
		/// Unlike Text, null is stored as is; CommandState then falls back to this value whenever
		/// its own tooltip is null.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return toolTipText;
			}
			set
			{
				if ( toolTipText != value )
				{
					CheckModify();
					toolTipText = value;
				}
			}
		}

		/// <summary>
		/// Copy-returning counterpart of the ToolTipText setter; null is kept as null.
		/// </summary>
		public CommandData SetToolTipText(string value)
		{
			CommandData clone = new CommandData(this);
			clone.toolTipText = value;
			return clone;
		}

		public string getDescription()
		{
			return description;
		}
		public int[] getShortcutKeys()
		{
			return null;
		}

		public Image getSmallImage()
		{
			return smImage;
		}

		/// <summary>
		/// The setter assigns directly, without the change test and CheckModify call used by Text
		/// and ToolTipText.
		/// </summary>
		public Image SmallImage
		{
			get
			{
				return smImage;
			}
			set
			{
				smImage = value;
			}
		}

		public Image getLargeImage()
		{
			return lgImage;
		}

		public bool getDefaultCommand()
		{
			return defaultCommand;
		}

		/// <summary>
		/// Returns a copy with the new flag; the receiver's own flag is unchanged.
		/// </summary>
		public CommandData setDefaultCommand(bool value)
		{
			CommandData clone = new CommandData(this);
			clone.defaultCommand = value;
			return clone;
		}
	}
	#endregion
	#region CommandSet

	/// <summary>
	/// Base for commands that stand for a list of entries. Subclasses supply the entries and a
	/// Version object, and CommandSetState records that Version when a state is built.
	/// </summary>
	abstract public class CommandSet : UICommand
	{
		internal CommandSet(string id, int mergeOrder) : base(id, mergeOrder)
		{
		}
		internal CommandSet(string id) : base(id)
		{
		}
		/// <summary>
		/// Passes a null id to the UICommand base.
		/// </summary>
		internal CommandSet() : base(null)
		{
		}

		abstract public CommandData[]	GetEntries();

		abstract public object			Version { get; }
	}
	#endregion
	#region StaticCommandSet

	/**
		Represents a collection of commands in a static fashion.
	*/
	public class StaticCommandSet : CommandSet
	{
		/// <summary>
		/// A single version object created once, shared by every instance and never reassigned, so
		/// Version compares equal across all static sets and over time.
		/// </summary>
		private static object	s_version = new object();

		/// <summary>
		/// Starts as an empty array so the add overloads can resize it without a null check; each
		/// add replaces it with a larger array.
		/// </summary>
		private CommandData[]	entries = new CommandData[0];

		public StaticCommandSet(string cmdSetID) : base(cmdSetID)
		{
		}
		public StaticCommandSet(string cmdSetID, int mergeOrder) : base(cmdSetID, mergeOrder)
		{
		}
		/// <summary>
		/// Copies other's entry array into a new array of the same length; the CommandData objects
		/// themselves are shared between the two sets.
		/// </summary>
		public StaticCommandSet(StaticCommandSet other) : base(other.Id, other.MergeOrder)
		{
			entries = new CommandData[other.GetEntries().Length];
			Array.Copy(other.GetEntries(), 0, entries, 0, entries.Length);
		}
		public StaticCommandSet() : base(null)
		{
		}
		public StaticCommandSet(CommandData[] newEntries) : base(null)
		{
			this.add(newEntries);
		}
		public StaticCommandSet(string cmdSetId, CommandData[] newEntries) : base(cmdSetId)
		{
			this.add(newEntries);
		}
		/// <summary>
		/// Each id must already be registered, or the add overload throws ArgumentException.
		/// </summary>
		public StaticCommandSet(string[] newEntries) : base(null)
		{
			this.add(newEntries);
		}
		public StaticCommandSet(UICommand[] newEntries) : base(null)
		{
			this.add(newEntries);
		}

		override public CommandData[] GetEntries()
		{
			return entries;
		}

		/// <summary>
		/// Appends after the existing entries, keeping their order. Example: with 2 entries and 3
		/// new ones the array grows to 5, and the new items land at indices 2 to 4. The CommandData
		/// references are shared with newEntries.
		/// </summary>
		public void add(CommandData[] newEntries)
		{
			int numEntries = entries.Length;
			Array.Resize(ref entries, numEntries + newEntries.Length);
			Array.Copy(newEntries, 0, entries, numEntries, newEntries.Length);
		}

		/// <summary>
		/// Resolves each id through UICommandManager.GetCommandData. The resize happens before the
		/// loop, so if an id is not registered the ArgumentException leaves entries at the larger
		/// length, with the unfilled slots null.
		/// </summary>
		public void add(string[] newEntries)
		{
			int numEntries = entries.Length;
			Array.Resize(ref entries, numEntries + newEntries.Length);
			for ( int i = 0; i < newEntries.Length ; ++i )
			{
				CommandData cData = UICommandManager.GetCommandData(newEntries[i]);
				if ( cData == null )
					throw new ArgumentException("Command not registered: " + newEntries[i]);
				entries[i+numEntries] = cData;
			}
		}

		/// <summary>
		/// Works like the string overload but looks each command up by its Id.
		/// </summary>
		public void add(UICommand[] newEntries)
		{
			int numEntries = entries.Length;
			Array.Resize(ref entries, numEntries+ newEntries.Length);
			for ( int i = 0; i < newEntries.Length ; ++i )
			{
				CommandData cData = UICommandManager.GetCommandData(newEntries[i].Id);
				if ( cData == null )
					throw new ArgumentException("Command not registered: " + newEntries[i].Id);
				entries[i+numEntries] = cData;
			}
		}

		/// <summary>
		/// Appends one entry by growing the array by one; a null entry is stored as given.
		/// </summary>
		public void add(CommandData newEntry)
		{
			int numEntries = entries.Length;
			Array.Resize(ref entries, numEntries + 1);
			entries[numEntries] = newEntry;
		}

		/// <summary>
		/// Looks the id up first, so nothing is appended when the command is not registered.
		/// </summary>
		public void add(String newEntry)
		{
			CommandData cData = UICommandManager.GetCommandData(newEntry);
			if ( cData == null )
				throw new ArgumentException("Command not registered: " + newEntry);
			add(cData);
		}

		public void add(UICommand newEntry)
		{
			CommandData cData = UICommandManager.GetCommandData(newEntry.Id);
			if ( cData == null )
				throw new ArgumentException("Command not registered: " + newEntry.Id);
			add(cData);
		}

		override public object Version => s_version;
	}
	#endregion

	#region DynamicCommandSet

	/**
		Represents a collection of commands in a dynamic fashion. Can be used
		if the available commands are not known at compile time, e.g. available
		commands are a function menu state or similar.
	*/
	public abstract class DynamicCommandSet : CommandSet
	{
		/// <summary>
		/// Gives the set a null id through CommandSet's parameterless constructor; GetEntries and
		/// Version are left to subclasses.
		/// </summary>
		public DynamicCommandSet() : base()
		{
		}

		public DynamicCommandSet(string cmdSetID) : base(cmdSetID)
		{
		}
		public DynamicCommandSet(string cmdSetID, int mergeOrder) : base(cmdSetID, mergeOrder)
		{
		}
	}

	#endregion

	#region CommandState

	/**
		CommandState represents an instance of a CommandData object.
		A CommandData object represents the default values for a command,
		and a CommandState represents the state of a command at a specific
		time or point, when a specific command is chosen by a user.
		The default CommandState is always valid and cannot be modified.

		Since the CommandState can be multithread interlocked all attributes
		must be immutable. Therefore all members are read-only.
	*/
	public class CommandState
	{
		/// <summary>
		/// Source of default values; the getters below fall back to it whenever the matching field
		/// is null.
		/// </summary>
		internal CommandData cmdData;
		internal bool				enabled;
		internal CheckState			checkState;
		internal string				text;
		internal string				toolTipText;
		internal string				description;

		/// <summary>
		/// Only cmdData is set here. enabled stays false, checkState stays Unchecked and the
		/// strings stay null until init copies values from an updater.
		/// </summary>
		internal CommandState(CommandData cmdData)
		{
			this.cmdData = cmdData;
		}

		/// <summary>
		/// Copies enabled and checkState from the updater as they are. Each of text, toolTipText
		/// and description comes from the updater when non-null, otherwise from cmdData. Example:
		/// an updater whose Text is "Save As" and whose other strings are null yields that text
		/// together with the data's tooltip and description.
		/// </summary>
		protected internal virtual void init(CommandUpdater cu)
		{
			this.enabled = cu.enabled;
			this.checkState = cu.checkState;
			this.text = (cu.text != null) ? cu.text : cmdData.getText();
			this.toolTipText = (cu.toolTipText != null) ? cu.toolTipText : cmdData.ToolTipText;
			this.description = (cu.description != null) ? cu.description : cmdData.getDescription();
		}

		public UICommand getCommand()
		{
			return cmdData.getCommand();
		}
		public bool getEnabled()
		{
			return enabled;
		}

		/// <summary>
		/// True only for CheckState.Checked, so Indeterminate reads as false.
		/// </summary>
		public bool getChecked()
		{
			return checkState == CheckState.Checked;
		}
		public CheckState getCheckState()
		{
			return checkState;
		}
		/// <summary>
		/// The fallback covers states that never went through init; after init, text is null only
		/// when cmdData's own text is null.
		/// </summary>
		public string getText()
		{
			if ( text == null )
				return cmdData.getText();
			return text;
		}
		public string getToolTipText()
		{
			if ( toolTipText == null )
				return cmdData.ToolTipText;
			return toolTipText;
		}
		public string getDescription()
		{
			if ( description == null )
				return cmdData.getDescription();
			return description;
		}
	}

	#endregion
	#region CommandSetState

	/**
		Inherits from CommandState and should be used for Command Sets (aka commands
		that represent a set of items in a menu). The CommandSetState can be used to
		carry the version of the CommandSet at the time the state was created. This 
		makes it possible to track state commands per requested update and not only
		per time.
	*/
	internal class CommandSetState : CommandState
	{
		/// <summary>
		/// The owning CommandSet's Version, captured at construction; the setter can overwrite it
		/// later.
		/// </summary>
		private object m_version;
		internal CommandSetState(CommandData cmdData) : base(cmdData)
		{
			// The cast throws InvalidCastException if the command is not a CommandSet, and
			// getCommand may first register the command from its stored id.
			CommandSet cmdSet = (CommandSet) cmdData.getCommand();
			m_version = cmdSet.Version;
		}

		internal object Version
		{
			get
			{
				return m_version;
			}
			set
			{
				m_version = value;
			}
		}
	}

	#endregion
	#region FirstCommandState

	/**
		Inherits from CommandState and adds a reference to the parent of the
		CommandSet. Should be used when commands are created from Command Sets.

		This way it is possible to get state commands from a given command set
		entries and track the command set entry a command is created from.
	*/
	internal class FirstCommandState : CommandState
	{
		internal CommandData parentCmdData; // What CommandData created the command

		/// <summary>
		/// cmdData is the entry's own data, while parentCmdData is the data of the set the entry
		/// came from.
		/// </summary>
		internal FirstCommandState(CommandData cmdData, CommandData parentCmdData) : base(cmdData)
		{
			this.parentCmdData = parentCmdData;
		}
	}

	#endregion

	#region CommandUpdater

	/**
		A CommandUpdater represents a set of new values for a CommandData object.
		These values can then be used to indirectly alter the CommandData.
		If an update method only wants to enable a disabled command it uses the
		CommandUpdater to specify that the command should be enabled. Attributes
		that are not specified will not be changed.
	*/

	public class CommandUpdater : IDisposable
	{
		/// <summary>
		/// Set by reset and exposed through Command; the constructor leaves it null.
		/// </summary>
		private UICommand	command;
		internal bool		enabled;
		internal CheckState checkState;
		internal string		text;
		internal string		toolTipText;
		internal string		description;
		/// <summary>
		/// Visible and IsDefault are stored here, but CommandState.init does not read them.
		/// </summary>
		bool	m_visible;
		bool	m_isDefault;
		/// <summary>
		/// Exposed through IsUpdated, whose setter is internal, so code outside this assembly can
		/// only read it.
		/// </summary>
		bool	updated;

		/// <summary>
		/// A new updater starts visible, disabled and unchecked, with null strings and a null
		/// command, which matches what reset assigns apart from the command.
		/// </summary>
		public CommandUpdater()
		{
			m_visible = true;
		}

		/// <summary>
		/// Puts every field back to its default for the given command, so one instance can be
		/// reused for another command. ItemsCommandUpdater overrides this, calls it first and then
		/// clears its own fields.
		/// </summary>
		public virtual void reset(UICommand command)
		{
			this.command = command;
			this.enabled = false;
			this.checkState = CheckState.Unchecked;
			this.text = null;
			this.toolTipText = null;
			this.description = null;
			this.m_visible = true;
			this.m_isDefault = false;
			this.updated = false;
		}
		public UICommand Command
		{
			get
			{
				return command;
			}
		}

		/// <summary>
		/// Only sets enabled; use the Enabled setter to clear it again.
		/// </summary>
		public void enable()
		{
			this.enabled = true;
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				this.enabled = value;
			}
		}

		/// <summary>
		/// The setter maps true to Checked and false to Unchecked, so it never produces
		/// Indeterminate, and the getter reports false for Indeterminate.
		/// </summary>
		public bool Checked
		{
			get
			{
				return checkState == CheckState.Checked;
			}
			set
			{
				this.checkState = value ? CheckState.Checked : CheckState.Unchecked;
			}
		}

		public CheckState CheckState
		{
			get
			{
				return checkState;
			}
			set
			{
				this.checkState = value;
			}
		}

		public bool Visible
		{
			get
			{
				return m_visible;
			}
			set
			{
				this.m_visible = value;
			}
		}

		public bool IsDefault
		{
			get
			{
				return m_isDefault;
			}
			set
			{
				m_isDefault = value;
			}
		}

		public bool IsUpdated
		{
			get
			{
				return updated;
			}

			internal set
			{
				updated = value;
			}
		}

		/// <summary>
		/// Leaving this null makes CommandState.init take the text from the command's CommandData;
		/// the same holds for ToolTipText and Description.
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				this.text = value;
			}
		}
		public string ToolTipText
		{
			get
			{
				return toolTipText;
			}
			set
			{
				this.toolTipText = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				this.description = value;
			}
		}

		/// <summary>
		/// Hands the instance to UICommandManager.ReleaseCommandUpdater, so an updater can sit in a
		/// using block. Fields are not cleared here; reset does that.
		/// </summary>
		public void Dispose()
		{
			UICommandManager.ReleaseCommandUpdater(this);
		}
	}
	#endregion

	#region ItemsCommandData

	/**
		Contains immutable data representing a collection of items, possibly extending a command.
	*/
	public class ItemsCommandData : CommandData
	{
		/// <summary>
		/// Null when no default items were given; ItemsCommandState.init falls back to this when
		/// the updater supplies no items.
		/// </summary>
		private ReadOnlyCollection<object> m_defaultItems;
		private object m_defaultSelectedItem;
		private ItemsPlacement m_itemsPlacement;

		#region Constructor

		public ItemsCommandData(UICommand itemCommand, ICollection<object> defaultItems, object defaultSelectedItem, ItemsPlacement itemsPlacement) : base(itemCommand)
		{
			// A null collection leaves m_defaultItems null rather than empty.
			this.m_defaultItems = defaultItems != null ? ArrayUtilities.AsReadOnlyCopy<object>(defaultItems) : null;
			this.m_defaultSelectedItem = defaultSelectedItem;
			this.m_itemsPlacement = itemsPlacement;
		}

		/// <summary>
		/// Leaves the default items and the default selected item null.
		/// </summary>
		public ItemsCommandData(UICommand itemCommand, ItemsPlacement itemsPlacement) : base(itemCommand)
		{
			this.m_itemsPlacement = itemsPlacement;
		}

		#endregion

		public ItemsPlacement Placement
		{
			get
			{
				return this.m_itemsPlacement;
			}
		}
		#region Properties

		public ReadOnlyCollection<object> DefaultItems
		{
			get
			{
				return this.m_defaultItems;
			}
		}

		public object DefaultSelectedItem
		{
			get
			{
				return this.m_defaultSelectedItem;
			}
		}

		#endregion
	}

	#endregion
	#region ItemsCommandState

	/// <summary>
	/// Represents an instance of a <see cref="CommandState"/>, and a collection of items, possibly extending a command.
	/// </summary>
	/// <seealso cref="CommandState"/>
	/// <seealso cref="ItemsCommandData"/>
	public class ItemsCommandState : CommandState
	{
		#region Fields

		private ReadOnlyCollection<object> m_items;

		private object m_selectedItem;

		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new <see cref="ItemsCommandState"/>
		/// </summary>
		/// <param name="cmdData"></param>
		public ItemsCommandState(ItemsCommandData cmdData) : base(cmdData)
		{
			// Starts with ArrayUtilities' empty collection instead of null.
			m_items = ArrayUtilities<object>.EmptyCollection;

		}

		/// <summary>
		/// Sets enabled directly without going through init. checkState stays Unchecked and the
		/// strings stay null, so the getters fall back to cmdData.
		/// </summary>
		public ItemsCommandState(ItemsCommandData cmdData, object selectedItem, ICollection<object> items, bool enabled) : base(cmdData)
		{
			this.m_selectedItem = selectedItem;
			this.m_items = ArrayUtilities.AsReadOnlyCopy<object>(items);
			this.enabled = enabled;
		}
		#endregion

		#region Properties

		public object SelectedItem
		{
			get
			{
				return this.m_selectedItem;
			}
			set
			{
				this.m_selectedItem = value;
			}
		}

		public ReadOnlyCollection<object> Items
		{
			get
			{
				return m_items;
			}
			set
			{
				m_items = value;
			}
		}

		#endregion

		/// <summary>
		/// Runs the base copy first, then replaces items and selection only when the updater is an
		/// ItemsCommandUpdater. Null updater items fall back to the data's DefaultItems, which may
		/// itself be null. The selection comes from the updater only if its SelectedItem setter was
		/// called, so an explicit null selection is kept instead of the default. With a plain
		/// CommandUpdater, items and selection keep their earlier values.
		/// </summary>
		protected internal override void init(CommandUpdater cu)
		{
			base.init(cu);

			if (cu is ItemsCommandUpdater)
			{
				ItemsCommandUpdater updater = (ItemsCommandUpdater)cu;
				// This cast relies on cmdData being ItemsCommandData, which both constructors
				// demand through their parameter type.
				ItemsCommandData data = (ItemsCommandData)cmdData;

				m_items = updater.Items;
				if (m_items == null)
					m_items = data.DefaultItems;

				if (updater.SelectedItemSet)
					m_selectedItem = updater.SelectedItem;
				else
					m_selectedItem = data.DefaultSelectedItem;
			}
		}
	}

	#endregion

	#region ItemsCommandUpdater

	public class ItemsCommandUpdater : CommandUpdater
	{
		#region Fields

		internal ReadOnlyCollection<object> m_items;

		internal object m_selectedItem;

		/// <summary>
		/// Separates "selection set to null" from "selection never set": the SelectedItem setter
		/// turns it on and reset turns it off.
		/// </summary>
		internal bool m_selectedItemSet;

		#endregion

		#region Constructors

		public ItemsCommandUpdater()
		{
		}
		#endregion

		#region Methods

		/// <summary>
		/// Clears the item list, the selection and its flag after base.reset, so a reused updater
		/// does not carry items over to the next command.
		/// </summary>
		public override void reset(UICommand cmd)
		{
			base.reset(cmd);
			m_items = null;
			m_selectedItem = null;
			m_selectedItemSet = false;
		}

		public bool SelectedItemSet
		{
			get
			{
				return m_selectedItemSet;
			}
		}

		public Object SelectedItem
		{
			get
			{
				return this.m_selectedItem;
			}
			set
			{
				this.m_selectedItem = value;
				m_selectedItemSet = true;
			}
		}
		public ReadOnlyCollection<object> Items
		{
			get
			{
				return m_items;
			}
			// Passes false as a second argument to AsReadOnlyCopy, unlike SetItems. A null value
			// clears the items, so init falls back to the data's defaults.
			set
			{
				m_items = value != null ? ArrayUtilities.AsReadOnlyCopy<object>(value, false) : null;
			}
		}
		public void SetItems(ICollection<object> value)
		{
			m_items = value != null ? ArrayUtilities.AsReadOnlyCopy(value) : null;
		}

		#endregion
	}

	#endregion

	#endregion UICommand

	#region Graphics and Geometry

	#region PointD
	/// <summary>
	/// Double-precision point with value semantics; equality compares both coordinates exactly.
	/// </summary>
	public struct PointD
	{
		private double x;
		private double y;
		public PointD(double X, double Y)
		{
			x = X;
			y = Y;
		}
		public PointD(PointD src)
		{
			this.x = src.x;
			this.y = src.y;
		}
		/// <summary>
		/// Returns a new (0, 0) point each time; unlike RectangleD.Empty, this is an ordinary
		/// value.
		/// </summary>
		public static PointD Empty
		{
			get
			{
				return new PointD(0, 0);
			}
		}
		public double X
		{
			get
			{
				return x;
			}
			set
			{
				x = value;
			}
		}
		public double Y
		{
			get
			{
				return y;
			}
			set
			{
				y = value;
			}
		}
		/// <summary>
		/// Takes integer deltas and adds them to the double coordinates.
		/// </summary>
		public void Offset(int deltaX, int deltaY)
		{
			x += deltaX;
			y += deltaY;
		}
		public static bool operator==(PointD obj1, PointD obj2)
		{
			return (obj1.x==obj2.x) && (obj1.y==obj2.y);
		}
		public static bool operator!=(PointD obj1, PointD obj2)
		{
			return (obj1.x!=obj2.x) || (obj1.y!=obj2.y);
		}
		public override bool Equals(object obj)
		{
			if ( obj is PointD )
			{
				PointD p = (PointD)obj;
				return (x==p.x) && (y==p.y);
			}
			return false;
		}
		/// <summary>
		/// Combines the coordinate hashes with XOR, so equal points hash alike, and mirrored points
		/// such as (1, 2) and (2, 1) get the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode();
		}
		public override string ToString()
		{
			return string.Format("X: {0} Y: {1}", x, y);
		}
	}
	#endregion PointD

	#region ProcessCommandEventArgs
	/// <summary>
	/// Event data carrying one text line in a public field; the field stays null with the
	/// parameterless constructor.
	/// </summary>
	public class ProcessCommandEventArgs : EventArgs
	{
		public string line;

		public ProcessCommandEventArgs(string line)
		{
			this.line = line;
		}
		public ProcessCommandEventArgs()
		{
		}
	}
	#endregion

	#region Rectangle

	/// <summary>
	/// Static helpers that treat System.Drawing rectangles by their edges. The set and move methods
	/// shift one edge while the opposite edge stays where it was.
	/// </summary>
	public class RectangleUtil
	{
		public RectangleUtil()
		{
		}

		//method for setting the values of the current Rectangle structure. This method takes as parameters a  left-coordinate, a top-coordinate, a width, and a height.
		public static void Set(out Rectangle rectangle, int x, int y, int width, int height)
		{
			rectangle = new Rectangle(x, y, width, height);
		}

		// method for coercing this Rectangle into specific left, top, right, and bottom coordinates.
		public static void setAbsolute(out Rectangle rectangle, int left, int top, int right, int bottom)
		{
			// Example: left 10, top 20, right 50, bottom 80 gives X 10, Y 20, Width 40, Height 60.
			// A right smaller than left yields a negative width.
			rectangle = new Rectangle(left, top, right - left, bottom - top);
		}

		public static Rectangle createAbsolute(int left, int top, int right, int bottom)
		{
			return new Rectangle(left, top, right - left, bottom - top);
		}

		public static Rectangle createAbsolute(Point topLeft, Point bottomRight)
		{
			return createAbsolute(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
		}

		public static int getRight(Rectangle rectangle)
		{
			return rectangle.Right;
		}
		public static int getBottom(Rectangle rectangle)
		{
			return rectangle.Bottom;
		}
		/// <summary>
		/// Moves the left edge while Right stays fixed. Example: X 10, Width 30 (right 40) with
		/// left 15 gives X 15, Width 25.
		/// </summary>
		public static void SetLeft(ref RectangleF rectangle, float left)
		{
			float diff = left - rectangle.X;
			rectangle.X += diff;
			rectangle.Width -= diff;
		}
		public static void SetTop(ref RectangleF rectangle, float top)
		{
			float diff = top - rectangle.Y;
			rectangle.Y += diff;
			rectangle.Height -= diff;
		}

		/// <summary>
		/// Only Width changes, so X stays where it is and the right edge lands on the given value.
		/// </summary>
		public static void SetRight(ref RectangleF rectangle, float right)
		{
			rectangle.Width = right - rectangle.X;
		}
		public static void SetBottom(ref RectangleF rectangle, float bottom)
		{
			rectangle.Height = bottom - rectangle.Y;
		}

		/// <summary>
		/// Shifts the left edge by dx while the right edge stays put; a positive dx narrows the
		/// rectangle.
		/// </summary>
		public static void MoveLeft(ref RectangleF rectangle, float dx)
		{
			rectangle.X += dx;
			rectangle.Width -= dx;
		}

		public static void MoveTop(ref RectangleF rectangle, float dy)
		{
			rectangle.Y += dy;
			rectangle.Height -= dy;
		}

		public static void MoveRight(ref RectangleF rectangle, float dx)
		{
			rectangle.Width += dx;
		}
		public static void MoveBottom(ref RectangleF rectangle, float dy)
		{
			rectangle.Height += dy;
		}

		public static void setLeft(ref Rectangle rectangle, int left)
		{
			int diff = left - rectangle.X;
			rectangle.X += diff;
			rectangle.Width -= diff;
		}
		public static void setTop(ref Rectangle rectangle, int top)
		{
			int diff = top - rectangle.Y;
			rectangle.Y += diff;
			rectangle.Height -= diff;
		}

		public static void setRight(ref Rectangle rectangle, int right)
		{
			rectangle.Width = right - rectangle.X;
		}
		public static void setBottom(ref Rectangle rectangle, int bottom)
		{
			rectangle.Height = bottom - rectangle.Y;
		}

		/// <summary>
		/// Pulls each edge lying beyond the bounds back onto them. Left and top go first, so the
		/// right and bottom tests use the updated position. Example: X -5, Width 20 clamped to
		/// 0..10 becomes X 0, Width 15, then Width 10. A rectangle wholly outside the bounds ends
		/// with a zero or negative size.
		/// </summary>
		public static void clampAbsolute(ref Rectangle rectangle, int left, int top, int right, int bottom)
		{
			if (rectangle.X < left)
			{
				setLeft(ref rectangle, left);
			}
			if (rectangle.Y< top)
			{
				setTop(ref rectangle, top);
			}
			if (rectangle.X + rectangle.Width > right)
			{
				setRight(ref rectangle, right);
			}
			if (rectangle.Y + rectangle.Height > bottom)
			{
				setBottom(ref rectangle, bottom);
			}

		}

		/// <summary>
		/// Turns the clamp rectangle into left, top, right and bottom edges.
		/// </summary>
		public static void clampAbsolute(ref Rectangle rectangle, Rectangle clampRectangle)
		{
			clampAbsolute(ref rectangle, clampRectangle.X, clampRectangle.Y,
				clampRectangle.X + clampRectangle.Width, clampRectangle.Y + clampRectangle.Height);
		}

		// does nothing if other is empty
		// may require the rectangles to be canonicalized (ie. for width and height to be >= 0).
		public static void includeIn(ref Rectangle rect, Rectangle otherRect)
		{
			// Resize the rectangles to be included. Look at each corner to
			// determine if it is equal to or outside the bounds of the starting rectangle.
			if (otherRect.X < rect.X)
			{
				// Widens by the gap so that the old right edge stays where it was.
				rect.Width += (rect.X - otherRect.X) ;
				rect.X = otherRect.X;
			}

			if (otherRect.Y < rect.Y)
			{
				rect.Height += rect.Y - otherRect.Y;
				rect.Y = otherRect.Y;
			}

			// This test uses the possibly updated X. Example: rect (10, 10, 10, 10) with other (5,
			// 5, 30, 5) first becomes X 5, Width 15, Y 5, Height 15; other's right edge 35 then
			// exceeds 20, so Width becomes 30.
			if ((otherRect.X + otherRect.Width) > (rect.X + rect.Width))
			{
				rect.Width = ((otherRect.X + otherRect.Width)- rect.X);
			}

			if ((otherRect.Y + otherRect.Height) > (rect.Y + rect.Height))
			{
				rect.Height = ((otherRect.Y + otherRect.Height) - rect.Y) ;
			}
		}

		// returns true for zero- or negative-width rects
		public static bool isAreaZeroOrNegative(Rectangle rectangle)
		{
			return (rectangle.Width <= 0 || rectangle.Height <= 0);
		}

		// returns true for zero non-canonical rectangles
		public static bool isInverted(Rectangle rectangle)
		{
			return rectangle.Width < 0 || rectangle.Height < 0 ;
		}

		// inverted & zero-area rects become positive & zero-area rects, respectively
		// if not already canonical, then it must be copied before being made canonical
		public static void makePositive(Rectangle rectangleIn, out Rectangle rectangleOut)
		{
			// Example: X 10, Width -4 becomes X 6, Width 4, covering the same span from 6 to 10;
			// height is handled the same way.
			int l = rectangleIn.X;
			int t = rectangleIn.Y;
			int width = rectangleIn.Width;
			int height = rectangleIn.Height;

			if (width < 0)
			{
				l += width;
				width = -width;
			}

			if (height<0)
			{
				t += height;
				height = -height;
			}
			Set(out rectangleOut, l, t, width, height);
		}

		public static Rectangle makePositive(Rectangle rectangleIn)
		{
			Rectangle rectangleOut;
			makePositive(rectangleIn, out rectangleOut);
			return rectangleOut;
		}

		/// <summary>
		/// Edges are compared inclusively, so rectangles that only touch along a side or at a
		/// corner count as intersecting. Negative sizes are not normalized first.
		/// </summary>
		public static bool intersect(Rectangle rect1, Rectangle rect2)
		{
			if (((rect1.Y > (rect2.Y + rect2.Height)) || ((rect1.Y + rect1.Height) < rect2.Y)) ||
			((rect1.X > (rect2.X + rect2.Width)) || ((rect1.X + rect1.Width) < rect2.X)))
			{	return false;}
			return true;
		}

		// contains allows for the situation where inner == outer.
		public static bool contains(Rectangle inner, Rectangle outer)
		{
			// The first parameter is the inner rectangle; each of its four edges must lie on or
			// within outer's matching edge.
			if ((inner.X < outer.X) || (inner.Y < outer.Y) || ((inner.X + inner.Width) > (outer.X + outer.Width)) || ((inner.Y + inner.Height) > (outer.Y + outer.Height)))
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Scales position and size separately, rounding each by adding 0.5 and truncating.
		/// Example: X 3, Width 5 with dx 1.5 gives X 5 (4.5 + 0.5) and Width 8 (7.5 + 0.5).
		/// </summary>
		public static void Scale(ref Rectangle rect, float dx, float dy)
		{

			rect.X = (int) (rect.X * dx + 0.5f);
			rect.Width = (int) (rect.Width * dx + 0.5f);
			rect.Y = (int) (rect.Y * dy + 0.5f);
			rect.Height = (int) (rect.Height * dy + 0.5f);
		}

	}
	#endregion Rectangle

	#region RectangleD

	/// <summary>
	/// Double-precision rectangle whose empty value is encoded as a +infinity position and a
	/// -infinity size. IsEmpty tests for negative width, which separates that value from zero-size
	/// rectangles. The public setters refuse to edit an empty rectangle and reject negative sizes.
	/// </summary>
	public struct RectangleD : IEquatable<RectangleD>
	{
		/// <summary>
		/// Built once by CreateEmpty and handed out by Empty.
		/// </summary>
		private static readonly RectangleD s_empty = CreateEmpty();
		private double m_x;
		private double m_y;
		private double m_width;
		private double m_height;

		public RectangleD(double x, double y, double width, double height)
		{
			this.m_x = x;
			this.m_y = y;
			this.m_width = width;
			this.m_height = height;
		}

		public RectangleD(PointD location, SizeD size)
		{
			this.m_x = location.X;
			this.m_y = location.Y;
			this.m_width = size.Width;
			this.m_height = size.Height;
		}

		/// <summary>
		/// Accepts two corners in any order. Example: (5, 1) and (2, 4) give X 2, Y 1, Width 3,
		/// Height 3.
		/// </summary>
		public RectangleD(PointD point1, PointD point2)
		{
			this.m_x = Math.Min(point1.X, point2.X);
			this.m_y = Math.Min(point1.Y, point2.Y);
			this.m_width = Math.Max(Math.Max(point1.X, point2.X) - this.m_x, 0.0);
			this.m_height = Math.Max(Math.Max(point1.Y, point2.Y) - this.m_y, 0.0);
		}

		/// <summary>
		/// The infinite position and negative size make IsEmpty true, and Union, which tests
		/// IsEmpty first, then just replaces such a rectangle with its argument.
		/// </summary>
		private static RectangleD CreateEmpty()
		{
			RectangleD empty;
			empty.m_x = double.PositiveInfinity;
			empty.m_y = double.PositiveInfinity;
			empty.m_width = double.NegativeInfinity;
			empty.m_height = double.NegativeInfinity;
			return empty;
		}

		/// <summary>
		/// Does not validate; a right less than left gives a negative width, which IsEmpty then
		/// reports as empty.
		/// </summary>
		public static RectangleD FromLTRB(double left, double top, double right, double bottom)
		{
			return new RectangleD(left, top, right - left, bottom - top);
		}

		public static RectangleD Empty
		{
			get
			{
				return s_empty;
			}
		}

		public double X
		{
			get
			{
				return m_x;
			}

			// Throws InvalidOperationException for any empty rectangle, meaning any with negative
			// width, not just Empty.
			set
			{
				if (IsEmpty)
				{
					throw new InvalidOperationException();
				}

				m_x = value;
			}
		}

		public double Y
		{
			get
			{
				return m_y;
			}

			set
			{
				if (IsEmpty)
				{
					throw new InvalidOperationException();
				}
				m_y = value;
			}
		}

		public double Width
		{
			get
			{
				return m_width;
			}

			// Emptiness is checked before range, so an empty rectangle throws
			// InvalidOperationException even for a valid value; otherwise a negative value throws
			// ArgumentOutOfRangeException.
			set
			{
				if (IsEmpty)
				{
					throw new InvalidOperationException();
				}
				else
					if (value < 0)
					{
						throw new ArgumentOutOfRangeException();
					}
				else
				{
					m_width = value;
				}
			}
		}

		public double Height
		{
			get
			{
				return m_height;
			}

			set
			{
				if (IsEmpty)
				{
					throw new InvalidOperationException();
				}
				else
					if (value < 0)
					{
						throw new ArgumentOutOfRangeException();
					}
				else
				{
					m_height = value;
				}
			}
		}

		public double Left
		{
			get
			{
				return m_x;
			}
		}

		public double Top
		{
			get
			{
				return m_y;
			}
		}

		/// <summary>
		/// For Empty this adds +infinity and -infinity, which gives NaN; Bottom behaves the same
		/// way.
		/// </summary>
		public double Right
		{
			get
			{
				return m_x + m_width;
			}
		}

		public double Bottom
		{
			get
			{
				return m_y + m_height;
			}
		}

		public PointD Location
		{
			get
			{
				return new PointD(m_x, m_y);
			}
		}

		public SizeD Size
		{
			get
			{
				return new SizeD(m_width, m_height);
			}
		}

		/// <summary>
		/// Compares the fields exactly, so two Empty values are equal even though their Right and
		/// Bottom are NaN.
		/// </summary>
		public static bool operator ==(RectangleD obj1, RectangleD obj2)
		{
			return (obj1.m_x == obj2.m_x &&
				obj1.m_y == obj2.m_y &&
				obj1.m_width == obj2.m_width &&
				obj1.m_height == obj2.m_height);
		}

		public static bool operator !=(RectangleD obj1, RectangleD obj2)
		{
			return (obj1.m_x != obj2.m_x ||
				obj1.m_y != obj2.m_y ||
				obj1.m_width != obj2.m_width ||
				obj1.m_height != obj2.m_height);
		}

		public PointD CenterPoint
		{
			get
			{
				return new PointD(m_x + m_width / 2, m_y + m_height / 2);
			}
		}

		/// <summary>
		/// Tested on width alone, so any negative width, including one made by the constructor or
		/// FromLTRB, counts as empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return (m_width < 0);
			}
		}

		#region Methods

		public bool Equals(RectangleD other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return (obj is RectangleD && ((RectangleD)obj) == this);
		}

		/// <summary>
		/// Sums the four fields and truncates the sum to int, so equal rectangles hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)(m_x + m_y + m_width + m_height);
		}

		/// <summary>
		/// Grows the size by the full amounts and moves the corner back by half of each, keeping
		/// the center fixed. Example: (0, 0, 10, 10) inflated by 4 and 2 becomes (-2, -1, 14, 12).
		/// </summary>
		public void Inflate(double width, double height)
		{
			m_x -= width / 2;
			m_y -= height / 2;
			m_width += width;
			m_height += height;
		}

		/// <summary>
		/// Inclusive on every edge, so points on the border count as inside.
		/// </summary>
		public bool Contains(double x, double y)
		{
			if (x >= m_x && x <= m_x + m_width && y >= m_y && y <= m_y + m_height)
				return true;
			else
				return false;
		}

		public bool Contains(PointD pt)
		{
			if (pt.X >= m_x && pt.X <= m_x + m_width && pt.Y >= m_y && pt.Y <= m_y + m_height)
				return true;
			else
				return false;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(64);
			sb.Append("X: ");
			sb.Append(m_x);
			sb.Append(" Y: ");
			sb.Append(m_y);
			sb.Append(" Width: ");
			sb.Append(m_width);
			sb.Append(" Height: ");
			sb.Append(m_height);
			return sb.ToString();
		}

		public bool IntersectsWith(RectangleD rect)
		{
			// Inclusive comparisons, so rectangles sharing only an edge or a corner count as
			// intersecting.
			return (Left <= rect.Right) && (Right >= rect.Left) &&
				(Top <= rect.Bottom) && (Bottom >= rect.Top);
		}

		/// <summary>
		/// An empty receiver simply takes rect, and an empty rect leaves the receiver unchanged.
		/// Otherwise the new left and top are the minima, and the size reaches to the larger right
		/// and bottom. Example: (0, 0, 2, 2) joined with (1, 1, 3, 3) becomes (0, 0, 4, 4).
		/// </summary>
		public void Union(RectangleD rect)
		{
			if (IsEmpty)
			{
				this = rect;
			}
			else if (rect.IsEmpty == false)
			{
				double left = Math.Min(Left, rect.Left);
				double top = Math.Min(Top, rect.Top);

				// We need this check so that the math does not result in NaN
				if ((Double.PositiveInfinity == rect.m_width) ||
					(Double.PositiveInfinity == m_width))
				{
					this.m_width = System.Double.PositiveInfinity;
				}
				else
				{
					//  Max with 0 to prevent double weirdness from causing us to be (-epsilon..0)
					double maxRight = Math.Max((rect.m_x + rect.m_width), (m_x + m_width));
					m_width = Math.Max(maxRight - left, 0);
				}

				// We need this check so that the math does not result in NaN
				if ((Double.PositiveInfinity == rect.m_height) ||
					(Double.PositiveInfinity == m_height))
				{
					this.m_height = Double.PositiveInfinity;
				}
				else
				{
					//  Max with 0 to prevent double weirdness from causing us to be (-epsilon..0)
					double maxBottom = Math.Max((rect.m_y + rect.m_height), (m_y + m_height));
					m_height = Math.Max(maxBottom - top, 0);
				}

				// The position is written last because the width and height steps above read the
				// old m_x and m_y.
				m_x = left;
				m_y = top;
			}
		}

		/// <summary>
		/// An empty rectangle becomes a zero-size rectangle at the point. An infinite width or
		/// height is left as it is. Example: (0, 0, 2, 2) joined with point (5, -1) becomes (0, -1,
		/// 5, 3).
		/// </summary>
		public void Union(PointD pt)
		{
			if (IsEmpty)
			{
				m_x = pt.X;
				m_y = pt.Y;
				m_width = 0;
				m_height = 0;
			}
			else
			{
				double left = Math.Min(Left, pt.X);
				double top = Math.Min(Top, pt.Y);

				// We need this check so that the math does not result in NaN
				if (Double.PositiveInfinity != m_width)
				{
					//  Max with 0 to prevent double weirdness from causing us to be (-epsilon..0)			
					double maxRight = Math.Max(Right, pt.X);
					m_width = Math.Max(maxRight - left, 0);
				}

				// We need this check so that the math does not result in NaN
				if (Double.PositiveInfinity != m_height)
				{
					//  Max with 0 to prevent double weirdness from causing us to be (-epsilon..0)			
					double maxBottom = Math.Max(Bottom, pt.Y);
					m_height = Math.Max(maxBottom - top, 0);
				}
				// Written after the size steps, because Right and Bottom above read the old
				// position.
				m_x = left;
				m_y = top;
			}
		}
		#endregion
	}
	#endregion
	#endregion
}
