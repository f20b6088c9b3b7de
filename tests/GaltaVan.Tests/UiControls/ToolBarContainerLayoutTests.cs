using System.Windows.Forms;
using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.UiControls
{
	// The tool bar container's flow layout: tool bars flow left to right, wrap to a new row when the
	// next one passes the width, sit vertically centred in their row below the divider line, and the
	// container grows to the height of all rows.
	public class ToolBarContainerLayoutTests
	{
		[Fact]
		public void BarsWrapIntoCentredRowsAndTheContainerTakesTheirHeight()
		{
			using (var container = new ToolBarContainer { Width = 100 })
			{
				var tall = new Control { Width = 40, Height = 20 };
				var low = new Control { Width = 40, Height = 10 };
				var wrapped = new Control { Width = 40, Height = 20 };
				container.Controls.AddRange(new[] { tall, low, wrapped });
				container.PerformLayout();

				Assert.Equal(new System.Drawing.Point(0, 1), tall.Location);
				Assert.Equal(new System.Drawing.Point(40, 6), low.Location);
				Assert.Equal(new System.Drawing.Point(0, 21), wrapped.Location);
				Assert.Equal(41, container.Height);

				// Without the divider the rows start at the top edge.
				container.Divider = false;
				container.PerformLayout();
				Assert.Equal(0, tall.Top);
				Assert.Equal(40, container.Height);
			}
		}
	}
}
