using System.Linq;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.Settings;
using Xunit;

namespace GaltaVan.Tests.WinForms
{
	// The property pages dialog: one page shows at a time, the one selected in the tree.
	public class ProjectPropertiesFormTests
	{
		[Fact]
		public void ThePageShownBeforeThePageSetChanges_StaysTheOnlyOneShown()
		{
			using (var form = new ProjectPropertiesForm())
			{
				form.PagesSet = PropertyPagesSet.SessionSettings;
				form.Show();
				TreeView tree = (TreeView)form.Controls.Find("treeView", true)[0];
				TreeNode last = tree.Nodes[0].Nodes.Cast<TreeNode>().Last();
				// Selecting the last node of the first group shows that node's page.
				tree.SelectedNode = last;

				// Changing the page set must not show a second page beside the selected one.
				form.PagesSet = PropertyPagesSet.Default;

				Control page = (Control)last.Tag;
				Assert.Equal(new[] { page }, page.Parent.Controls.Cast<Control>().Where(c => c.Visible));
				Assert.Same(page, tree.SelectedNode.Tag);
				form.Close();
				// Lets the close be processed before the form is disposed.
				Application.DoEvents();
			}
		}
	}
}
