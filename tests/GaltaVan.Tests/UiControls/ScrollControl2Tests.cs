using System.Drawing;
using System.Windows.Forms;
using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.UiControls
{
	// The scroll bars a ScrollControl2 decides on before its window exists: a vertical bar set to
	// ALWAYS is kept, and contents that fit beside it need no horizontal bar.
	public class ScrollControl2Tests
	{
		sealed class Probe : ScrollControl2
		{
			public Size Contents;
			protected override Size GetContentsSize(Rectangle clientRect) { return Contents; }
			public bool[] Adjust() { AdjustScrollbars(); return new[] { getHScroll(), getVScroll() }; }
		}

		[Fact]
		public void AnAlwaysVerticalBarStaysAndFittingContentsGetNoHorizontalBar()
		{
			using (var control = new Probe { Size = new Size(200, 100), VerticalVisible = ScrollBarVisible.ALWAYS })
			{
				control.Contents = new Size(control.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 5, 50);
				Assert.Equal(new[] { false, true }, control.Adjust());
			}
		}
	}
}
