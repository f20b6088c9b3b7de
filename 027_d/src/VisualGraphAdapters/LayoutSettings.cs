/*
 * Holds six numeric layout settings and raises PropertyChanged with the property's own name
 * whenever a setter receives a value different from the current one, so bound views refresh only
 * on real changes.
 */
using System.ComponentModel;

namespace VisualGraphAdapters
{
	public class LayoutSettings : INotifyPropertyChanged
	{
		/// <summary>
		/// Defaults: sizes 200 to 400, size ratio 0.8, zoom 1, norm power 2 and inner ratio 0.5.
		/// </summary>
		public LayoutSettings()
		{
			this.minSize = 200;
			this.maxSize = 400;
            this.sizeRatio = 0.8;
            this.zoomFactor = 1;
            this.normPower = 2;
            innerRatio = 0.5;
		}

		public double ZoomFactor
		{
			get { return this.zoomFactor; }
			set
			{
				// Assigning the current value stores nothing and fires no event; every other
				// setter follows the same pattern.
				if (this.zoomFactor != value)
				{
					this.zoomFactor = value;
					OnPropertyChanged("ZoomFactor");
				}
			}
		}

		public double MinSize
		{
			get { return this.minSize; }
			set
			{
				if (this.minSize!= value)
				{
					this.minSize= value;
					OnPropertyChanged("MinSize");
				}
			}
		}

		public double MaxSize
		{
			get { return this.maxSize; }
			set
			{
				if (this.maxSize != value)
				{
					this.maxSize = value;
					OnPropertyChanged("MaxSize");
				}
			}
		}

		public double SizeRatio
		{
			get { return this.sizeRatio; }
			set
			{
				if (this.sizeRatio != value)
				{
					this.sizeRatio = value;
                    OnPropertyChanged("SizeRatio");
				}
			}
		}

		public double InnerRatio
		{
			get { return this.innerRatio; }
			set
			{
				if (this.innerRatio != value)
				{
					this.innerRatio = value;
					OnPropertyChanged("InnerRatio");
				}
			}
		}

        public double NormPower
		{
			get { return this.normPower; }
			set
			{
                if (this.normPower != value)
				{
                    this.normPower = value;
                    OnPropertyChanged("NormPower");
				}
			}
		}

		/// <summary>
		/// The null check skips raising the event when no handler is subscribed.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this,
				   new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private double zoomFactor;
		private double minSize;
		private double maxSize;
		private double sizeRatio;
		private double innerRatio;
		private double normPower;
	}
}
