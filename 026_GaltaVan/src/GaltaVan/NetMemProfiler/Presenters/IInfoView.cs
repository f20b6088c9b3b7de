/*
 * View with formatted header and contents text, plain-text copy strings where CopyText may be
 * null, and a LinkClick event.
 */
using System;
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IInfoView
    {
        FormattedText HeaderText { get; set; }

        FormattedText ContentsText { get; set; }

        string? CopyText { get; set; }

        string ContentsCopyText { get; set; }

        event EventHandler<InfoLinkEventArgs> LinkClick;
    }
}
