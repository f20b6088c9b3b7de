/*
 * Holds the presentation data of one command (text, tool tip, description, small and large images,
 * default flag) and links it to a UICommand. The link is either a UICommand object or an id. When
 * only the id is kept, getCommand later resolves or creates the command through
 * UICommandManager.AddCommand and caches it. The properties change an instance in place, while
 * SetText, SetToolTipText and setDefaultCommand copy it through the copy constructor and change
 * only the copy. getCommandId prefers the stored id over the command's own Id.
 */
using System.Drawing;

namespace GaltaVan.UI
{
	/// <summary>
	/// Encapsulates command data like text, icon and description.
	/// </summary>
	public class CommandData
	{
		/// <summary>
		/// The resolved command, which may stay null until getCommand creates it from cmdId.
		/// </summary>
		private UICommand cmd;
		/// <summary>
		/// Some constructors set this only when the lookup found no command, while others always
		/// set it.
		/// </summary>
		private string cmdId;
		private string text;
		private string toolTipText;
		private string description;

		private Image smImage = null;
		private Image lgImage = null;

		private bool defaultCommand = false;

		#region Constructors

		/// <summary>
		/// Unlike the other id constructors, this one creates and registers the command at once if
		/// the id is new, and leaves cmdId and all text fields null.
		/// </summary>
		public CommandData(string cmdId)
		{
			this.cmd = UICommandManager.AddCommand(cmdId);
		}

		/// <summary>
		/// Constructs a new CommandData.
		/// </summary>
		public CommandData(string cmdId, string text, string toolTipText, string description, Image smImage, Image lgImage, bool defaultCommand)
		{
			// This is a lookup only. When the id is not registered yet, the id is kept so that
			// getCommand can create the command on first use.
			cmd = UICommandManager.getCommand(cmdId);
			if (cmd == null)
				this.cmdId = cmdId;

			this.text = text != null ? text : "";
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
			this.defaultCommand = defaultCommand;
		}

		public CommandData(string cmdId, string text, string toolTipText, string description, Image smImage, Image lgImage)
		{
			cmd = UICommandManager.getCommand(cmdId);
			if (cmd == null)
				this.cmdId = cmdId;

			this.text = text;
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
		}

		public CommandData(string cmdId, string text, bool defaultCommand)
		{
			cmd = UICommandManager.getCommand(cmdId);
			// cmdId is stored even when the lookup succeeded, so getCommandId returns this id
			// rather than cmd.Id.
			this.cmdId = cmdId;
			this.text = text != null ? text : "";
			this.defaultCommand = defaultCommand;
		}

		public CommandData(string cmdId, string text)
		{
			cmd = UICommandManager.getCommand(cmdId);
			this.cmdId = cmdId;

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
		/// Copies the presentation data of other but binds it to the given id, so other's command
		/// and id are not carried over.
		/// </summary>
		public CommandData(string cmdId, CommandData other)
		{
			cmd = UICommandManager.getCommand(cmdId);
			this.cmdId = cmdId;

			this.text = other.text;
			this.toolTipText = other.toolTipText;
			this.description = other.description;
			this.smImage = other.smImage;
			this.lgImage = other.lgImage;
			this.defaultCommand = other.defaultCommand;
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

		public CommandData(UICommand cmd, string text, string toolTipText, string description, Image smImage, Image lgImage, bool defaultCommand)
		{
			this.cmd = cmd;
			this.text = text != null ? text : "";
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
			this.defaultCommand = defaultCommand;
		}

		public CommandData(UICommand cmd, string text, string toolTipText, string description, Image smImage, Image lgImage)
		{
			this.cmd = cmd;
			this.text = text != null ? text : "";
			this.toolTipText = toolTipText;
			this.description = description;
			this.smImage = smImage;
			this.lgImage = lgImage;
		}

		public CommandData(UICommand cmd, CommandData other, bool defaultCommand)
		{
			this.cmd = cmd;

			this.text = other.text;
			this.toolTipText = other.toolTipText;
			this.description = other.description;
			this.smImage = other.smImage;
			this.lgImage = other.lgImage;
			this.defaultCommand = defaultCommand;
		}


		public CommandData(UICommand cmd, CommandData other)
		{
			this.cmd = cmd;

			this.text = other.text;
			this.toolTipText = other.toolTipText;
			this.description = other.description;
			this.smImage = other.smImage;
			this.lgImage = other.lgImage;
			this.defaultCommand = other.defaultCommand;
		}

		/// <summary>
		/// The images are shared by reference with the source instance.
		/// </summary>
		public CommandData(CommandData other)
		{
			this.cmd = other.cmd;
			this.cmdId = other.cmdId;

			this.text = other.text;
			this.toolTipText = other.toolTipText;
			this.description = other.description;
			this.smImage = other.smImage;
			this.lgImage = other.lgImage;
			this.defaultCommand = other.defaultCommand;
		}
		#endregion

		#region Commands
		public UICommand getCommand()
		{
			// Once the command is created it is cached in cmd, so later calls return the same
			// object.
			if (cmd == null && cmdId != null)
			{
				cmd = UICommandManager.AddCommand(cmdId);
			}
			return cmd;
		}

		public string getCommandId()
		{
			if (cmdId != null)
				return cmdId;
			else if (cmd != null)
				return cmd.Id;

			return null;
		}

		/// <summary>
		/// The setters call this before each change, and its empty body blocks none of them.
		/// </summary>
		internal void CheckModify()
		{
		}
		#endregion
		
		#region Text
		public string getText()
		{
			return text;
		}

		/// <summary>
		/// Gets/sets the text associated with the command.
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}

			set
			{
				// The comparison runs before null is turned into "", so null is always stored as
				// an empty string.
				if (text != value)
				{
					CheckModify();
					text = value != null ? value : "";
				}
			}
		}

		public CommandData SetText(string value)
		{
			// Returns a changed copy and leaves this instance as it was, so callers must use the
			// returned object.
			CommandData result = new CommandData(this);
			result.text = value != null ? value : "";
			return result;
		}
		#endregion

		#region Tooltip
		/// <summary>
		/// Gets/sets the tool tip associated with the command.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return toolTipText;
			}
			set
			{
				if (toolTipText != value)
				{
					CheckModify();
					toolTipText = value;
				}
			}
		}

		public CommandData SetToolTipText(string value)
		{
			CommandData result = new CommandData(this);
			result.toolTipText = value;
			return result;
		}
		#endregion

		#region Description
		public string getDescription()
		{
			return description;
		}
		#endregion

		#region Shortcut keys

		/// <summary>
		/// Always returns null, because no shortcut keys are kept.
		/// </summary>
		public int[] getShortcutKeys()
		{
			return null;
		}

		#endregion

		#region Icon
		public Image getSmallImage()
		{
			return smImage;
		}

		/// <summary>
		/// Gets/sets the small image associated with the command.
		/// </summary>
		public Image SmallImage
		{
			get
			{
				return smImage;
			}
			// Unlike the Text and ToolTipText setters, this setter does not call CheckModify.
			set
			{
				smImage = value;
			}
		}

		public Image getLargeImage()
		{
			return lgImage;
		}
		#endregion

		#region CommandUI hints

		public bool getDefaultCommand()
		{
			return defaultCommand;
		}

		public CommandData setDefaultCommand(bool value)
		{
			CommandData result = new CommandData(this);
			result.defaultCommand = value;
			return result;
		}
		#endregion
	}
}
