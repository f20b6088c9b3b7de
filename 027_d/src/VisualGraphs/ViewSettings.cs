/*
 * Holds six numeric view settings with their defaults and reports changes through
 * INotifyPropertyChanged. Each setter stores into its backing field and raises PropertyChanged
 * with the property's name, but only when the value actually differs. Handlers are added and
 * removed without locks.
 */
using System;
using System.Collections.Generic;
using GaltaVan;
using GaltaVan.Collections.Generic;
using GaltaVan.ComponentModel;
using GaltaVan.UI;
using GaltaVan.UI.ComponentModel;
using GaltaVan.Util;

namespace VisualGraphs
{
	public partial class ViewSettings : System.ComponentModel.INotifyPropertyChanged
	{
		#region ZoomFactor

		public double ZoomFactor
		{
			get
			{
				return this.i;
			}
			set
			{
				// Assigning an equal value raises no event. Because NaN never equals itself,
				// assigning NaN raises the event every time.
				if ( this.i != value )
				{
					this.i = value;
					this.OnPropertyChanged( "ZoomFactor" );
				}
			}
		}

		#endregion // ZoomFactor

		#region MinSize

		public double MinSize
		{
			get
			{
				return this.S;
			}
			set
			{
				if ( this.S != value )
				{
					this.S = value;
					this.OnPropertyChanged( "MinSize" );
				}
			}
		}

		#endregion // MinSize

		#region MaxSize

		public double MaxSize
		{
			get
			{
				return this.R;
			}
			set
			{
				if ( this.R != value )
				{
					this.R = value;
					this.OnPropertyChanged( "MaxSize" );
				}
			}
		}

		#endregion // MaxSize

		#region SizeRatio

		public double SizeRatio
		{
			get
			{
				return this.m;
			}
			set
			{
				if ( this.m != value )
				{
					this.m = value;
					this.OnPropertyChanged( "SizeRatio" );
				}
			}

		}

		#endregion // SizeRatio

		#region InnerRatio

		public double InnerRatio
		{
			get
			{
				return this.B;
			}
			set
			{
				if ( this.B != value )
				{
					this.B = value;
					this.OnPropertyChanged( "InnerRatio" );
				}
			}
		}

		#endregion // InnerRatio

		#region NormPower

		public double NormPower
		{
			get
			{
				return this.T;
			}
			set
			{
				if ( this.T != value )
				{
					this.T = value;
					this.OnPropertyChanged( "NormPower" );
				}
			}
		}

		#endregion // NormPower

		private void OnPropertyChanged(
			string propertyName )
		{
			// With no subscriber W is null and nothing is raised. The event args carry the name
			// the setter passed in.
			if ( this.W != null )
			{
				this.W( this, new System.ComponentModel.PropertyChangedEventArgs( propertyName ) );
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				System.ComponentModel.PropertyChangedEventHandler originalPropertyChangedHandler;
				// This is a lock-free subscribe: the combined delegate is written only if W still
				// holds the value it was built from. If another thread changed W in between,
				// CompareExchange returns that newer value and the loop retries with it.
				System.ComponentModel.PropertyChangedEventHandler assumedPropertyChangedHandler = this.W;

				do
				{
					originalPropertyChangedHandler = assumedPropertyChangedHandler;
					System.ComponentModel.PropertyChangedEventHandler newPropertyChangedHandler = ( System.ComponentModel.PropertyChangedEventHandler )Delegate.Combine( originalPropertyChangedHandler, value );
					assumedPropertyChangedHandler = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>( ref this.W, newPropertyChangedHandler, originalPropertyChangedHandler );
				}
				while ( assumedPropertyChangedHandler != originalPropertyChangedHandler );
			}
			remove
			{
				System.ComponentModel.PropertyChangedEventHandler originalPropertyChangedHandler;
				System.ComponentModel.PropertyChangedEventHandler assumedPropertyChangedHandler = this.W;

				do
				{
					originalPropertyChangedHandler = assumedPropertyChangedHandler;
					// This is the same retry loop as add. Removing a handler that is not
					// subscribed leaves the chain unchanged.
					System.ComponentModel.PropertyChangedEventHandler newPropertyChangedHandler = ( System.ComponentModel.PropertyChangedEventHandler )Delegate.Remove( originalPropertyChangedHandler, value );
					assumedPropertyChangedHandler = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>( ref this.W, newPropertyChangedHandler, originalPropertyChangedHandler );
				}
				while ( assumedPropertyChangedHandler != originalPropertyChangedHandler );
			}
		}

		public ViewSettings()
		{
			// The defaults are MinSize 200, MaxSize 400, SizeRatio 0.8, ZoomFactor 1, NormPower 2
			// and InnerRatio 0.5. They are assigned to the fields directly, so no events fire
			// during construction.
			this.S = 200;
			this.R = 400;
			this.m = 0.8;
			this.i = 1;
			this.T = 2;
			this.B = 0.5;
		}
	}
}
