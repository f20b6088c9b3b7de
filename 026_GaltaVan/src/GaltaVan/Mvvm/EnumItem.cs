/*
 * Defines value-and-label pairs for listing choices in XAML, plus a converter that holds a
 * collection of such pairs. Each item's Text is the explicitly set string if there is one;
 * otherwise it is the ToString of DisplayValue, or of Value when DisplayValue is null. ToString
 * returns that same Text. The generic variant types Value as T and boxes it for this fallback. The
 * converter returns its input unchanged in both directions.
 */
using System;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace GaltaVan.Mvvm
{
	[ContentProperty("DisplayValue")]
	[Serializable]
	public class EnumItem
	{
		public EnumItem(object value, string text)
		{
			this.Value = value;
			this.Text = text;
		}

		public EnumItem()
		{
		}


		[Localizability(LocalizationCategory.None, Readability = Readability.Readable, Modifiability = Modifiability.Unmodifiable)]
		public object Value
		{
			get;
			set;
		}

		[Localizability(LocalizationCategory.None)]
		public object DisplayValue { get; set; }

		[Localizability(LocalizationCategory.Text)]
		public string Text
		{
			get
			{
				// An explicit Text wins even when it is an empty string, and only null falls
				// through. Example: Value = 3 with no DisplayValue and no Text gives "3".
				if (this.m_text != null)
					return this.m_text;
				object displayValue = this.DisplayValue ?? this.Value;
				return displayValue != null ? displayValue.ToString() : null;
			}
			set { this.m_text = value; }
		}

		/// <summary>
		/// Reports only an explicitly set string, so it stays false when Text is derived from
		/// DisplayValue or Value.
		/// </summary>
		public bool HasText { get { return this.m_text != null; } }

		public override string ToString()
		{
			return this.Text;
		}

		#region implementation

		private string m_text;

		#endregion
	}

	[ContentProperty("DisplayValue")]
	[Serializable]
	public class EnumItem<T>
	{
		public EnumItem(T value, string text)
		{
			this.Value = value;
			this.Text = text;
		}

		public EnumItem()
		{
		}


		[Localizability(LocalizationCategory.None, Readability = Readability.Readable, Modifiability = Modifiability.Unmodifiable)]
		public T Value
		{
			get;
			set;
		}

		[Localizability(LocalizationCategory.None)]
		public object DisplayValue { get; set; }

		[Localizability(LocalizationCategory.Text)]
		public string Text
		{
			get
			{
				if (this.m_text != null)
					return this.m_text;
				// The cast boxes Value so that ?? can fall back from DisplayValue. A boxed
				// non-nullable value type is never null, so such a Value always yields text.
				object displayValue = this.DisplayValue ?? (object)this.Value;
				return displayValue != null ? displayValue.ToString() : null;
			}
			set { this.m_text = value; }
		}

		public bool HasText { get { return this.m_text != null; } }

		public override string ToString()
		{
			return this.Text;
		}

		#region implementation

		private string m_text;

		#endregion
	}

	public class EnumItemConverter : DependencyObject, IValueConverter
	{
		public EnumItemConverter()
		{
			this.Items = new ObservableCollection<EnumItem>();
		}

		[Bindable(true)]
		public ObservableCollection<EnumItem> Items
		{
			get;
			set;
		}

		#region interface IValueConverter

		/// <summary>
		/// Returns the input as is, and the Items collection plays no part in either direction.
		/// </summary>
		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}

		#endregion
	}
}
