/*
 * Holds the bindable state of one grid band: its captions, its fixed and visibility flags, and its
 * columns. Each setter compares against the current value and raises PropertyChanged only on a
 * real change, so assigning the same value refreshes no binding. The text-based caption setters
 * replace the FieldCaption object and notify both the text and the object property. Visible and
 * Available each also notify ActualVisible, which combines the two.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using DevExpress.Mvvm.POCO;

namespace GaltaVan.NetMemProfiler.ViewModels
{
	public class BandVM : INotifyPropertyChanged
	{
		private FieldCaption caption;
		private FieldCaption chooserCaption;
		private readonly string name;
		private bool visible;
		private bool available;
		private bool isFixed;
		private IList<ColumnVM> columns;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A new band starts visible and available, so ActualVisible is true until either flag is
		/// cleared.
		/// </summary>
		public BandVM( string name )
		{
			this.name = name;
			this.visible = true;
			this.available = true;
		}

		public string Name
		{
			get { return this.name; }
		}

		public bool IsFixed
		{
			get { return this.isFixed; }
			set
			{
				if( this.isFixed != value )
				{
					this.isFixed = value;
					this.RaisePropertyChanged( "IsFixed" );
				}
			}
		}

		public FieldCaption Caption
		{
			get
			{
				return this.caption;
			}

			set
			{
				if( this.caption != value )
				{
					this.caption = value;
					this.RaisePropertyChanged( "Caption" );
				}
			}
		}

		public string CaptionText
		{
			get
			{
				if( this.caption == null )
					return string.Empty;
				return this.caption.Text;
			}
			set
			{
				// Compares through the getter, so a null caption counts as the empty string.
				// Assigning "" to a band with no caption does nothing, while any other text builds
				// a new FieldCaption.
				if( this.CaptionText != value )
				{
					// Replaces the caption object rather than changing it, so code holding the old
					// FieldCaption still sees the old text.
					this.caption = new FieldCaption( value );
					this.RaisePropertyChanged( "CaptionText" );
					this.RaisePropertyChanged( "Caption" );
				}
			}
		}

		public FieldCaption ChooserCaption
		{
			get
			{
				return this.chooserCaption;
			}

			set
			{
				if( this.chooserCaption != value )
				{
					this.chooserCaption = value;
					this.RaisePropertyChanged( "ChooserCaption" );
				}
			}
		}

		public string ChooserCaptionText
		{
			get
			{
				if( this.chooserCaption == null )
					return string.Empty;
				return this.chooserCaption.Text;
			}
			set
			{
				if( this.ChooserCaptionText != value )
				{
					this.chooserCaption = new FieldCaption( value );
					this.RaisePropertyChanged( "ChooserCaptionText" );
					this.RaisePropertyChanged( "ChooserCaption" );
				}
			}
		}

		public IList<ColumnVM> Columns
		{
			get
			{
				return this.columns;
			}

			set
			{
				if( this.columns != value )
				{
					// Each non-null column in the new list gets this band as its parent, and null
					// entries are skipped. The loop runs only on assignment, so columns added to
					// the same list later get no parent from here.
					this.columns = value;

					if( this.columns != null )
					{
						foreach( var col in this.columns )
						{
							if( col != null )
								col.ParentBand = this;
						}
					}

					this.RaisePropertyChanged( "Columns" );
				}
			}
		}

		public bool Visible
		{
			get
			{
				return this.visible;
			}

			set
			{
				if( this.visible != value )
				{
					this.visible = value;
					this.RaisePropertyChanged( "Visible" );
					this.RaisePropertyChanged( "ActualVisible" );
				}
			}
		}

		public bool Available
		{
			get
			{
				return this.available;
			}

			set
			{
				if( this.available != value )
				{
					this.available = value;
					this.RaisePropertyChanged( "Available" );
					this.RaisePropertyChanged( "ActualVisible" );
				}
			}
		}

		/// <summary>
		/// Change notification for this property is raised whenever Visible or Available changes.
		/// </summary>
		public bool ActualVisible
		{
			get
			{
				return this.visible && this.available;
			}
		}

		/// <summary>
		/// CallerMemberName would supply the name, but every call in this class passes one
		/// explicitly. Nothing happens when no handler is attached.
		/// </summary>
		protected void RaisePropertyChanged( [CallerMemberName] string propertyName = null )
		{
			if( this.PropertyChanged != null )
			{
				this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}
	}
}
