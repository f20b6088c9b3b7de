/*
 * Progress display contract: a presenter sets the label, a nullable position, the pending state
 * and whether cancel is allowed, and listens for calculate-now and cancel clicks.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IProgressView
    {
        bool Visible { get; set; }

        string ProgressLabelText { get; set; }

        int? ProgressPosition { get; set; }

        bool ProgressPending { get; set; }

        bool AllowCancel { get; set; }

        event EventHandler CalculateNowClick;

        event EventHandler CancelClick;

    }
}
