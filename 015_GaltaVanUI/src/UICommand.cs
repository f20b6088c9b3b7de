/*
 * Defines named UI commands, each carrying an id and a merge order, and hands every instance built
 * through the internal constructors to UICommandManager. The static fields get shared command
 * instances from UICommandManager.AddCommand by id. Because C# runs static field initializers
 * before the static constructor body, all of these fields are set before the class itself is
 * passed to AddCommandClass.
 */
using System;

namespace GaltaVan.UI
{
	public class UICommand
	{
        public static readonly UICommand SAVE = UICommandManager.AddCommand("save");
        public static readonly UICommand SAVE_AS = UICommandManager.AddCommand("saveAs");
        public static readonly UICommand PRINT = UICommandManager.AddCommand("print");
        public static readonly UICommand PAGE_SETUP = UICommandManager.AddCommand("pageSetup");
        public static readonly UICommand EXIT = UICommandManager.AddCommand("exit");
        public static readonly UICommand CUT = UICommandManager.AddCommand("cut");
        public static readonly UICommand COPY = UICommandManager.AddCommand("copy");
        public static readonly UICommand PASTE = UICommandManager.AddCommand("paste");
        public static readonly UICommand DELETE = UICommandManager.AddCommand("delete");
        public static readonly UICommand UNDO = UICommandManager.AddCommand("undo");
        public static readonly UICommand REDO = UICommandManager.AddCommand("redo");
        public static readonly UICommand TILE_HORIZONTAL = UICommandManager.AddCommand("tileHorizontal");
        public static readonly UICommand TILE_VERTICAL = UICommandManager.AddCommand("tileVertical");
        public static readonly UICommand CASCADE = UICommandManager.AddCommand("cascade");
        public static readonly UICommand HELP_CONTENTS = UICommandManager.AddCommand("helpContents");
        public static readonly UICommand HELP_INDEX = UICommandManager.AddCommand("helpIndex");
        public static readonly UICommand ABOUT = UICommandManager.AddCommand("about");
        public static readonly UICommand SEPARATOR = UICommandManager.AddCommand("-");
        private string id;
        private int mergeOrder;

        /// <summary>
        /// Runs once, on first use of the type, after every static field above has been assigned.
        /// </summary>
        static UICommand() {
            UICommandManager.AddCommandClass(typeof(UICommand));
        }
        
        internal UICommand(string id) {
            this.id = id;
            UICommandManager.addCommand(this);
        }

        /// <summary>
        /// The single-argument constructor leaves mergeOrder at 0, while this one sets it
        /// explicitly; both register the instance before returning.
        /// </summary>
        internal UICommand(string id, int mergeOrder) {
            this.id = id;
            this.mergeOrder = mergeOrder;
            UICommandManager.addCommand(this);
        }

        /// <summary>
        /// Registers nothing and leaves Id null and MergeOrder 0, so an instance built through it
        /// is not passed to UICommandManager here.
        /// </summary>
        protected UICommand() {
        }

        /// <summary>
        /// Returns the same value as Id.
        /// </summary>
        [Obsolete]
        public string getId() {
            return id;
        }

        public string Id {
            get {
                return id;
            }
        }

        public int MergeOrder {
            get {
                return mergeOrder;
            }
        }
    }
}
