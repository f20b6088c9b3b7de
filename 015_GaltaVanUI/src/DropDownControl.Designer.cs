using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;


using GaltaVan.Collections;

namespace GaltaVan.UI
{
	[Designer( typeof( DropDownControl.Designer ) )]
	public abstract partial class DropDownControl : BorderedControl
	{
		internal sealed class Designer : ControlDesigner
		{
			protected override bool GetHitTest( System.Drawing.Point pt )
			{
				return ( (DropDownControl)Control ).getComboRect().Contains( pt );
			}
		}
	}
}
