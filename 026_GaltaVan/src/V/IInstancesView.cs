namespace V
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using GaltaVan.NetMemProfiler.Presenters;
	using GaltaVan.Profiler.Memory.Analysis;
	using GaltaVan.Util;
	using GaltaVan.NetMemProfiler;

	/// <summary>
	/// User control for showing a list of all type instances.
	/// </summary>
	/// <remarks>
	/// Showing an entire list of all instances is not useful per se,
	/// but it is needed for the filter view.
	/// </remarks>
	public interface dv
	{
		/// <summary>
		/// Specifies whether the instances list should be visible.
		/// </summary>
		bool p { get; set; }

		/// <summary>
		/// Gets the current instance entry.
		/// </summary>
		GaltaVan.NetMemProfiler.Presenters.InstanceEntry R { get; }

		/// <summary>
		/// Both arrays are built by casting every grid row to an entry, so the grid must hold only
		/// InstanceEntry rows.
		/// </summary>
		GaltaVan.NetMemProfiler.Presenters.InstanceEntry[] t();
		GaltaVan.NetMemProfiler.Presenters.InstanceEntry[] M();

		GaltaVan.Profiler.Memory.Analysis.AnalysisResult N { get; set; }

		GaltaVan.UI.UICommandBindingCollection K { get; }
        /// <summary>
        /// Replaces the current selection with every listed instance that still resolves in the
        /// snapshot and matches the predicate.
        /// </summary>
        void r( Predicate<GaltaVan.Profiler.Memory.TypeInstanceId> selectPredicate );

		/// <summary>
		/// Gets whether the held columns are visible.
		/// </summary>
        bool n { get; }

        bool y { get; }

		/// <summary>
		/// Invoked when the user changes the detail view.
		/// </summary>
		event EventHandler fc;

		/// <summary>
		/// Builds a filter from the current column filters and sort order. A column with no filter
		/// gives null for its field.
		/// </summary>
		GaltaVan.Profiler.Memory.InstancesFilter J();


		/// <summary>
		/// Filter on the new-instance column: true or false filters the rows, and null means no
		/// filter.
		/// </summary>
		bool? A { get; set; }

		/// <summary>
		/// Gets whether the instances are sorted by a reachable column.
		/// </summary>
		bool I { get; }

		/// <summary>
		/// Gets whether the instances are sorted by a held column.
		/// </summary>
		bool C { get; }
	}

	/// <summary>
	/// The controller for the instances list.
	/// </summary>
	public interface njz
	{
		/// <summary>
		/// Gets the current instance list.
		/// </summary>
		nQc<GaltaVan.NetMemProfiler.Presenters.InstanceEntry> V { get; }

        /// <summary>
        /// Refills the list and shows or hides the optional columns according to the summary flags.
        /// </summary>
        void a( System.Collections.IList entryInfos,
                GaltaVan.Profiler.Memory.InstancesSummaryFlags summaryFlags);

		/// <summary>
		/// Gets or sets the instances message string. If empty, no message
		/// is shown to the user.
		/// </summary>
		string H { get; set; }

		/// <summary>
		/// Gets or sets the instances detail level.
		/// </summary>
		njc K { get; set; }

		/// <summary>
		/// Gets the progress of the instances calculation.
		/// </summary>
		c.gE G { get; }

		/// <summary>
		/// Gets or sets the calculation status text.
		/// </summary>
		string F { get; set; }
	}
}
