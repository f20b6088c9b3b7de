using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.WinForms
{
	// The runtime version dialog of an imported memory dump: the SOS.dll path box shows and edits the settings' SosFile.
	public class DumpRuntimeVersionDialogTests
	{
		[Fact]
		public void TheSosPathIsShownFromAndKeptInTheSettings()
		{
			using (var dialog = new DumpRuntimeVersionDialog())
			{
				var settings = new DataAccessLibrarySettings { SosFile = @"C:\old\sos.dll" };
				dialog.Settings = settings;
				dialog.Show();
				Control sosEdit = dialog.Controls.Find("sosEdit", true)[0];
				Assert.Equal(@"C:\old\sos.dll", sosEdit.Text);

				sosEdit.Text = @"C:\dump\sos.dll";

				Assert.Equal(@"C:\dump\sos.dll", dialog.Settings.SosFile);
				dialog.Close();
				Application.DoEvents();
			}
		}
	}
}
