/*
 * Radio button that, on click, checks itself and unchecks every other RadioButton in the same
 * parent; clicks are ignored while Readonly is set.
 */
using System;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public class TaggedRadioButton : RadioButton
	{
		private bool isReadonly;
		public TaggedRadioButton()
		{
			this.AutoCheck = false;
		}
		public bool Readonly
		{
			get { return isReadonly; }
			set { isReadonly = value; }
		}

		protected override void OnClick(EventArgs e)
		{
			if (isReadonly)
			{
				// Skipping base.OnClick also keeps Click handlers from running.
				return;
			}
			this.Checked = true;
			if (this.Parent != null)
			{
				foreach (Control control in this.Parent.Controls)
				{
					RadioButton sibling = control as RadioButton;
					if (sibling != null && sibling != this)
					{
						sibling.Checked = false;
					}
				}
			}
			base.OnClick(e);
		}
	}
}
