/*
 * Describes a combo-box command and carries its per-update values: ComboBoxCommandData keeps the
 * fixed configuration (default items and selection, optional editor, combo class, widths),
 * ComboBoxCommandUpdater collects items and a selection during an update pass, and
 * ComboBoxCommandState.init merges the two. Whatever the updater supplied wins, and the data's
 * defaults fill the gaps; reset on the updater clears its values so the next init falls back to
 * the defaults unless the setters are called again.
 */
namespace GaltaVan.UI
{
	using System;
	using System.Windows.Forms;

	public class ComboBoxCommandData:CommandData
	{
		private object[] defaultItems;
		private object defaultSelectedItem;
		private IItemsEditor editor;
		private Type comboBoxClass;
		private bool fixedItems;
		private int comboBoxWidth;
		private int comboBoxDropWidth;
		public ComboBoxCommandData( UICommand itemCommand, object[] defaultItems, object defaultSelectedItem, string text, IItemsEditor editor, int comboBoxWidth, int comboBoxDropWidth ):
			base( itemCommand, text )
		{
			this.defaultItems = defaultItems;
			this.defaultSelectedItem = defaultSelectedItem;
			this.editor = editor;
			this.comboBoxWidth = comboBoxWidth;
			this.comboBoxDropWidth = comboBoxDropWidth;
		}

		public ComboBoxCommandData( UICommand itemCommand, object[] defaultItems, object defaultSelectedItem, IItemsEditor editor, int comboBoxWidth, int comboBoxDropWidth ):
			base( itemCommand )
		{
			this.defaultItems = defaultItems;
			this.defaultSelectedItem = defaultSelectedItem;
			this.editor = editor;
			this.comboBoxWidth = comboBoxWidth;
			this.comboBoxDropWidth = comboBoxDropWidth;
		}

		/// <summary>
		/// A command with no items editor counts as read-only; the three-argument, type-based and
		/// single-argument constructors never set an editor, so their data is always read-only.
		/// </summary>
		public bool Readonly
		{
			get
			{
				return editor == null;
			}
		}

		public ComboBoxCommandData( UICommand itemCommand, object[] defaultItems, object defaultSelectedItem ):
			base( itemCommand )
		{
			this.defaultItems = defaultItems;
			this.defaultSelectedItem = defaultSelectedItem;
		}

		/// <summary>
		/// Used when a combo-box class is given instead of item lists; DefaultItems and
		/// DefaultSelectedItem stay null, so init yields null items unless the updater supplies
		/// them.
		/// </summary>
		public ComboBoxCommandData( UICommand itemCommand, Type comboBoxClass, bool fixedItems, int comboBoxWidth, int comboBoxDropWidth ):
			base( itemCommand )
		{
			this.comboBoxClass = comboBoxClass;
			this.fixedItems = fixedItems;
			this.comboBoxWidth = comboBoxWidth;
			this.comboBoxDropWidth = comboBoxDropWidth;
		}

		public ComboBoxCommandData( UICommand itemCommand ):
			base( itemCommand)
		{
		}

		internal IItemsEditor Editor
		{
			get
			{
				return editor;
			}
		}
		
		public object[] DefaultItems
		{
			get
			{
				return defaultItems;
			}
		}

		public object DefaultSelectedItem
		{
			get
			{
				return defaultSelectedItem;
			}
		}

		public int ComboBoxWidth
		{
			get
			{
				return comboBoxWidth;
			}
		}

		public int ComboBoxDropWidth
		{
			get
			{
				return comboBoxDropWidth;
			}
		}

		public Type ComboBoxClass
		{
			get
			{
				return comboBoxClass;
			}
		}

		public bool FixedItems
		{
			get
			{
				return fixedItems;
			}
		}
	}

	public class ComboBoxCommandState:CommandState
	{
		internal object selectedItem;
		internal object[] items;
		internal DevComponents.DotNetBar.BaseItem barItem;
		internal System.Windows.Forms.ComboBox comboBox;

		internal ComboBoxCommandState( ComboBoxCommandData cmdData ):base(cmdData)
		{
		}

		internal ComboBoxCommandState( ComboBoxCommandData cmdData, DevComponents.DotNetBar.BaseItem barItem, System.Windows.Forms.ComboBox comboBox ):base(cmdData)
		{
			this.barItem = barItem;
			this.comboBox = comboBox;
		}

		/// <summary>
		/// Runs base initialisation first, then, only when the updater is a ComboBoxCommandUpdater,
		/// copies its items and selection into this state; with any other updater, items and
		/// selectedItem keep their previous values.
		/// </summary>
		protected internal override void init(CommandUpdater cu)
		{
			base.init (cu);

			if( cu is ComboBoxCommandUpdater )
			{
				ComboBoxCommandUpdater cmdUpdater= (ComboBoxCommandUpdater)cu;
				ComboBoxCommandData data = (ComboBoxCommandData)this.cmdData;
			
				items = cmdUpdater.items;

				// A null array from the updater means SetItems was not called or was given null;
				// either way the data's default items are used.
				if( items == null )
					items = data.DefaultItems;

				// The choice follows selectedItemType, not the value: after SetSelectedItem(null)
				// the type is Object, so selectedItem becomes null rather than the default.
				if( cmdUpdater.selectedItemType != ComboBoxCommandUpdater.SelectedItemType.None)
					selectedItem = cmdUpdater.selectedItem;
				else
					selectedItem = data.DefaultSelectedItem;
			}
		}

		public object SelectedItem
		{
			get
			{
				return selectedItem;
			}
		}

		public System.Windows.Forms.ComboBox ComboBox
		{
			get
			{
				return comboBox;
			}
		}
	}

	public class ComboBoxCommandUpdater:CommandUpdater
	{
		internal object[] items;
		internal object selectedItem;

		/// <summary>
		/// Records which setter, if any, last supplied selectedItem; None makes init use the data's
		/// default selection.
		/// </summary>
		internal SelectedItemType selectedItemType = SelectedItemType.None;
		internal enum SelectedItemType
		{
			None,			 //SetSelectedItem has not been called, use default selected item
			Object,			//SetSelectedItem has been called
			String			//SetSelectedString has been called
		}

		public override void reset(UICommand cmd)
		{
			base.reset (cmd);
			items = null;
			selectedItem = null;
			selectedItemType = SelectedItemType.None;
		}

		public void SetItems( object[] items )
		{
			this.items = items;
		}

		public void SetSelectedItem( object item )
		{
			this.selectedItem = item;
			selectedItemType = SelectedItemType.Object;
		}

		/// <summary>
		/// Stores the string in the same field as SetSelectedItem; only selectedItemType tells the
		/// two apart.
		/// </summary>
		public void SetSelectedString( string item )
		{
			this.selectedItem = item;
			selectedItemType = SelectedItemType.String;
		}
	}
}
