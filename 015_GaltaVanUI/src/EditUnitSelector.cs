/*
 * A component that joins a FormattedEdit, an optional Label and an owner-drawn unit combo box.
 * UnitStrings and QuantityStrings fill the combo box, and each entry pairs a unit with a quantity
 * label. Choosing an entry, by the user or through CurrentUnit, runs the combo box's
 * OnSelectedIndexChanged. That writes the selection back into the outer fields, sets the edit's
 * ValueUnit, updates the label and raises CurrentUnitChanged. An assigned edit receives the combo
 * box as its unit viewer, through which SetPrefix can add a prefix to the drawn units.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using GaltaVan;

namespace GaltaVan.UI {
	public class EditUnitSelector : Component {
		private System.ComponentModel.Container components;

		/// <summary>
		/// Both stay empty until a combo box entry is selected, and return to empty when the
		/// selection is cleared.
		/// </summary>
		private string currentQuantity = "";
		private string currentUnit = "";
		private Label label;
		private FormattedEdit edit;
		private UnitComboBox comboBox;
		private string[] unitStrings;
		private string[] quantityStrings;
		private RichText richText = new RichText();
		public event EventHandler CurrentUnitChanged;

		/// <summary>
		/// Adds itself to the container so it is disposed along with it.
		/// </summary>
		public EditUnitSelector( System.ComponentModel.IContainer container){
			container.Add(this);

			InitializeComponent();
			Init();
		}

		public EditUnitSelector(){
			InitializeComponent();
			Init();
		}

		private void Init(){
			richText.BackColor = Color.Transparent;
			comboBox = new UnitComboBox(this);
		}

		/// <summary>
		/// Rebuilds the items only when both arrays are non-empty and either have equal lengths or
		/// hold a single quantity for all units; otherwise the current items stay. With units {a,b}
		/// and quantities {Q}, both entries get the label Q.
		/// </summary>
		private void UpdateComboBoxEntries(){
			if( unitStrings != null && quantityStrings != null
				&& unitStrings.Length > 0 && quantityStrings.Length > 0){
				
				if( unitStrings.Length == quantityStrings.Length
					|| quantityStrings.Length == 1){
					UnitEntry[] comboBoxUnits = new UnitEntry[ unitStrings.Length];
					int selectedIndex = -1;
					for( int i = 0; i < comboBoxUnits.Length; ++i){
						// The last unit equal to currentUnit wins. With no match the index stays
						// -1, so no entry is selected.
						if( unitStrings[i] == currentUnit){
							selectedIndex = i;
						}
						R.bD u = R.bD.Dh(unitStrings[i]);
						if( u == null){
							// Thrown before Items.Clear, so an unknown unit leaves the previous
							// entries in place.
							throw new ArgumentException("Unknown unit supplied");
						}
						
						String label;
						if( quantityStrings.Length == 1){
							label = quantityStrings[0];
						} else {
							label = quantityStrings[i];
						}
                        comboBoxUnits[i] = new UnitEntry(label, u.DD(false));
					}
					comboBox.Items.Clear();
					this.comboBox.Items.AddRange(comboBoxUnits);
					// Items.Clear leaves the index at -1, so a value of 0 or more triggers
					// OnSelectedIndexChanged, which rewrites currentUnit and raises
					// CurrentUnitChanged.
					this.comboBox.SelectedIndex = selectedIndex;
					// Resizes only if the handle exists; otherwise OnHandleCreated does it later.
					this.comboBox.UpdateSizeAndFontMetrics();
				}
			}
		}

		public FormattedEdit Edit{
			get{ return edit; }
			// Detaches the combo box from the previous edit before attaching it to the new one. In
			// design mode neither edit is touched.
			set{
				if(!DesignMode && edit != null){
					edit.SetUnitViewer( null);
				}
				edit = value;
				if(!DesignMode && edit != null){
					edit.SetUnitViewer( comboBox);
				}
			}
		}

		public Label QuantityLabel{
			get{ return label; }
			set{ label = value; }
		}

		/// <summary>
		/// Getter and setter both copy the array, so later changes to a caller's array do not reach
		/// the combo box. A null array reads back as empty.
		/// </summary>
		public String[] UnitStrings{
			get{ 
				if(unitStrings == null){
					return new String[0];
				} else {
					return (string[])unitStrings.Clone();
				}
			}
			set{
				if(value != null){
					unitStrings = (string[])value.Clone();
				} else {
					unitStrings = null;
				}
				UpdateComboBoxEntries();
			}
		}

		public String[] QuantityStrings{
			get{ 
				if(quantityStrings == null){
					return new String[0];
				} else {
					return (string[])quantityStrings.Clone();
				}
			}
			set{ 
				if(value != null){
					quantityStrings = (string[])value.Clone();
				} else {
					quantityStrings = null;
				}
				UpdateComboBoxEntries();
			}
		}

		[DefaultValue("")]
		public string CurrentUnit{
			get{ return currentUnit; }
			// Throws when unit strings exist and the value is not among them. With no unit strings
			// the index stays -1 and the selection is cleared. Setting SelectedIndex can then run
			// OnSelectedIndexChanged, which may overwrite currentUnit again.
			set{ 
				int index = -1;
				if( unitStrings != null && unitStrings.Length >= 0){
					for( index = 0; index < unitStrings.Length; ++index){
						if( unitStrings[index] == value){
							break;
						}
					}
					if( index >= unitStrings.Length){
						throw new System.InvalidOperationException("The supplied unit is not part of unit strings.");				
					}
				}
				currentUnit = value;
				if( comboBox != null){
					comboBox.SelectedIndex = index;
				}
			}
		}

		[Browsable(false)]
		public string CurrentQuantity{
			get{ return currentQuantity; }
		}

		protected virtual void OnCurrentUnitChanged( EventArgs e){
			if( CurrentUnitChanged != null){
				CurrentUnitChanged(this, e);
			}
		}

		protected override void Dispose( bool disposing ){
			if(disposing && components != null){
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent(){
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Drop-down-list combo box that draws its items as rich text and serves as the edit's unit
		/// viewer.
		/// </summary>
		private class UnitComboBox : System.Windows.Forms.ComboBox, IUnitViewer{
			private EditUnitSelector owner;
			/// <summary>
			/// charWidth is the width of a space and unitWidth the widest unit.
			/// UpdateSizeAndFontMetrics sets both, and OnDrawItem uses them for the tab stop.
			/// </summary>
			private int charWidth;
			private int unitWidth = 0 ;
			private int dropDownWidth;
			private bool isLabel = false;
			private String prefixStr = "";
			RichText richText = new RichText();

			internal UnitComboBox( EditUnitSelector owner){
				this.owner = owner;
				this.DropDownStyle = ComboBoxStyle.DropDownList;
				this.DrawMode = DrawMode.OwnerDrawFixed;
				this.richText.BackColor = Color.Transparent;
			}

			public void SetUnit( string unitStr){
			}

			/// <summary>
			/// A null prefix is stored as empty. The prefix is drawn before each unit text.
			/// </summary>
			public void SetPrefix(string prefixStr){
				if(prefixStr == null){
					this.prefixStr = "";
				} else {
					this.prefixStr = prefixStr;
				}
				this.Invalidate();
			}

			/// <summary>
			/// Measures the items with the control's font. The closed width comes from the widest
			/// unit or label plus scrollbar and borders; the drop-down width adds label, space,
			/// dash and unit so list rows fit. CreateGraphics needs a window handle, so nothing
			/// happens before one exists.
			/// </summary>
			internal void UpdateSizeAndFontMetrics(){
				if(this.IsHandleCreated){
					using(Graphics g = this.CreateGraphics()){
						// Rounds to the nearest pixel: 3.6 becomes 4.
						charWidth = (int)( g.MeasureString( " ", this.Font, 0, StringFormat.GenericDefault).Width+0.5f);
						int maxLabelWidth = 0;
						unitWidth = 0;
						int maxHeight = 0;
						richText.setDefaultFont( this.Font);
						for(int i = 0; i < this.Items.Count; ++i){
							UnitEntry item = (UnitEntry)Items[i];
							if( item.labelText != null){
								richText.setText(item.labelText);
								Size labelSize = richText.calculateSize(g, 0);
								maxLabelWidth = Math.Max( maxLabelWidth, labelSize.Width);
								maxHeight = Math.Max( maxHeight, labelSize.Height);
							}
							if( item.unitText != null){
								// The leading M adds one wide character of margin. The size is
								// cached on the entry for vertical centering in OnDrawItem.
								richText.setText("M"+item.unitText);
								item.itemSize = richText.calculateSize(g, 0);
								unitWidth = Math.Max( unitWidth, item.itemSize.Width);
								maxHeight = Math.Max( maxHeight, item.itemSize.Height);
							}
						}
						if( maxLabelWidth > 0 && unitWidth > 0){
							richText.setText("- ");
							Size dashSize = richText.calculateSize(g, 0);
							int dashWidth = dashSize.Width;
							dropDownWidth = maxLabelWidth + charWidth + dashWidth + unitWidth + 4*SystemInformation.Border3DSize.Width;
						} else if(isLabel){
							dropDownWidth = maxLabelWidth + 2*SystemInformation.Border3DSize.Width;
						} else {
							dropDownWidth = unitWidth + 2*SystemInformation.Border3DSize.Width;
						}
						if( isLabel){
							this.Width = maxLabelWidth + SystemInformation.VerticalScrollBarWidth + 3 * SystemInformation.Border3DSize.Width;
						} else {
							this.Width = unitWidth + SystemInformation.VerticalScrollBarWidth + 3 * SystemInformation.Border3DSize.Width;
						}
						this.DropDownWidth = dropDownWidth;
					}
				}
			}

			protected override void OnHandleCreated(EventArgs e){
				base.OnHandleCreated(e);
				this.UpdateSizeAndFontMetrics();
			}

			protected override void OnSelectedIndexChanged(EventArgs e){
				base.OnSelectedIndexChanged(e);
				int index = this.SelectedIndex;
				if(index >= 0){
					// Writes the outer fields directly, bypassing the CurrentUnit setter and its
					// check.
					owner.currentUnit = (string)owner.unitStrings[index];
					// With a single shared quantity, currentQuantity and the label are left
					// unchanged.
					if(owner.quantityStrings != null && owner.quantityStrings.Length > 1){
						owner.currentQuantity = (string)owner.quantityStrings[index];
						if(owner.label != null){
							owner.label.Text = owner.currentQuantity;
						}
					}
					if(owner.edit != null){
						owner.edit.ValueUnit = (string)owner.unitStrings[index];
					}
				} else {
					// A cleared selection resets both fields but leaves the edit's unit and the
					// label as they were.
					owner.currentQuantity = "";
					owner.currentUnit = "";
				}
				owner.OnCurrentUnitChanged( EventArgs.Empty);
			}

			protected override void OnDrawItem(DrawItemEventArgs die) {
				die.DrawBackground();
				die.DrawFocusRectangle();
				if(die.Index >= 0) {
					UnitEntry item = (UnitEntry)Items[die.Index];
					StringBuilder sb = new StringBuilder();
					// List rows show the unit, a tab, then a dash and the label. The closed edit
					// area shows only prefix and unit.
					if(die.State != System.Windows.Forms.DrawItemState.ComboBoxEdit && item.labelText != null){
                        sb.Append(@"\tx");
                        // The tab stop sits one space past the widest unit, with a fixed 96 pixels
                        // per inch: 40 + 4 = 44 pixels gives 44 * 1440 / 96 = 660.
                        sb.Append((this.unitWidth + this.charWidth) * 1440 / 96); // pixels to twips
                        sb.Append(@" ");

						if(item.unitText != null){
							sb.Append(prefixStr);
							sb.Append(item.unitText);
						}
						sb.Append(@"\tab - ");
						sb.Append(item.labelText);
					
					}else{
						if(item.unitText != null){
							sb.Append(this.prefixStr);
							sb.Append(item.unitText);
						}
					}
					richText.setDefaultFont( this.Font);
					richText.setText(sb.ToString());
					richText.TextColor = die.ForeColor;
					// Centers the text vertically using the unit size cached by
					// UpdateSizeAndFontMetrics.
					richText.draw(die.Graphics, die.Bounds.X + SystemInformation.Border3DSize.Width, die.Bounds.Y + (die.Bounds.Height - item.itemSize.Height)/2,  0,  0);
				}
				die.DrawFocusRectangle();
			}
		}

		/// <summary>
		/// One combo box item: unit text, label text and the measured size of the unit text.
		/// </summary>
		private class UnitEntry{ 
			internal String unitText;
			internal String labelText;
			internal Size itemSize;

			internal UnitEntry( String labelText, String unitText){ 
				this.labelText = labelText;
				this.unitText = unitText;
			}
		}

		private void comboBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs die) {
		}

	}
}
