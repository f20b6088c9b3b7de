using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory.Analysis;
using Xunit;

namespace GaltaVan.Tests.WinForms
{
	// Screens and presenters that read their texts and images from the shipped resources.
	public class ScreenResourcesTests
	{
		[Fact]
		public void AboutWindowOpensWithItsLabelsAndClosesWithOk()
		{
			// As the About command shows it: modal, closed here by its OK button.
			using (var about = new S.AboutForm())
			using (var timer = new Timer { Interval = 50 })
			{
				string[] texts = null;
				// ShowDialog blocks, so the labels are read and OK is clicked from a timer tick
				// inside the modal loop. Stopping the timer first keeps it from firing again.
				timer.Tick += (sender, e) =>
				{
					timer.Stop();
					texts = about.Controls.Cast<Control>().Select(c => c.Text).ToArray();
					((Button)about.AcceptButton).PerformClick();
				};
				timer.Start();

				// The accept button closes the form with OK.
				Assert.Equal(DialogResult.OK, about.ShowDialog());
				Assert.Contains("All rights reserved.", texts);
				Assert.Contains("Registered to:", texts);
				Assert.NotNull(about.BackgroundImage);
			}
		}

		[Fact]
		public void ConcurrentGcAttachMessageNamesTheProcessAndItsId()
		{
			using (var form = new ConcurrentGCAttachForm("App.exe", 1234))
			{
				// The label is looked up by its control name.
				string message = form.Controls.Find("msgLabel", true)[0].Text;
				Assert.Contains("App.exe", message);
				Assert.Contains("1234", message);
			}
		}

		[Fact]
		public void AnalysisLevelImagesComeFromTheResourcesAndErrorSharesTheSeriousWarningImage()
		{
			var error = (Bitmap)AnalysisIssuePresenter.GetAnalysisInfoLevelImage(AnalysisInfoLevel.Error);
			var serious = (Bitmap)AnalysisIssuePresenter.GetAnalysisInfoLevelImage(AnalysisInfoLevel.SeriousWarning);
			var warning = (Bitmap)AnalysisIssuePresenter.GetAnalysisInfoLevelImage(AnalysisInfoLevel.Warning);
			Assert.Equal(16, error.Width);
			// Error shares the serious warning image. A single pixel inside the 16-pixel image is
			// enough to tell the two apart from Warning.
			Assert.Equal(serious.GetPixel(8, 10), error.GetPixel(8, 10));
			Assert.NotEqual(warning.GetPixel(8, 10), error.GetPixel(8, 10));
			Assert.NotNull(AnalysisIssuePresenter.GetAnalysisInfoLevelImage(AnalysisInfoLevel.Pending));
			// None has no image, so it throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => AnalysisIssuePresenter.GetAnalysisInfoLevelImage(AnalysisInfoLevel.None));
		}
	}
}
