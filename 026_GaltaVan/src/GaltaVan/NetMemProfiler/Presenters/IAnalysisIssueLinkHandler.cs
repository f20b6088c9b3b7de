/*
 * Resolves display information for an issue link using a format provider, and handles clicks on
 * issue links.
 */
using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IAnalysisIssueLinkHandler
	{
		IssueLinkInformation GetIssueLinkInformation( IssueLinkTag issueLinkTag, bool isDetailsLink, IFormatProvider formatProvider );

        void HandleIssueLinkClick(IssueLinkTag issueLink);
	}
}
