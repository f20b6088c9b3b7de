/*
 * Handles the show-details command for one child presenter j on behalf of presenter i. When
 * instance entries are selected, it shows their details. When none are selected but j is a grouped
 * presenter with exactly one group selected, it opens a view whose filter combines that group's
 * type with the current filter. The update handler enables the command under the same two
 * conditions.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.UI;
namespace ProfilerUi
{
    internal sealed partial class TypeInstancesPresenter
    {
        private sealed partial class SingleTypeCommandHandler
        {
            internal SingleTypeCommandHandler()
            {
            }

            public void ExecuteShowDetails(object b, ProcessUICommandEventArgs g)
            {
                var list = this.j.J();
                if (list.Length > 0)
                {
                    this.i.ShowDetails(this.j, list);
                }
                else if (this.j is xk)
                {
                    // Perhaps group items are selected, not items
                    var groupedPresenter = this.j as xk;
                    var selectedItems = groupedPresenter.E();
                    if (selectedItems.Length == 1)
                    {
                        var item = selectedItems[0];
                        // The single group's type is wrapped with i.N, then combined with
                        // i.f.Filter.Definition before being passed to JW.
                        var itemFilterDefinition = new SingleTypeInstancesFilterDefinition(new GaltaVan.Profiler.PersistableType(this.i.N, item.Type));
                        var showFilterDef =
                            TypeInstancesFilterDefinition.Combine(itemFilterDefinition, this.i.f.Filter.Definition);
                        this.i.C.JW(showFilterDef, true, true);
                    }
                }

                // Handled is set in every case, including when nothing could be shown.
                g.Handled = true;
            }

            public void UpdateShowDetails(object b, UpdateUICommandEventArgs g)
            {
				var list = this.j.J();
                if (list.Length > 0)
                {
                    g.CommandUpdater.Enabled = true;
                }
                else if (this.j is xk)
                {
                    // Perhaps group items are selected, not items
                    var groupedPresenter = this.j as xk;
                    var selectedItems = groupedPresenter.E();
                    if (selectedItems.Length == 1)
                    {
                        // The text is changed only for the single-group case; with entries
                        // selected, the existing text is kept.
                        g.CommandUpdater.Text = "Show details";
                        g.CommandUpdater.Enabled = true;
                    }
                }

                g.Handled = true;
            }
        }
    }
}
