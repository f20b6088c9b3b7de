/*
 * Keeps the referers tree state given at construction and exposes it read-only, as a
 * DetailsPresenterState.
 */
using System.Xml.Serialization;

namespace GaltaVan.NetMemProfiler.Presenters
{
	internal class ReferencesViewState : DetailsPresenterState
	{
		private ViewModels.TreeViewState m_referersTreeState;

		internal ReferencesViewState(ViewModels.TreeViewState referersTreeState)
		{
			// No null check is made, so a null state is stored and later returned unchanged.
			this.m_referersTreeState = referersTreeState;
		}

		internal ViewModels.TreeViewState ReferersTreeState => m_referersTreeState;
	}
}
