using System;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed.DebugInfo;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;

namespace GaltaVan.Tests.Presenters
{
	/// <summary>
	/// Hovering a frame's source mark in the call stack view runs the presenter's tooltip command,
	/// which gives the tooltip the frame's source document only when it has a path.
	/// </summary>
	public class CallStackToolTipTests
	{
		/// <summary>
		/// Stub function whose only behaviour that matters is its source info; its strings are
		/// fixed placeholders.
		/// </summary>
		private sealed class Function : FunctionBase
		{
			private readonly MethodSourceInfo sourceInfo;

			internal Function(MethodSourceInfo sourceInfo)
				: base(1, null)
			{
				this.sourceInfo = sourceInfo;
			}

			public override MethodSourceInfo SourceInfo => this.sourceInfo;

			/// <summary>
			/// Needed only because the base declares it; the tooltip does not use parameters.
			/// </summary>
			public override string GetParametersString(SyntaxLanguage language) => "";

			public override string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language) => "F";
		}

		private sealed class Frame : ICallStackFrame
		{
			internal Frame(string documentPath)
			{
				Function = new Function(new MethodSourceInfo(documentPath, 12, MethodSourceInfoLocation.Local));
			}

			public FunctionBase Function { get; }

			public int LineNumber => 12;
		}

		[Fact]
		public void SourceToolTipIsTheSourceOfFramesWithADocument()
		{
			var viewModel = new CallStackFramesViewModel();
			// Built only for its effect on the view model: the presenter sets
			// ShowSourceToolTipCommand, which is null-forgiven below.
			new CallStackPresenter(null, viewModel);
			var withDocument = new DynamicToolTipCommandParameter(new CallStackFrameItem(viewModel, new Frame("/src/Shape.cs"), "F", "A"));
			// An empty document path stands for a frame without source.
			var withoutDocument = new DynamicToolTipCommandParameter(new CallStackFrameItem(viewModel, new Frame(""), "F", "A"));

			viewModel.ShowSourceToolTipCommand!.Execute(withDocument);
			viewModel.ShowSourceToolTipCommand.Execute(withoutDocument);

			Assert.IsAssignableFrom<ShowSourceViewModel>(withDocument.ToolTip);
			// With no document path the command leaves the tooltip unset.
			Assert.Null(withoutDocument.ToolTip);
		}

		/// <summary>
		/// Bare session that serves only as the process owner.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
		}

		// A cut stack of one frame shows that frame and the truncation mark; skipping both leaves
		// the view empty.
		[Fact]
		public void SkippingEveryItemOfACutStackShowsNoFrames()
		{
			var process = new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true));
			process.AddCallStack(new CallStackId(1), new CallStackFrame(SpecialFunction.MergedFunction, 10), CallStackId.Empty);
			// Stack 2 is a truncated frame whose caller is stack 1, a merged frame.
			process.AddCallStack(new CallStackId(2), new CallStackFrame(SpecialFunction.TruncatedFunction, 20), new CallStackId(1));
			var stack = new CallStack(process);
			stack.SetCallStackId(new CallStackId(2));
			var viewModel = new CallStackFramesViewModel();
			// SkipFrames of 2 covers the shown frame and the truncation mark.
			var presenter = new CallStackPresenter(null, viewModel) { Process = process, SkipFrames = 2 };

			presenter.CallStack = ConstructedCallStack.Create(stack, 1);

			Assert.Empty(viewModel.Frames);
		}
	}
}
