/*
 * Static helpers for control trees and tab controls: recursive enabling, moving tab pages between
 * TabControls at a given position, replacing a container's content with one fill-docked child, and
 * post-order traversal of children.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public sealed class UIUtil
	{
		private UIUtil()
		{
		}

		public static void setEnabledRecursive(Control ctrl, bool enable)
		{
			// Enables a parent before its children and disables children before their parent, so
			// every control's own Enabled value ends up equal to enable.
			if (enable)
				ctrl.Enabled = true;
			foreach (Control child in ctrl.Controls)
				setEnabledRecursive(child, enable);
			if (!enable)
				ctrl.Enabled = false;
		}

		public static void TransferTabPage(TabControl target, int dstIndex, TabControl source, int srcIndex)
		{
			Control srcTabPage = source.Controls[srcIndex];
			source.Controls.RemoveAt(srcIndex);
			// dstIndex must lie between 0 and the target's page count. The pages from dstIndex on
			// are lifted off from the end and re-added after the moved page, so target A,B,C with
			// dstIndex 1 becomes A,X,B,C.
			Control[] targetTabPages = new Control[target.Controls.Count - dstIndex];
			int i = targetTabPages.Length;
			while (--i >= 0)
			{
				targetTabPages[i] = target.Controls[dstIndex + i];
				target.Controls.RemoveAt(dstIndex + i);
			}

			target.Controls.Add(srcTabPage);

			for (i = 0; i < targetTabPages.Length; i++)
				target.Controls.Add(targetTabPages[i]);

		}

		public static void TransferTabPage(TabControl target, int dstIndex, TabControl source, TabPage tabPage)
		{
			int isrc = source.Controls.IndexOf(tabPage);
			if (isrc < 0)
			{
				throw new System.ArgumentException("TabPage is not a child of TabControl");
			}
			// -----------------------------------------------------------------
			// transfer
			// -----------------------------------------------------------------
			TransferTabPage(target, dstIndex, source, isrc);
		}

		public static void addTabPages(TabControl target, TabControl source)
		{
			Control[] tabPages = new Control[source.Controls.Count];
			source.Controls.CopyTo(tabPages, 0);
			source.Controls.Clear();
			target.Controls.AddRange(tabPages);
		}

		public static void SetFilledChild(Control dest, Control child)
		{
			int i = dest.Controls.Count;
			// Walks from the end because each disposed child leaves the collection.
			while (--i >= 0)
			{
				Control child2 = dest.Controls[i];
				child2.Dispose();
			}
			if (child != null)
			{
				if (child is Form)
				{
					Form formChild = (Form)child;
					formChild.TopLevel = false;
					formChild.FormBorderStyle = FormBorderStyle.None;
					formChild.Visible = true;
				}
				child.Dock = DockStyle.Fill;
				dest.Controls.Add(child);
			}
		}

		public static void ForEachChild(Control parentControl, Action<Control> action)
		{
			foreach (Control childControl in parentControl.Controls)
			{
				// Descendants are visited before their parent, and parentControl itself is never
				// passed to action.
				ForEachChild(childControl, action);
				action(childControl);
			}
		}

	}
}
