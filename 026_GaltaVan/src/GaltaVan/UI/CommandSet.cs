/*
 * Models ordered lists of CommandData as commands in their own right, so that a set can be
 * registered by id and found with UICommandManager.GetCommandSet. StaticCommandSet keeps an array
 * that its add methods grow by appending. Entries given as ids or UICommand objects are resolved
 * to the CommandData registered in UICommandManager, and an unregistered id throws
 * ArgumentException. Sets built with a null id are not placed in the manager's command table.
 * DynamicCommandSet leaves both the entries and Version to subclasses.
 */
using System;

namespace GaltaVan.UI
{
	/// <summary>
	/// Command set is an array of command datas.
	/// </summary>
	public abstract class CommandSet : UICommand
	{
		internal CommandSet(string id, int mergeOrder)
                : base(id, mergeOrder)
		{
		}

		internal CommandSet(string id)
                : base(id)
		{
		}

		internal CommandSet()
                : base(null) { }

		public abstract CommandData[] GetEntries();

		/// <summary>
		/// Gets a value that identifies the current version of the command set.
		/// </summary>
		/// <value>The value of this property should be updated to a new value each time the 
		/// command set content changes and this new value should not otherwise be duplicated.</value>
		public abstract object Version
		{
			get;
		}
	}

	public class StaticCommandSet : CommandSet
	{
		CommandData[] entries=new CommandData[0];

		public StaticCommandSet(string cmdSetID)
                : base(cmdSetID)
		{
		}

		public StaticCommandSet(string cmdSetID, int mergeOrder)
                : base(cmdSetID, mergeOrder)
		{
		}

		public StaticCommandSet(StaticCommandSet other)
                : base(other.Id, other.MergeOrder)
		{
			this.entries = new CommandData[other.GetEntries().Length];
			Array.Copy(other.GetEntries(), 0, this.entries, 0, entries.Length);
		}

		public StaticCommandSet()
                : base(null)
		{
		}
		
		public StaticCommandSet(CommandData[] newEntries)
                : base(null)
		{
            add(newEntries);
		}

		public StaticCommandSet(string cmdSetId, CommandData[] newEntries)
			: base(cmdSetId)
		{
			add(newEntries);
		}

		public StaticCommandSet(string[] newEntries)
                : base(null)
		{
            add(newEntries);
		}

		public StaticCommandSet(UICommand[] newEntries)
                : base(null)
		{
            add(newEntries);
		}


        /// <summary>
        /// Every StaticCommandSet instance returns this same object from Version.
        /// </summary>
        static object s_version = new object();

		/// <summary>
		/// Returns the internal array itself. A non-empty add replaces that array with a resized
		/// one, so an array fetched earlier does not show later additions.
		/// </summary>
		public override CommandData[] GetEntries()
		{
			return entries;
		}

		public void add(CommandData[] newEntries)
		{
			int oldIndex = entries.Length;
			// Example: 2 existing entries plus 3 new ones give an array of length 5, with the new
			// entries at indexes 2 to 4.
			Array.Resize<CommandData>(ref entries, oldIndex + newEntries.Length);
			Array.Copy(newEntries, 0, entries, oldIndex, newEntries.Length);
		}

		public void add(string[] newEntries)
		{
			int oldIndex = entries.Length;
			Array.Resize<CommandData>(ref entries, oldIndex + newEntries.Length);
			for (int i = 0; i < newEntries.Length; i++)
			{
				// Each id maps to the CommandData registered under it, so the set shares those
				// objects rather than copying them.
				CommandData cmdData = UICommandManager.GetCommandData(newEntries[i]);
				if (cmdData == null)
					throw new ArgumentException("Command not registered: " + newEntries[i]);
				
				entries[i+oldIndex] = cmdData;
			}
		}

		public void add(UICommand[] newEntries)
		{
			int oldIndex = entries.Length;
			Array.Resize<CommandData>(ref entries, oldIndex + newEntries.Length);
			for (int i = 0; i < newEntries.Length; i++)
			{
				CommandData cmdData = UICommandManager.GetCommandData(newEntries[i].Id);
				if (cmdData == null)
					throw new ArgumentException("Command not registered: " + newEntries[i].Id);

				entries[i + oldIndex] = cmdData;
			}
		}

		/// <summary>
		/// Appends without any registration check, unlike the id and UICommand overloads.
		/// </summary>
		public void add(CommandData newEntry)
		{
			int oldIndex = entries.Length;
			Array.Resize(ref entries, oldIndex + 1);
			entries[oldIndex] = newEntry;
		}
		public void add(string newEntry)
		{
			var cmdData = UICommandManager.GetCommandData(newEntry);
			if (cmdData == null)
				throw new ArgumentException("Command not registered: " + newEntry);

			add(cmdData);
		}

		public void add(UICommand newEntry)
		{
			// Only the command's Id is used, and the entry comes from the registered data, not
			// from the passed object.
			var cmdData = UICommandManager.GetCommandData(newEntry.Id);
			if (cmdData == null)
				throw new ArgumentException("Command not registered: " + newEntry.Id);

			add(cmdData);
		}

		public override object Version { get { return s_version; } }
	}

    public abstract class DynamicCommandSet : CommandSet
    {
		public DynamicCommandSet():base() { }

		public DynamicCommandSet(string cmdSetID)
			: base(cmdSetID)
		{
		}

		public DynamicCommandSet(string cmdSetID, int mergeOrder)
			: base(cmdSetID, mergeOrder)
		{
		}
    }
}
