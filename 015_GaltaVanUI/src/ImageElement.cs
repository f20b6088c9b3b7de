/*
 * Models one image-bearing item with text, an enabled flag, a selected flag and per-state image
 * indices, plus the designer type converter that serializes it. While an ImageElement is attached
 * to an ImageElementSelector, its indices live in the selector and ImageIndices reads and writes
 * through it; setElementSelector moves them between the element's own field and the selector on
 * each attach or detach. ImageElementConverter exposes the four properties as descriptors and
 * emits an InstanceDescriptor using the shortest constructor that reproduces the element.
 */
namespace GaltaVan.UI
{
	using System.ComponentModel.Design.Serialization;
	using System.Reflection;
	using System;
	using System.ComponentModel;
	using System.Globalization;
	[TypeConverter(typeof(ImageElement.ImageElementConverter))]
	public class ImageElement
	{
		private string text;
		private bool selected;
		/// <summary>
		/// Defaults to true, so elements made by the parameterless or text-only constructor start
		/// enabled.
		/// </summary>
		private bool enabled = true;
		private StateImageIndices imageIndices;
		private ImageElementSelector selector;
		public ImageElement()
		{
		}
		public ImageElement(string text, bool selected, bool enabled, StateImageIndices indices)
		{
			this.text = text;
			this.selected = selected;
			this.enabled = enabled;
			this.imageIndices = indices;
		}
		public ImageElement(string text)
		{
			this.text = text;
		}
		public string Text
		{
			get
			{
				return text;
			}

			set
			{
				text = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}

			set
			{
				enabled = value;
				// Only Enabled notifies the selector; Text and Selected changes are not reported.
				if( selector != null )
					selector.ElementImageEnabledChanged( this );
			}
		}

		public bool Selected
		{
			get
			{
				return selected;
			}

			set
			{
				selected = value;
			}
		}

		public StateImageIndices ImageIndices
		{
			get
			{
				if( selector != null )
					return selector.getElementImageIndices( this );
				else
					return imageIndices;
			}

			set
			{
				if( selector != null )
					selector.setElementImageIndices( this, value );
				else
					imageIndices = value;
			}
		}
	
		public bool ShouldSerializeImageIndices()
		{
			// Only serialize image indices if not nothing and not autoassigning.
			return (ImageIndices != null) && (selector == null || !selector.AutoAssignStateIndices);
		}

		/// <summary>
		/// Detaching pulls the indices back from the old selector and clears its entry there;
		/// attaching then hands them to the new selector and nulls the local copy, so the indices
		/// are held either locally or in the selector, not both.
		/// </summary>
		internal void setElementSelector( ImageElementSelector selector )
		{
			if( this.selector != null )
			{
				imageIndices = this.selector.getElementImageIndices( this );
				this.selector.setElementImageIndices( this, null );
			}

			this.selector = selector;

			if( selector != null )
			{
				selector.setElementImageIndices( this, imageIndices );
				imageIndices = null;
			}
		}
		internal class ImageElementConverter:TypeConverter
		{
			protected class ImageElementProperty:SimplePropertyDescriptor
			{
				internal ImageElementProperty( string name, Type type ):base(typeof(ImageElement), name, type)
				{
				}
	
				public override object GetValue(object component)
				{
					// Dispatches on the descriptor's name; an unknown name throws here, while
					// SetValue ignores it.
					if( (string)Name == (string)"Text")
						return ((ImageElement)component).Text;
					else if( (string)Name == (string)"Enabled")
						return ((ImageElement)component).Enabled;
					else if( (string)Name == (string)"Selected")
						return ((ImageElement)component).Selected;
					else if( (string)Name == (string)"ImageIndices")
						return ((ImageElement)component).ImageIndices;
					else
						throw new InvalidOperationException("Illegal property name:" + Name);
				}
	
				public override void SetValue(object component, object value)
				{
					if( (string)Name == (string)"Text")
						((ImageElement)component).Text = (string)value;
					else if( (string)Name == (string)"Enabled")
						((ImageElement)component).Enabled = (bool)value;
					else if( (string)Name == (string)"Selected")
						((ImageElement)component).Selected = (bool)value;
					else if( (string)Name == (string)"ImageIndices")
						((ImageElement)component).ImageIndices = (StateImageIndices)value;
				}
			}

			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				return base.CanConvertFrom (context, sourceType);
			}

			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				if( destinationType == typeof(string) || destinationType == typeof(InstanceDescriptor))
					return true;
	
				return base.CanConvertTo(context, destinationType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				return base.ConvertFrom (context, culture, value);
			}
	
			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
			{
				if( destinationType == typeof(string))
				{
					// String conversion always yields this fixed label, whatever the element
					// contains.
					return "(ImageElement)";
				}
				else if( destinationType == typeof(InstanceDescriptor))
				{
					ImageElement element = (ImageElement)value;

					// Picks the four-argument constructor when indices should be written or
					// enabled/selected differ from their defaults, else the text-only one when
					// text is set, else the parameterless one. An element with text "A", enabled,
					// unselected and no serialized indices becomes new ImageElement("A").
					if( element.ShouldSerializeImageIndices() || !element.Enabled || element.Selected)
					{
						Type[] parameterTypes = {typeof(string), typeof(bool), typeof(bool), typeof(StateImageIndices)};
	
						MemberInfo convertToConstructor = typeof(ImageElement).GetConstructor(parameterTypes);
	
						// Passes null for indices that ShouldSerializeImageIndices rejects, such
						// as auto-assigned ones, so they are not written into the constructor
						// call.
						return new InstanceDescriptor(convertToConstructor, 
							new object[]{ element.Text, element.Selected, element.Enabled, element.ShouldSerializeImageIndices() ? element.ImageIndices : null});
					}
					else if( element.Text != null)
					{
						MemberInfo convertToConstructor = typeof(ImageElement).GetConstructor(new Type[]{typeof(string)});
	
						return new InstanceDescriptor(convertToConstructor, 
							new object[]{ element.Text});
					}
					else
					{
						MemberInfo convertToConstructor = typeof(ImageElement).GetConstructor(Type.EmptyTypes);
						return new InstanceDescriptor(convertToConstructor, null);
					}
					
				}
				return base.ConvertTo (context, culture, value, destinationType);
			}
	
			public override bool GetPropertiesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			/// <summary>
			/// Returns the same four descriptors for any value and ignores the attribute filter.
			/// </summary>
			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
			{
				PropertyDescriptor[] props = new PropertyDescriptor[]
					{
						new ImageElementProperty("Text", typeof(string)),
						new ImageElementProperty("Enabled", typeof(bool)),
						new ImageElementProperty("Selected", typeof(bool)),
						new ImageElementProperty("ImageIndices", typeof(StateImageIndices))
					};
				return new PropertyDescriptorCollection( props );
			}
		}
	}
}
