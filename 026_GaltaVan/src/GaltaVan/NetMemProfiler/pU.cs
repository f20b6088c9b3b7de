/*
 * Plain data holders for paged instance lists and type lists. PagedListStart fixes, at
 * construction, the instance id, TypeInstanceId list and retrieved instances that a paged list
 * began from. PagedListDetails keeps that start and tracks the current page, whose values SetPage
 * replaces together. TypeListEntry holds a namespace, name and local id and formats a full name
 * per syntax language, and PagingControls groups the controls used for paging.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using GaltaVan.Metadata;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler
{
	internal sealed class PagedListDetails
	{
		private PagedListStart start;
		private IList<TypeInstanceId> beginLid;
		private List<InstanceEntry> instanceList;
		private RetrievedInstances retrievedInstances;
		private int currentPage;
		private InstancesSummaryFlags sumFlags;

		internal PagedListStart Start
		{
			get { return start; }
			// Set only by the constructor, so the start of a paged list stays fixed while its
			// pages change.
			private set { start = value; }
		}

		internal IList<TypeInstanceId> BeginLid
		{
			get { return beginLid; }
			set { beginLid = value; }
		}

		internal List<InstanceEntry> InstanceList
		{
			get { return instanceList; }
			set { instanceList = value; }
		}

		internal RetrievedInstances RetrievedInstances
		{
			get { return retrievedInstances; }
			set { retrievedInstances = value; }
		}

		internal int CurrentPage
		{
			get { return currentPage; }
			set { currentPage = value; }
		}

		internal InstancesSummaryFlags SumFlags
		{
			get { return sumFlags; }
			set { sumFlags = value; }
		}

		internal PagedListDetails(PagedListStart start)
		{
			this.Start = start;
		}

		/// <summary>
		/// Replaces the page's first-id list, retrieved instances and page number together;
		/// InstanceList and SumFlags are left as they are.
		/// </summary>
		internal void SetPage(IList<TypeInstanceId> beginLid,
			RetrievedInstances retrieved, int currentPage)
		{
			this.BeginLid = beginLid;
			this.RetrievedInstances = retrieved;
			this.CurrentPage = currentPage;
		}
	}

	internal sealed class PagedListStart
	{
		private object beginInstanceId;
		private IList<TypeInstanceId> beginLid;
		private RetrievedInstances retrievedInstances;

		internal object BeginInstanceId
		{
			get { return beginInstanceId; }
			// All three values are set once by the constructor and have no public setter.
			private set { beginInstanceId = value; }
		}

		internal IList<TypeInstanceId> BeginLid
		{
			get { return beginLid; }
			private set { beginLid = value; }
		}

		internal RetrievedInstances RetrievedInstances
		{
			get { return retrievedInstances; }
			private set { retrievedInstances = value; }
		}

		internal PagedListStart(object beginInstanceId, IList<TypeInstanceId> beginLid,
			RetrievedInstances retrieved)
		{
			this.BeginInstanceId = beginInstanceId;
			this.BeginLid = beginLid;
			this.RetrievedInstances = retrieved;
		}
	}

	public class TypeListEntry
	{
		private string nameSpace;
		private string name;
		private string localId;

		public TypeListEntry(string nameSpace, string name, string localId)
		{
			this.nameSpace = nameSpace;
			this.name = name;
			this.localId = localId;
		}

		/// <summary>
		/// The parameterless form builds a top entry with empty namespace and local id, named from
		/// UI._List_Top.
		/// </summary>
		public TypeListEntry()
		{
			this.nameSpace = "";
			this.name = UI._List_Top;
			this.localId = "";
		}

		public string Namespace
		{
			get { return nameSpace; }
		}

		public string Name
		{
			get { return name; }
		}

		public string GetFullName(SyntaxLanguage language)
		{
			// An empty namespace returns the bare name; otherwise C++ joins with '::' and every
			// other language with '.', e.g. namespace System.Text and name StringBuilder give
			// System.Text::StringBuilder for C++ and System.Text.StringBuilder otherwise.
			if (nameSpace.Length > 0)
			{
				if (language == SyntaxLanguage.CPlusPlus)
					return nameSpace + "::" + name;
				return nameSpace + "." + name;
			}
			return name;
		}

		public string LocalId
		{
			get { return localId; }
		}
	}

	public class PagingControls
	{
		public ControlNavigator Navigator;
		public ComboBox ComboBox;
		public CheckBox CheckBox;
		public LabelControl Label;
		public PagerControl Pager;
	}
}
