using System.Windows.Forms;
using GaltaVan.UI;
using GaltaVan.UI.Plots;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// Resources that the WinForms screens load from the assembly at run time.
	public class UIResourcesTests
	{
		/// <summary>
		/// The text is the same on both, so the only width difference comes from the menu. It must
		/// be exactly 2 + 7 = 9.
		/// </summary>
		[Fact]
		public void LegendWithMenuMakesRoomForTheDropDownArrowImage()
		{
			using (LegendCheckbox plain = new LegendCheckbox(), withMenu = new LegendCheckbox())
			{
				plain.Text = withMenu.Text = "Heap";
				withMenu.DropDownMenu = new ContextMenu();
				plain.trim();
				withMenu.trim();
				Assert.Equal(plain.Width + 2 + 7, withMenu.Width);
			}
		}

		[Fact]
		public void PlotCommandsGetTheirTextsWhenAPlotHelperRegistersThem()
		{
			// The command texts are registered as a side effect of building the helper. The helper
			// itself is not kept.
			new PlotContainerHelper(new Plot());
			Assert.Equal("Zoom In", UICommandManager.GetCommandData(Plots.PlotCommands.ZoomIn).Text);
		}
	}
}
