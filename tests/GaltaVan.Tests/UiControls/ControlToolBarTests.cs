using System.Drawing;
using System.Windows.Forms;
using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.UiControls
{
	// The outlook bar's tool bar, created under Mono/Xvfb: its buttons flow left to right and
	// wrap to a new row (below the tallest button) when the next one would reach the right margin.
	public class ControlToolBarTests
	{
		[Fact]
		public void ButtonsWrapAtTheRightMarginAndVerticalAutoResizeTakesAllRows()
		{
			using (var form = new Form())
			{
				var bar = new ControlToolBar { Width = 300, Height = 400, HorizontalMargin = 10, HorizontalSpacing = 10, VerticalMargin = 5, VerticalSpacing = 5 };
				var buttons = new[] { new ControlToolBarButton(), new ControlToolBarButton(), new ControlToolBarButton() };
				bar.Buttons = buttons;
				form.Controls.Add(bar);
				form.Show();
				foreach (var b in buttons)
					b.Size = new Size(100, 40);
				bar.AutoResize = AutoResize.VERTICAL;

				Assert.Equal(new Point(10, 5), buttons[0].Location);
				Assert.Equal(new Point(120, 5), buttons[1].Location);
				Assert.Equal(new Point(10, 50), buttons[2].Location);
				Assert.Equal(95, bar.Height);
			}
		}
	}
}
