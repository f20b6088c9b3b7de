using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// The command bars read each UICommand's text from the resource that UICommand's type initializer loads.
	public class UICommandTests
	{
		[Fact]
		public void StandardCommandsGetTheirTextsFromTheEmbeddedResource()
		{
			Assert.Equal("Save", UICommandManager.GetCommandData(UICommand.SAVE).Text);
			Assert.Same(UICommand.SAVE, UICommandManager.getCommand("save"));
		}
	}
}
