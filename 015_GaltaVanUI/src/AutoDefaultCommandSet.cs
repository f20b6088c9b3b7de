/*
 * Presents a list of command entries in which at most one entry at a time carries its default
 * variant: the entry whose command was last used, else the first entry already marked default,
 * else the first entry. Source entries live in srcEntries; for each index a default and a
 * non-default variant are built lazily through setDefaultCommand and cached, and GetEntries
 * assembles the returned array from those caches. Every add and every real change through
 * SetLastUsed only clears isRetVecValid, so the array is rebuilt on the next GetEntries call.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.UI {
    public class AutoDefaultCommandSet : DynamicCommandSet {
        /// <summary>
        /// Command reported through SetLastUsed; null until then. PickDefault searches for it
        /// first.
        /// </summary>
        private UICommand lastUsedCommand;
        private List<CommandData> srcEntries = new List<CommandData>();
        /// <summary>
        /// Per-index caches of the results of setDefaultCommand(true) and setDefaultCommand(false),
        /// indexed like srcEntries and padded with nulls until an index is first requested.
        /// </summary>
        private List<CommandData> defaultVersions = new List<CommandData>();
        private List<CommandData> nonDefaultVersions = new List<CommandData>();
        private CommandData[] retVec = new CommandData[0];
        /// <summary>
        /// Starts false, so the first GetEntries call builds the array.
        /// </summary>
        private bool isRetVecValid;

        public AutoDefaultCommandSet(String cmdSetID) : base(cmdSetID) {
        }

        public AutoDefaultCommandSet(String cmdSetID, int mergeOrder) : base(cmdSetID, mergeOrder) {
        }

        /// <summary>
        /// Copies the other set's entries as they are at construction; later changes to that set
        /// are not followed.
        /// </summary>
        public AutoDefaultCommandSet(StaticCommandSet other) : base(other.getId(), other.MergeOrder) {
            srcEntries.AddRange(other.GetEntries());
        }

        public AutoDefaultCommandSet() : base(null) {
        }

        public AutoDefaultCommandSet(CommandData[] newEntries) : base(null){
            add(newEntries);
        }

        public AutoDefaultCommandSet(string cmdSetId, CommandData[] newEntries) : base(cmdSetId) {
            add(newEntries);
        }

        public AutoDefaultCommandSet(string[] newEntries) : base(null) {
            add(newEntries);
        }

        public AutoDefaultCommandSet(UICommand[] newEntries) : base(null) {
            add(newEntries);
        }

        /// <summary>
        /// Returns the cached variant for index and creates it on first request. The list is padded
        /// with nulls first, so asking for index 3 on an empty cache adds four nulls and then fills
        /// slot 3.
        /// </summary>
        private CommandData GetEntry(int index, bool defaultVersion) {
            List<CommandData> versions = defaultVersion ? defaultVersions : nonDefaultVersions;
            while (index >= versions.Count) {
                versions.Add(null);
            }
            CommandData cmdData = versions[index];
            if (cmdData == null) {
                cmdData = srcEntries[index].setDefaultCommand(defaultVersion);
                versions[index] = cmdData;
            }
            return cmdData;
        }

        /// <summary>
        /// For entries A, B, C with B's command last used, the result is 1 even if C is marked
        /// default. With no entries it returns 0, which GetEntries leaves unused because its loop
        /// does not run.
        /// </summary>
        private int PickDefault() {
            for (int i = 0; i < srcEntries.Count; i++) {
                if (srcEntries[i].getCommand() == lastUsedCommand) {
                    return i;
                }
            }
            for (int i = 0; i < srcEntries.Count; i++) {
                if (srcEntries[i].getDefaultCommand()) {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// The array is rebuilt after SetLastUsed changes the command or after entries are added.
        /// </summary>
        public override CommandData[] GetEntries() {
            if (!isRetVecValid) {
                retVec = new CommandData[srcEntries.Count];
                int defaultIndex = PickDefault();
                for (int i = 0; i < retVec.Length; i++) {
                    // Only the picked index receives the default variant; every other index
                    // receives the non-default one.
                    bool defaultVersion = i == defaultIndex;
                    retVec[i] = GetEntry(i, defaultVersion);
                }
                isRetVecValid = true;
            }
            return retVec;
        }

        // The entries array is rebuilt on each change, so it serves as the version.
        public override object Version => GetEntries();

        public void SetLastUsed(UICommand lastUsedCommand) {
            // Passing the same command again keeps the cached array, so Version stays the same
            // object.
            if (this.lastUsedCommand == lastUsedCommand) {
                return;
            }
            this.lastUsedCommand = lastUsedCommand;
            isRetVecValid = false;
        }

        public void add(CommandData[] newEntries) {
            srcEntries.AddRange(newEntries);
            isRetVecValid = false;
        }

        public void add(String[] newEntries) {
            // Invalidated before the loop, so if an unregistered name throws part way, the names
            // before it stay added and the next GetEntries includes them.
            isRetVecValid = false;
            for (int i = 0; i < newEntries.Length; i++) {
                CommandData cmdData = UICommandManager.GetCommandData(newEntries[i]);
                if (cmdData == null) {
                    throw new ArgumentException("Command not registered: " + newEntries[i]);
                }
                srcEntries.Add(cmdData);
            }
        }

        public void add(UICommand[] newEntries) {
            isRetVecValid = false;
            for (int i = 0; i < newEntries.Length; i++) {
                CommandData cmdData = UICommandManager.GetCommandData(newEntries[i].getId());
                if (cmdData == null) {
                    throw new ArgumentException("Command not registered: " + newEntries[i].getId());
                }
                srcEntries.Add(cmdData);
            }
        }

        public void add(CommandData newEntry) {
            srcEntries.Add(newEntry);
            isRetVecValid = false;
        }

        /// <summary>
        /// The name must be registered with UICommandManager; otherwise ArgumentException is thrown
        /// before anything is added.
        /// </summary>
        public void add(String newEntry) {
            CommandData cmdData = UICommandManager.GetCommandData(newEntry);
            if (cmdData == null) {
                throw new ArgumentException("Command not registered: " + newEntry);
            }
            add(cmdData);
        }

        public void add(UICommand newEntry) {
            CommandData cmdData = UICommandManager.GetCommandData(newEntry.getId());
            if (cmdData == null) {
                throw new ArgumentException("Command not registered: " + newEntry.getId());
            }
            add(cmdData);
        }
    }
}
