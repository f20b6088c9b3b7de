/*
 * Exercises ProgressViewControl's label, the internal StdProgressView over either a DevExpress
 * ProgressBarControl or a plain WinForms ProgressBar, and ProfilerWaitForm following an AsyncOp's
 * progress. StdProgressView and the ProgressLabel property are not public, so the tests reach them
 * by reflection. The forms run without a message loop of their own, so the tests pump messages by
 * hand.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.WinForms
{
	// The progress views over the DevExpress WinForms editors, created under Mono/Xvfb.
	public class ProgressViewTests
	{
		/// <summary>
		/// Instance members of any visibility, used to find the nonpublic ProgressLabel property
		/// and to reach StdProgressView's constructor whatever its access.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		[Fact]
		public void ProgressViewControlShowsItsLabelTextAndTakesNewOnes()
		{
			using (var view = new ProgressViewControl())
			{
				var label = (LabelControl)view.Controls.Find("progressLabel", true)[0];
				Assert.IsType<PanelControl>(label.Parent);
				Assert.Equal("Performing operation, please wait...", label.Text);

				PropertyInfo progressLabel = typeof(ProgressViewControl).GetProperty("ProgressLabel", Any);
				progressLabel.SetValue(view, "Collecting snapshot");
				Assert.Equal("Collecting snapshot", label.Text);
				Assert.Equal("Collecting snapshot", progressLabel.GetValue(view));
			}
		}

		[Fact]
		public void StdProgressViewMovesTheProgressBarAndHidesItWhenThePositionIsUnknown()
		{
			using (var bar = new ProgressBarControl())
			using (var label = new LabelControl())
			using (var form = new Form())
			{
				form.Controls.Add(bar);
				form.Controls.Add(label);
				form.Show();
				Type type = typeof(ProgressViewControl).Assembly.GetType("GaltaVan.NetMemProfiler.Controls.StdProgressView");
				// The view starts hidden, so creating it already hides both controls it wraps.
				object view = Activator.CreateInstance(type, Any, null, new object[] { bar, label }, null);
				Assert.False(bar.Visible);
				Assert.False(label.Visible);

				type.GetProperty("Visible").SetValue(view, true);
				type.GetProperty("ProgressLabelText").SetValue(view, "Loading");
				type.GetProperty("ProgressPosition").SetValue(view, (int?)40);
				Assert.Equal(40, bar.Position);
				Assert.True(bar.Visible);
				Assert.Equal("Loading", label.Text);
				Assert.True(label.Visible);

				// A null position resets the bar to 0 and hides it, while the label stays shown.
				type.GetProperty("ProgressPosition").SetValue(view, null);
				Assert.Null(type.GetProperty("ProgressPosition").GetValue(view));
				Assert.Equal(0, bar.Position);
				Assert.False(bar.Visible);
				Assert.True(label.Visible);
			}
		}

		[Fact]
		public void StdProgressViewShowsAPlainProgressBarOnceThePositionIsKnown()
		{
			using (var bar = new ProgressBar())
			using (var form = new Form())
			{
				form.Controls.Add(bar);
				form.Show();
				Type type = typeof(ProgressViewControl).Assembly.GetType("GaltaVan.NetMemProfiler.Controls.StdProgressView");
				// No label is passed, so the view must work with the bar alone.
				object view = Activator.CreateInstance(type, Any, null, new object[] { bar, null }, null);
				type.GetProperty("Visible").SetValue(view, true);
				type.GetProperty("ProgressPosition").SetValue(view, (int?)40);
				Assert.Equal(40, bar.Value);
				Assert.True(bar.Visible);
			}
		}

		/// <summary>
		/// Exists only to raise OnProgressChanged with a Known progress carrying a message and a
		/// percentage.
		/// </summary>
		private sealed class ReportingOp : AsyncOp
		{
			internal ReportingOp(Task task) : base(task) { }

			internal void Report(string message, int? percentage)
			{
				OnProgressChanged(new OpProgress(message, ProgressType.Known, percentage, false, null));
			}
		}

		/// <summary>
		/// Processes queued window messages for about the given time, sleeping 10 ms between rounds
		/// so the loop doesn't spin.
		/// </summary>
		private static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		[Fact]
		public void WaitFormKeepsFollowingTheProgressAfterAPercentageIsReported()
		{
			var done = new TaskCompletionSource<bool>();
			var op = new ReportingOp(done.Task);
			// The first percentage is reported before the form exists, so the form starts from an
			// op that already carries progress.
			op.Report("Reading", 10);
			using (var form = new ProfilerWaitForm(op, null))
			{
				form.Show();
				Pump(400);

				op.Report("Comparing", 50);
				Pump(400);
				// The caption is read while the task is still running; it must show the second
				// message, not the first.
				string text = form.Text;
				done.SetResult(true);
				Pump(100);

				Assert.Equal("Comparing, please wait...", text);
			}
		}
	}
}
