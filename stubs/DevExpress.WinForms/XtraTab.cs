// Stand-in for DevExpress.XtraTab: XtraTabControl is a WinForms TabControl and XtraTabPage a TabPage; hidden
// pages (PageVisible = false) are taken out of the TabControl and put back in their place when shown again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
	public enum TabHeaderLocation { Top, Bottom, Left, Right }
	public enum TabOrientation { Default, Horizontal, Vertical }
	public enum TabButtonShowMode { Default, Always, Never, WhenNeeded }

	public class PageAppearance
	{
		public AppearanceObject Header { get; } = new AppearanceObject();
		public AppearanceObject PageClient { get; } = new AppearanceObject();
	}

	public class XtraTabPage : TabPage
	{
		bool pageVisible = true;
		public XtraTabPage()
		{
			UseVisualStyleBackColor = false;
			Appearance.PageClient.Changed += delegate { if (Appearance.PageClient.Options.UseBackColor) BackColor = Appearance.PageClient.BackColor; };
		}
		public XtraTabPage(string text) : this() { Text = text; }
		public PageAppearance Appearance { get; } = new PageAppearance();
		public XtraTabControl TabControl { get { return Owner; } }
		internal XtraTabControl Owner;
		public bool PageVisible
		{
			get { return pageVisible; }
			set { if (pageVisible == value) return; pageVisible = value; if (Owner != null) Owner.UpdateVisiblePages(); }
		}
		public Image Image { get; set; }
		public string Tooltip { get; set; }
		public bool ShowCloseButton { get; set; }
	}

	public class XtraTabPageCollection : System.Collections.ObjectModel.Collection<XtraTabPage>
	{
		readonly XtraTabControl owner;
		internal XtraTabPageCollection(XtraTabControl owner) { this.owner = owner; }
		public void AddRange(XtraTabPage[] pages) { foreach (XtraTabPage p in pages) Add(p); }
		public XtraTabPage Add(string text) { XtraTabPage p = new XtraTabPage(text); Add(p); return p; }
		protected override void InsertItem(int index, XtraTabPage item) { base.InsertItem(index, item); item.Owner = owner; owner.UpdateVisiblePages(); }
		protected override void SetItem(int index, XtraTabPage item) { this[index].Owner = null; base.SetItem(index, item); item.Owner = owner; owner.UpdateVisiblePages(); }
		protected override void RemoveItem(int index) { this[index].Owner = null; base.RemoveItem(index); owner.UpdateVisiblePages(); }
		protected override void ClearItems() { foreach (XtraTabPage p in this) p.Owner = null; base.ClearItems(); owner.UpdateVisiblePages(); }
	}

	public class TabPageChangedEventArgs : EventArgs
	{
		public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page) { PrevPage = prevPage; Page = page; }
		public XtraTabPage PrevPage { get; private set; }
		public XtraTabPage Page { get; private set; }
	}
	public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

	public class TransitionSettings
	{
		public DefaultBoolean AllowTransition { get; set; }
		public object TransitionType { get; set; }
	}

	/// <summary>A TabControl over the visible pages of TabPages; raises SelectedPageChanging/SelectedPageChanged.</summary>
	public class XtraTabControl : TabControl, ISupportInitialize
	{
		readonly XtraTabPageCollection pages;
		readonly UserLookAndFeel lookAndFeel;
		XtraTabPage lastSelected;
		bool updating;
		object images;
		public XtraTabControl()
		{
			pages = new XtraTabPageCollection(this);
			lookAndFeel = new UserLookAndFeel(this);
			CreateViewInstance();
		}
		protected virtual DevExpress.XtraTab.Registrator.BaseViewInfoRegistrator CreateViewInstance() { return new DevExpress.XtraTab.Registrator.BaseViewInfoRegistrator(); }
		public new XtraTabPageCollection TabPages { get { return pages; } }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		public TransitionSettings Transition { get; } = new TransitionSettings();
		public TabHeaderLocation HeaderLocation
		{
			get { return Alignment == TabAlignment.Bottom ? TabHeaderLocation.Bottom : Alignment == TabAlignment.Left ? TabHeaderLocation.Left : Alignment == TabAlignment.Right ? TabHeaderLocation.Right : TabHeaderLocation.Top; }
			set { Alignment = value == TabHeaderLocation.Bottom ? TabAlignment.Bottom : value == TabHeaderLocation.Left ? TabAlignment.Left : value == TabHeaderLocation.Right ? TabAlignment.Right : TabAlignment.Top; }
		}
		/// <summary>
		/// Only stored in this stub, since the TabControl never reads it. In DevExpress, Vertical
		/// turns the header captions on their side.
		/// </summary>
		public TabOrientation HeaderOrientation { get; set; }
		/// <summary>The space around the pages (TabControl.Padding is the tab captions' padding instead).</summary>
		public new Padding Padding { get; set; }
		public DefaultBoolean MultiLine { get { return Multiline ? DefaultBoolean.True : DefaultBoolean.False; } set { Multiline = value == DefaultBoolean.True; } }
		public object Images
		{
			get { return images; }
			set { images = value; ImageCollection c = value as ImageCollection; base.ImageList = c != null ? c.ImageList : value as ImageList; }
		}
		public event TabPageChangedEventHandler SelectedPageChanged;
		public XtraTabPage SelectedTabPage
		{
			get { return SelectedTab as XtraTabPage; }
			set { if (value != null && value.PageVisible && base.TabPages.Contains(value)) { SelectedTab = value; RaiseChanged(); } }
		}
		public int SelectedTabPageIndex
		{
			get { return SelectedTabPage == null ? -1 : pages.IndexOf(SelectedTabPage); }
			set { if (value >= 0 && value < pages.Count) SelectedTabPage = pages[value]; }
		}
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (updating)
				return;
			RaiseChanged();
		}
		void RaiseChanged()
		{
			XtraTabPage prev = lastSelected;
			lastSelected = SelectedTabPage;
			if (prev != lastSelected && SelectedPageChanged != null)
				SelectedPageChanged(this, new TabPageChangedEventArgs(prev, lastSelected));
		}
		/// <summary>Puts the visible pages of TabPages, in order, into the TabControl.</summary>
		internal void UpdateVisiblePages()
		{
			XtraTabPage selected = SelectedTabPage;
			updating = true;
			try
			{
				SuspendLayout();
				List<TabPage> wanted = new List<TabPage>();
				foreach (XtraTabPage p in pages)
					if (p.PageVisible)
						wanted.Add(p);
				for (int i = base.TabPages.Count - 1; i >= 0; i--)
					if (!wanted.Contains(base.TabPages[i]))
						base.TabPages.RemoveAt(i);
				for (int i = 0; i < wanted.Count; i++)
				{
					if (i < base.TabPages.Count && base.TabPages[i] == wanted[i])
						continue;
					if (base.TabPages.Contains(wanted[i]))
						base.TabPages.Remove(wanted[i]);
					base.TabPages.Insert(i, wanted[i]);
				}
				if (selected != null && base.TabPages.Contains(selected))
					SelectedTab = selected;
				ResumeLayout();
			}
			finally { updating = false; }
			RaiseChanged();
		}
		public void BeginInit() { }
		public void EndInit() { }
	}
}

namespace DevExpress.XtraTab.Registrator
{
	/// <summary>The painting style of a tab control (kept only; the TabControl paints itself).</summary>
	public class BaseViewInfoRegistrator
	{
		public virtual string ViewName { get { return "Standard"; } }
	}
	public class TabPaneSkinViewInfoRegistrator : BaseViewInfoRegistrator
	{
		public override string ViewName { get { return "TabPane"; } }
	}
}

namespace DevExpress.Utils.Animation
{
	public class TransitionParameters
	{
		public int FrameCount { get; set; }
		public int FrameInterval { get; set; }
	}
	/// <summary>The animation of a tab switch (kept only; pages switch at once).</summary>
	public class PushFadeTransition
	{
		public TransitionParameters Parameters { get; } = new TransitionParameters();
	}
}
