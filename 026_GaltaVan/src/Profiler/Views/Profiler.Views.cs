/*
 * Keeps the profiler's instance charts, detail views and chart input in step with session events.
 * In InstanceProfilerPresenter, session and host handlers call UpdateSeriesData, RefreshSeries or
 * ResetSeries. Each of these wraps its chart work in BeginUpdate/EndUpdate, which share the
 * counter k, so the closing work on zl.K runs once per outermost batch however deeply calls nest.
 * Two static descriptor tables give each series field its name, unit and visibility flags, and
 * GetPlot and PlotSeries.SelectPlotTarget route a field to the plot that holds it.
 * InstanceFieldAccessor exposes entries as named fields, of which only "Collect" can be written.
 * ChartInteractionController keeps one active tracker c, picked by TimeMode, and starts or stops
 * it as the pointer drags, the wheel turns or the host closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Profiler.Views
{
    internal sealed partial class InstanceProfilerPresenter : PresenterBase, g.De, g.IComparisonView, IDisposable
    {
        /// <summary>
        /// Only a real change does any work: it stores the value, passes a factor to Jh on every
        /// C.pK block from zl.K.My().Ny(), then calls UA(true) on zl.K. The factor is a new
        /// zero-zero k.ZE while collecting and the static k.ZE.k otherwise.
        /// </summary>
        public bool Collecting
        {
            get { return N; }
            set
            {
                // Setting the current value again returns at once, so repeated sets neither touch
                // the blocks nor call UA again.
                if (N != value)
                {
                    N = value;
                    k.ZE factor = N ? new k.ZE(0d, 0d) : global::k.ZE.k;
                    foreach (C.Wr block in zl.K.My().Ny())
                    {
                        // Blocks that are not C.pK come out null from the as-cast and are skipped.
                        C.pK block2D = block as C.pK;
                        if (block2D != null)
                            block2D.Jh(factor);
                    }
                    zl.K.UA(true);
                }
            }
        }

        /// <summary>
        /// A change stores zm and reruns UR(false) and RefreshSeriesAxes inside one update batch,
        /// so EndUpdate's closing work runs once after both.
        /// </summary>
        public bool Updating
        {
            get { return zm; }
            set
            {
                if (zm != value)
                {
                    zm = value;
                    // The try/finally keeps k balanced even if UR or Su throws; otherwise k would
                    // stay above zero, EndUpdate's closing work would never run again and
                    // OnHostUpdated would stop rebuilding comments.
                    BeginUpdate();
                    try
                    {
                        UR(false);
                        RefreshSeriesAxes();
                    }
                    finally { EndUpdate(); }
                }
            }
        }

        /// <summary>
        /// Only the outermost call, when k goes from 0 to 1, calls UT on zl.K; nested calls just
        /// count. For example, RefreshSeries run inside UpdatePlotVisibility raises k from 1 to 2
        /// and back without reaching either end.
        /// </summary>
        private void BeginUpdate()
        {
            if (k == 0)
                zl.K.UT();
            k++;
        }

        /// <summary>
        /// Counts down, and only when k returns to zero does it remove unused vertical axes and
        /// then call Ue and UA(true) on zl.K. Each call must pair with exactly one earlier
        /// BeginUpdate; an extra call drives k below zero, and the next batch then skips UT at its
        /// start.
        /// </summary>
        private void EndUpdate()
        {
            k--;
            if (k == 0)
            {
                RemoveUnusedAxes();
                zl.K.Ue();
                zl.K.UA(true);
            }
        }

        /// <summary>
        /// D becomes true only when WL() on base.X returns SortMode.Instances. Visibility is then
        /// reapplied because UpdatePlotVisibility and RefreshSeries both read D.
        /// </summary>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

            bool setting = base.X.WL() == g.SortMode.Instances;
            D = setting;
            UpdatePlotVisibility();
        }

        /// <summary>
        /// On a new session it drops the attached plot, builds a fresh CommentSource over m.g,
        /// reapplies visibility, and calls cr when no session is running.
        /// </summary>
        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            DetachPlot();

            // zq is replaced before anything else reads it, so UpdateCommentSeries and
            // OnCommentAdded work with the source for the current session.
            zq = new CommentSource(m.g);
            UpdatePlotVisibility();

            GaltaVan.Profiler.ActiveSession session = Y as GaltaVan.Profiler.ActiveSession;
            // A null Y and a Y that is not an ActiveSession both cast to null and take the same
            // branch as a finished session.
            if (session == null || session.State == GaltaVan.Profiler.ActiveSessionState.Finished)
                cr();
        }

        protected internal override void OnResetRequested()
        {
            base.OnResetRequested();
            // A reset request also reruns the detach-and-cr step used on session change.
            ResetTitle();
        }

        /// <summary>
        /// Walks both descriptor tables in one batch and sets each plot entry's M from the
        /// visibility rule and its w from the collecting flag, then refreshes the series. Managed
        /// descriptors are looked up by kind and field through Qy, resource descriptors by field
        /// alone through AP.
        /// </summary>
        private void UpdatePlotVisibility()
        {
            bool collecting = base.c;
            BeginUpdate();
            try
            {
                for (int i = 0; i < managedDescriptors.Length; ++i)
                {
                    PlotSeriesInfo descr = managedDescriptors[i];
                    // A descriptor shows when its E flag differs from D or its n flag equals D.
                    // With D true, "Total bytes" (E true, n false) gives false||false and is
                    // hidden. With D false it shows through the first term, while "Disposed
                    // instances" (E false, n true) gives false||false and is hidden.
                    bool visible = descr.E != D || descr.n == D;
                    Ys pb = zl.Qy(descr.r, descr.zu);
                    pb.M = visible;
                    // Descriptors whose c flag is false always get w true; those with c set follow
                    // base.c. So "Total instances" (c true) follows collecting, while "Live
                    // instances" (c false) stays true.
                    pb.w = !descr.c ? true : collecting;
                }

                for (int i = 0; i < resourceDescriptors.Length; ++i)
                {
                    PlotSeriesInfo descr = resourceDescriptors[i];
                    bool visible = descr.E != D || descr.n == D;
                    Ys pb = zl.AP(descr.zu);
                    pb.M = visible;
                    pb.w = !descr.c ? true : collecting;
                }

                RefreshSeries();
            }
            finally { EndUpdate(); }
        }

        /// <summary>
        /// In one batch it reruns UR(false), reapplies Su(series, false) to every series, sets each
        /// managed series' w, then calls cs and ResetTitle.
        /// </summary>
        private void RefreshSeries()
        {
            BeginUpdate();
            try
            {
                UR(false);
                foreach (ManagedSeries series in managedSeries.Values)
                {
                    Su(series, false);
                    // In instance sort mode (D true) only managed series whose b flag is set, that
                    // is those built for disposable types, keep w true; with D false all of them
                    // do.
                    series.Series.w = !D || series.b;
                }
                foreach (UnmanagedSeries series in unmanagedSeries.Values)
                    Su(series, false);
                cs();
                ResetTitle();
            }
            finally { EndUpdate(); }
        }

        private void ResetTitle()
        {
            // Detaches the current plot first, then calls cr only when there is no session or it
            // has finished, as SessionChanged does.
            DetachPlot();
            GaltaVan.Profiler.ActiveSession session = Y as GaltaVan.Profiler.ActiveSession;
            if (session == null || session.State == GaltaVan.Profiler.ActiveSessionState.Finished)
                cr();
        }

        private void OnSessionEvent(object sender, EventArgs e)
        {
            cV();
        }

        private void OnHostChanged(object sender, EventArgs e)
        {
            cV();
        }

        private void OnHostUpdated(object sender, EventArgs e)
        {
            // Host updates that arrive inside an open batch (k above zero) do not rebuild the
            // comment series.
            if (k == 0)
                UpdateCommentSeries();
        }

        private void OnCommentAdded(object sender, EventArgs e)
        {
            // zq stays null until the first SessionChanged, and comments added before then are
            // ignored.
            if (zq != null)
                zq.NotifyAppended();
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            // A data change both refetches plot data and reapplies visibility, axes and title; a
            // collected snapshot (OnSnapshotCollected) only refetches.
            UpdateSeriesData();
            RefreshSeries();
        }

        private void OnSessionReset(object sender, EventArgs e)
        {
            ResetSeries(false);
        }

        private void OnSessionRestarted(object sender, EventArgs e)
        {
            ResetSeries(true);
        }

        private void OnSnapshotCollected(object sender, Ed e)
        {
            UpdateSeriesData();
        }

        /// <summary>
        /// Plots are cleared first so that the data update and refresh that follow act on an empty
        /// series set. The restart flag only decides whether ClearPlots also calls Mc and MI(Both).
        /// </summary>
        private void ResetSeries(bool restart)
        {
            ClearPlots(restart);
            UpdateSeriesData();
            RefreshSeries();
        }

        /// <summary>
        /// Detaches the plot, removes every series, calls UD on the view, empties J, drops the
        /// comment series and calls UU(Vertical). Only a restart goes on to Mc and MI(C.pL.Both).
        /// </summary>
        private void ClearPlots(bool restart)
        {
            DetachPlot();
            RemoveAllSeries();
            C.xW view = zl.K;
            view.UD();
            J.Clear();
            // Clearing s keeps the next UpdateCommentSeries from passing the old series to UW
            // again.
            s = null;
            view.UU(C.Wu.Vertical);
            if (restart)
            {
                view.Mc();
                view.MI(C.pL.Both);
            }
        }

        /// <summary>
        /// Calls wB on the six shared plots and resets axes with UR(true) if any of them returns
        /// false. It then calls BT on every ahb source in J and, inside one batch, reruns
        /// Su(series, true) for each series whose own plots are not all ready.
        /// </summary>
        private void UpdateSeriesData()
        {
            // Each check is a separate statement, so wB is called on all six plots even after one
            // has returned false.
            bool resetAxes = false;
            if (!w.wB())
            {
                resetAxes = true;
            }
            if (!zn.wB())
            {
                resetAxes = true;
            }
            if (!zo.wB())
            {
                resetAxes = true;
            }
            if (!zp.wB())
            {
                resetAxes = true;
            }
            if (!o.wB())
            {
                resetAxes = true;
            }
            if (!u.wB())
            {
                resetAxes = true;
            }

            ahb comments;
            foreach (C.CL series in J)
            {
                // Only entries of J whose qm() result is an ahb get BT; any other source is
                // skipped by the as-cast.
                comments = series.qm() as ahb;
                if (comments != null)
                    comments.BT();
            }

            BeginUpdate();
            try
            {
                if (resetAxes)
                    UR(true);
                foreach (ManagedSeries series in managedSeries.Values)
                {
                    // IsFullyVisible is true only when every non-null plot of the series returns
                    // true from wB; such series skip Su here.
                    if (!series.IsFullyVisible())
                        Su(series, true);
                }
                foreach (UnmanagedSeries series in unmanagedSeries.Values)
                {
                    if (!series.IsFullyVisible())
                        Su(series, true);
                }
            }
            finally { EndUpdate(); }
        }

        /// <summary>
        /// Unsubscribes every handler from zl and m before base.Dispose. Removing through a new
        /// delegate works because delegates compare equal by target and method.
        /// </summary>
        public override void Dispose()
        {
            zl.F -= new EventHandler(OnHostAxesChanged);
            zl.u -= new EventHandler(OnHostChanged);
            zl.g -= new EventHandler(OnHostUpdated);
            m.i -= new EventHandler(OnDataChanged);
            m.O -= new EventHandler(OnSessionReset);
            m.f -= new EventHandler(OnSessionRestarted);
            m.E -= new Eu(OnSnapshotCollected);
            m.j -= new EventHandler(OnCommentAdded);
            m.C -= new EventHandler(OnSessionEvent);

            base.Dispose();
        }

        /// <summary>
        /// Does nothing while T is null. Otherwise it removes O via Wy and zr via UW from zl.K and
        /// nulls all three fields, so a second call is a no-op.
        /// </summary>
        public void DetachPlot()
        {
            if (T != null)
            {
                C.xW view = zl.K;
                view.Wy((C.Wt)O);
                view.UW((C.Wr)zr);
                O = null;
                T = null;
                zr = null;
            }
        }

        /// <summary>
        /// Sets W on the plot entry that Qy returns for the kind and field; DisableSeries below
        /// clears the same flag.
        /// </summary>
        public void EnableSeries(g.DP kind, g.SeriesField field)
        {
            zl.Qy(kind, field).W = true;
        }

        public void DisableSeries(g.DP kind, g.SeriesField field)
        {
            zl.Qy(kind, field).W = false;
        }

        /// <summary>
        /// Always removes the previous comment series from the view. It builds a new horizontal one
        /// over zq, using the view's font, only when zl.Y is true and zq exists; otherwise s stays
        /// null.
        /// </summary>
        private void UpdateCommentSeries()
        {
            C.xW view = zl.K;
            if (s != null)
                view.UW(s);
            s = null;
            if (zl.Y && zq != null)
            {
                s = new C.CL(view.UQ(), C.Wu.Horizontal, zq);
                s.GI(new GaltaVan.UI.FontDescr(view.Font));
                view.Uf(s);
            }
        }

        /// <summary>
        /// Starts from every axis that the view's UR returns, drops each one that some C.pK block
        /// references through uh(), then removes only the vertical leftovers. Unreferenced
        /// horizontal axes stay.
        /// </summary>
        private void RemoveUnusedAxes()
        {
            C.xW view = zl.K;
            List<C.WO> unused = new List<C.WO>();
            unused.AddRange(view.UR());
            foreach (C.Wr block in view.My().Ny())
            {
                C.pK block2D = block as C.pK;
                if (block2D != null)
                    unused.Remove((C.WO)block2D.uh());
            }
            // The foreach casts each leftover to C.CI, so every axis that UR returns must be one
            // or an InvalidCastException is thrown.
            foreach (C.CI axis in unused)
            {
                if (((C.WO)axis).J() == C.Wu.Vertical)
                    view.Uo((C.WO)axis);
            }
        }

        /// <summary>
        /// Maps a kind and field to one of the six shared plots. For example, (Managed, BytesMoved)
        /// gives zp and (Resource, TotalBytes) gives u. (Resource, LiveBytes) gives null, and an
        /// unlisted managed field or any other kind, such as DP.None, throws ArgumentException.
        /// </summary>
        private bX GetPlot(g.DP plotKind, g.SeriesField plotType)
        {
            switch (plotKind)
            {
                case g.DP.Managed:
                    switch (plotType)
                    {
                        case g.SeriesField.TotalInstances:
                        case g.SeriesField.TotalBytes:
                        case g.SeriesField.AllocsPerSec:
                        case g.SeriesField.BytesPerSec:
                            return w;
                        case g.SeriesField.UndisposedInstances:
                        case g.SeriesField.UndisposedBytes:
                            return zo;
                        case g.SeriesField.LiveInstances:
                        case g.SeriesField.LiveBytes:
                        case g.SeriesField.DisposedInstances:
                            return zn;
                        case g.SeriesField.Gen0Collections:
                        case g.SeriesField.Gen1Collections:
                        case g.SeriesField.Gen2Collections:
                        case g.SeriesField.RootReferences:
                        case g.SeriesField.NonNullRootReferences:
                        case g.SeriesField.BytesMoved:
                            return zp;
                        case g.SeriesField.InstanceReferences:
                            return o;
                        default:
                            throw new ArgumentException("Invalid plotType", "plotType");
                    }
                case g.DP.Resource:
                    switch (plotType)
                    {
                        case g.SeriesField.TotalInstances:
                        case g.SeriesField.TotalBytes:
                        case g.SeriesField.AllocsPerSec:
                        case g.SeriesField.BytesPerSec:
                            return u;
                        default:
                            return null;
                    }
                default:
                    throw new ArgumentException("Invalid plotKind supplied.", "plotKind");
            }
        }

        /// <summary>
        /// Returns the first vertical axis whose MY() equals the title; otherwise it creates a C.Cv
        /// vertical axis with that title, registers it through UI and MZ and returns it.
        /// </summary>
        private C.CI GetVerticalAxis(string title)
        {
            C.xW view = zl.K;
            C.WO[] axes = view.UR();
            int i;
            string axisTitle;
            for (i = 0; i < axes.Length; i++)
            {
                if (axes[i].J() == C.Wu.Vertical)
                {
                    // An empty title is compared as null, so "" matches an axis whose MY() is
                    // null. The new axis is still built with the title as passed.
                    axisTitle = title == null || title.Length > 0 ? title : null;
                    if (((C.CI)axes[i]).MY() == axisTitle)
                        return (C.CI)axes[i];
                }
            }
            C.Cv axis = new C.Cv(C.Wu.Vertical, title, "", 8);
            // Only these two exact titles, compared case-sensitively, get a value through L;
            // "Instances" and "" axes get none.
            if (title == "Bytes")
                axis.L(d);
            else if (title == "Bytes/sec")
                axis.L(zs);
            view.UI((C.CI)axis);
            view.MZ((C.WO)axis);
            return axis;
        }

        /// <summary>
        /// Cycles through the nine colors by the combined series count. With ten series, for
        /// example, 10 % 9 = 1 gives Yellow.
        /// </summary>
        private Color NextSeriesColor()
        {
            return seriesColors[(managedSeries.Count + unmanagedSeries.Count) % seriesColors.Length];
        }

        /// <summary>
        /// Moves each channel toward 255 in sevenths: step 0 keeps the color and step 7 gives
        /// white. Green (0,128,0) at step 1 gives red and blue 0+36.43 → 36 and green 128+18.14 →
        /// 146. Step should stay within 0..7 so every channel stays within 0..255.
        /// </summary>
        private Color LightenColor(Color color, int step)
        {
            float redStep = (255f - color.R) / 7f;
            float greenStep = (255f - color.G) / 7f;
            float blueStep = (255f - color.B) / 7f;
            return Color.FromArgb((byte)(color.R + redStep * step), (byte)(color.G + greenStep * step), (byte)(color.B + blueStep * step));
        }

        /// <summary>
        /// Reapplies Su(series, false) to every series without RefreshSeries' UR call and flag
        /// updates; Updating runs it inside its own batch.
        /// </summary>
        private void RefreshSeriesAxes()
        {
            foreach (ManagedSeries series in managedSeries.Values)
                Su(series, false);
            foreach (UnmanagedSeries series in unmanagedSeries.Values)
                Su(series, false);
        }

        /// <summary>
        /// For each resource descriptor field it picks the series' plot for that field, then
        /// removes every C.pK block that the plot's Ax returns, first from the view and then from
        /// the plot. All eight fields fall within SelectPlotTarget's cases, and for unmanaged
        /// series the undisposed and live plots are null and are skipped.
        /// </summary>
        private void RemovePlots(PlotSeries series)
        {
            for (int i = 0; i < resourceDescriptors.Length; i++)
            {
                PlotSeriesInfo descr = resourceDescriptors[i];
                bX plot = series.SelectPlotTarget(descr.zu);
                if (plot != null)
                {
                    C.pK[] blocks = plot.Ax(descr.zu);
                    for (int j = 0; j < blocks.Length; j++)
                    {
                        zl.K.UW((C.Wr)blocks[j]);
                        plot.Af(blocks[j]);
                    }
                }
            }
        }

        /// <summary>
        /// An unknown type is a no-op. Otherwise the series loses its blocks, is passed to zl.HG
        /// and leaves the dictionary, and then zl.v is recomputed.
        /// </summary>
        private void RemoveManagedSeries(GaltaVan.Metadata.Managed.ManagedType type)
        {
            ManagedSeries series;
            if (managedSeries.TryGetValue(type, out series))
            {
                RemovePlots(series);
                zl.HG(series.Series);
                managedSeries.Remove(type);
                UpdateHasSeries();
            }
        }

        private void UpdateHasSeries()
        {
            // zl.v is true exactly when either dictionary holds at least one series.
            zl.v = managedSeries.Count != 0 || unmanagedSeries.Count != 0;
        }

        internal void RemoveUnmanagedSeries(GaltaVan.Metadata.Native.UnmanagedResource resource)
        {
            UnmanagedSeries series;
            if (unmanagedSeries.TryGetValue(resource, out series))
            {
                RemovePlots(series);
                zl.HG(series.Series);
                unmanagedSeries.Remove(resource);
                UpdateHasSeries();
            }
        }

        /// <summary>
        /// Each dictionary is cleared only after its loop, because changing a Dictionary during
        /// foreach throws InvalidOperationException. zl.v is recomputed after the batch has ended.
        /// </summary>
        private void RemoveAllSeries()
        {
            BeginUpdate();
            try
            {
                foreach (KeyValuePair<GaltaVan.Metadata.Managed.ManagedType, ManagedSeries> pair in managedSeries)
                {
                    RemovePlots(pair.Value);
                    zl.HG(pair.Value.Series);
                }
                managedSeries.Clear();
                foreach (KeyValuePair<GaltaVan.Metadata.Native.UnmanagedResource, UnmanagedSeries> pair in unmanagedSeries)
                {
                    RemovePlots(pair.Value);
                    zl.HG(pair.Value.Series);
                }
                unmanagedSeries.Clear();
            }
            finally { EndUpdate(); }
            UpdateHasSeries();
        }

        private void OnHostAxesChanged(object sender, EventArgs e)
        {
            // Any change to the host's axes reapplies UR(false), outside any update batch.
            UR(false);
        }

        static InstanceProfilerPresenter()
        {
            // The first six resource entries use the shorter constructor, so their kind is
            // DP.None; the last two are marked Managed.
            resourceDescriptors = new PlotSeriesInfo[]
            {
                new PlotSeriesInfo("Total instances", "Instances", g.SeriesField.TotalInstances, true, true, true),
                new PlotSeriesInfo("Live instances", "Instances", g.SeriesField.LiveInstances, true, true, false),
                new PlotSeriesInfo("Total bytes", "Bytes", g.SeriesField.TotalBytes, true, false, true),
                new PlotSeriesInfo("Live bytes", "Bytes", g.SeriesField.LiveBytes, true, false, false),
                new PlotSeriesInfo("Allocs/sec", "Allocs/sec", g.SeriesField.AllocsPerSec, true, false, false),
                new PlotSeriesInfo("Bytes/sec", "Bytes/sec", g.SeriesField.BytesPerSec, true, false, false),
                new PlotSeriesInfo("Disposed instances", "Instances", g.DP.Managed, g.SeriesField.DisposedInstances, false, true, true),
                new PlotSeriesInfo("Undisposed instances", "Instances", g.DP.Managed, g.SeriesField.UndisposedInstances, false, true, true)
            };
            // The last four entries use the four-argument constructor, which fills E true, n true
            // and c false. UpdatePlotVisibility walks the entries in this order.
            managedDescriptors = new PlotSeriesInfo[]
            {
                new PlotSeriesInfo("Total managed instances", "Instances", g.DP.Managed, g.SeriesField.TotalInstances, true, true, true),
                new PlotSeriesInfo("Live managed instances", "Instances", g.DP.Managed, g.SeriesField.LiveInstances, true, true, false),
                new PlotSeriesInfo("Total managed bytes", "Bytes", g.DP.Managed, g.SeriesField.TotalBytes, true, false, true),
                new PlotSeriesInfo("Live managed bytes", "Bytes", g.DP.Managed, g.SeriesField.LiveBytes, true, false, false),
                new PlotSeriesInfo("Managed allocs/sec", "Allocs/sec", g.DP.Managed, g.SeriesField.AllocsPerSec, true, false, false),
                new PlotSeriesInfo("Managed bytes/sec", "Bytes/sec", g.DP.Managed, g.SeriesField.BytesPerSec, true, false, false),
                new PlotSeriesInfo("Disposed instances", "Instances", g.DP.Managed, g.SeriesField.DisposedInstances, false, true, true),
                new PlotSeriesInfo("Undisposed instances", "Instances", g.DP.Managed, g.SeriesField.UndisposedInstances, false, true, true),
                new PlotSeriesInfo("Gen #0 GCs", "", g.DP.Managed, g.SeriesField.Gen0Collections, true, true, false),
                new PlotSeriesInfo("Gen #1 GCs", "", g.DP.Managed, g.SeriesField.Gen1Collections, true, true, false),
                new PlotSeriesInfo("Gen #2 GCs", "", g.DP.Managed, g.SeriesField.Gen2Collections, true, true, false),
                new PlotSeriesInfo("Root references", "", g.DP.Managed, g.SeriesField.RootReferences, true, true, false),
                new PlotSeriesInfo("Non-null root references", "", g.DP.Managed, g.SeriesField.NonNullRootReferences, true, true, false),
                new PlotSeriesInfo("Instance references", "", g.DP.Managed, g.SeriesField.InstanceReferences, true, true, false),
                new PlotSeriesInfo("Bytes moved", "Bytes", g.DP.Managed, g.SeriesField.BytesMoved, true, true, false),
                new PlotSeriesInfo("Total resource instances", "Instances", g.DP.Resource, g.SeriesField.TotalInstances),
                new PlotSeriesInfo("Total resource bytes", "Bytes", g.DP.Resource, g.SeriesField.TotalBytes),
                new PlotSeriesInfo("Resource allocs/sec", "Allocs/sec", g.DP.Resource, g.SeriesField.AllocsPerSec),
                new PlotSeriesInfo("Resource bytes/sec", "Bytes/sec", g.DP.Resource, g.SeriesField.BytesPerSec)
            };
            // NextSeriesColor picks from these nine in order, by series count.
            seriesColors = new Color[]
            {
                Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink,
                Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen
            };
        }

        private sealed partial class PlotSeriesInfo
        {
            /// <summary>
            /// Stores name in N, unit in zt, primary in E, countBased in n, kind in r, field in zu
            /// and conditional in c. UpdatePlotVisibility reads r, zu and the three flags.
            /// </summary>
            internal PlotSeriesInfo(string name, string unit, g.DP kind, g.SeriesField field, bool primary, bool countBased, bool conditional)
            {
                N = name;
                zt = unit;
                E = primary;
                n = countBased;
                r = kind;
                zu = field;
                c = conditional;
            }

            /// <summary>
            /// Defaults to E true, n true and c false.
            /// </summary>
            internal PlotSeriesInfo(string name, string unit, g.DP kind, g.SeriesField field)
                : this(name, unit, kind, field, true, true, false)
            {
            }

            /// <summary>
            /// Fills the kind with DP.None, which GetPlot rejects with ArgumentException.
            /// </summary>
            internal PlotSeriesInfo(string name, string unit, g.SeriesField field, bool primary, bool countBased, bool conditional)
                : this(name, unit, g.DP.None, field, primary, countBased, conditional)
            {
            }

            /// <summary>
            /// True for exactly four fields: total instances, total bytes and the two per-second
            /// rates; every other field gives false.
            /// </summary>
            internal bool IsCumulative
            {
                get
                {
                    switch (zu)
                    {
                        case g.SeriesField.TotalInstances:
                        case g.SeriesField.TotalBytes:
                        case g.SeriesField.AllocsPerSec:
                        case g.SeriesField.BytesPerSec:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        private partial class PlotSeries
        {
            /// <summary>
            /// The undisposed and live plots may be null, as UnmanagedSeries passes them; w is
            /// copied from entry.J.
            /// </summary>
            protected PlotSeries(Es entry, Ys series, Color color, bY primaryPlot, YN undisposedPlot, YN livePlot)
            {
                L = primaryPlot;
                O = undisposedPlot;
                f = livePlot;
                this.W = color;
                this.K = series;
                w = entry.J;
            }

            internal Color SeriesColor
            {
                get { return this.W; }
            }

            internal Ys Series
            {
                get { return this.K; }
            }

            /// <summary>
            /// Null plots count as ready, so for an unmanaged series only the primary plot's wB
            /// decides the result.
            /// </summary>
            internal bool IsFullyVisible()
            {
                bool visible = true;
                if (L != null)
                    visible &= L.wB();
                if (O != null)
                    visible &= O.wB();
                if (f != null)
                    visible &= f.wB();
                return visible;
            }

            internal bY PrimaryPlot
            {
                get { return L; }
            }

            /// <summary>
            /// Totals and rates map to the primary plot, undisposed fields to O, and live or
            /// disposed fields to f, which is null for unmanaged series. Any other field, such as
            /// Gen0Collections, throws ArgumentException.
            /// </summary>
            internal bX SelectPlotTarget(g.SeriesField field)
            {
                switch (field)
                {
                    case g.SeriesField.TotalInstances:
                    case g.SeriesField.TotalBytes:
                    case g.SeriesField.AllocsPerSec:
                    case g.SeriesField.BytesPerSec:
                        return L;
                    case g.SeriesField.UndisposedInstances:
                    case g.SeriesField.UndisposedBytes:
                        return O;
                    case g.SeriesField.LiveInstances:
                    case g.SeriesField.LiveBytes:
                    case g.SeriesField.DisposedInstances:
                        return f;
                    default:
                        throw new ArgumentException("realTimePlotType", "realTimePlotType");
                }
            }
        }

        private sealed partial class ManagedSeries : PlotSeries
        {
            /// <summary>
            /// Builds all three plots from the entry, and records in b whether the entry's type is
            /// disposable, which RefreshSeries uses in instance sort mode.
            /// </summary>
            internal ManagedSeries(Er entry, Ys series, Color color)
                : base(entry, series, color, new bC(entry), new Yw(entry), new Yq(entry))
            {
                b = entry.b.IsDisposable;
            }
        }

        private sealed class UnmanagedSeries : PlotSeries
        {
            /// <summary>
            /// Only a primary ResourceDeltaSeries is built, with the cumulative flag passed
            /// through; the other two plots stay null.
            /// </summary>
            internal UnmanagedSeries(EntryList entry, Ys series, Color color, bool cumulative)
                : base(entry, series, color, new ResourceDeltaSeries(entry, cumulative), null, null)
            {
            }
        }

        private sealed partial class ScalarSeries : C.ChartDataSource
        {
            /// <summary>
            /// Holds one double; setting Value stores it and then calls base.Q().
            /// </summary>
            internal ScalarSeries(double value)
            {
                E = value;
            }

            internal double Value
            {
                get { return E; }
                set
                {
                    E = value;
                    base.Q();
                }
            }

            public override C.ChartColumnType[] GetDataTypes()
            {
                // Slot 0 keeps the enum's zero value and slot 1 is String.
                C.ChartColumnType[] types = new C.ChartColumnType[2];
                types[1] = C.ChartColumnType.String;
                return types;
            }

            /// <summary>
            /// Ignores index: every call writes the value into column 0 and an empty string into
            /// column 1, then returns false.
            /// </summary>
            public override bool FillValues(int index, C.ChartRow row)
            {
                row.E[0].b = E;
                row.E[1].s = "";
                return false;
            }

            public override int GetFieldCount()
            {
                return 1;
            }
        }

        private sealed partial class ByteAxisFormatter : C.Cu
        {
            internal ByteAxisFormatter(string[] units)
            {
                N = units;
            }

            /// <summary>
            /// Divides by 1024 while the value exceeds 10240 and a larger unit remains, and returns
            /// the matching scale and unit. With three or more units, 5,000,000 becomes 4882.8
            /// after one step, giving scale 1/1024 and N[1]; exactly 10240 stays at index 0. N must
            /// hold at least one unit, or N[0] throws.
            /// </summary>
            public C.CH FormatBytes(double value, string format, string unit)
            {
                int index = 0;
                double scale = 1d;
                while (value > 10240d && index < N.Length - 1)
                {
                    index++;
                    value /= 1024d;
                    scale /= 1024d;
                }
                return new C.CH(scale, N[index], (string)null);
            }
        }
    }

    internal sealed partial class ProfilerDetailsPresenter : PresenterBase, g.wZ, g.IComparisonView, IDisposable
    {
        /// <summary>
        /// Reset and restart both call r.rt with m.N; a snapshot instead passes m.N and the event's
        /// p to t.QK.
        /// </summary>
        private void OnSessionReset(object sender, EventArgs e)
        {
            RefreshDetails();
        }

        private void OnSnapshotCollected(object sender, Ed e)
        {
            t.QK(m.N, e.p);
        }

        private void OnSessionRestarted(object sender, EventArgs e)
        {
            RefreshDetails();
        }

        /// <summary>
        /// Calls base.Dispose first and then removes the three handlers that this class attaches.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m.f -= new EventHandler(OnSessionRestarted);
            m.E -= new Eu(OnSnapshotCollected);
            m.O -= new EventHandler(OnSessionReset);
        }

        protected internal override void OnLoaded()
        {
            base.OnLoaded();
        }

        private void RefreshDetails()
        {
            r.rt(m.N);
        }
    }

    internal sealed partial class InstanceFieldAccessor : ComponentPropertyDescriptor
    {
        /// <summary>
        /// Defines twelve readable fields; only "Collect" is given the extra false argument.
        /// </summary>
        static InstanceFieldAccessor()
        {
            F = new PropertyDefinition[]
            {
                new PropertyDefinition("IsResource", typeof(bool)),
                new PropertyDefinition("Collect", typeof(bool), false),
                new PropertyDefinition("Namespace", typeof(string)),
                new PropertyDefinition("Name", typeof(string)),
                new PropertyDefinition("TotalInstancesCount", typeof(int)),
                new PropertyDefinition("LiveInstancesCount", typeof(int)),
                new PropertyDefinition("TotalBytesCount", typeof(long)),
                new PropertyDefinition("LiveBytesCount", typeof(long)),
                new PropertyDefinition("AllocsPerSec", typeof(double)),
                new PropertyDefinition("BytesPerSec", typeof(double)),
                new PropertyDefinition("DisposedInstancesCount", typeof(int)),
                new PropertyDefinition("UndisposedInstancesCount", typeof(int))
            };
        }

        /// <summary>
        /// obj must be an Es, or the cast throws InvalidCastException; the lookup itself goes
        /// through the entry's x with true and t.Wy().
        /// </summary>
        public override object GetValue(object obj, string propertyName)
        {
            Es descr = (Es)obj;
            return descr.x(propertyName, true, t.Wy());
        }

        /// <summary>
        /// Only "Collect" is writable, matched case-sensitively; any other name throws
        /// InvalidOperationException. value must be a boxed bool, since the cast throws on anything
        /// else, including null.
        /// </summary>
        protected override void SetValue(object obj, string propertyName, object value)
        {
            if (propertyName == "Collect")
            {
                Es descr = (Es)obj;
                // j is set before the type checks, so every Es stores the value, but only Er and
                // EntryList entries also forward it to o.
                descr.j = value;
                if (descr is Er)
                {
                    // A true value calls ah with the type in b and a false one calls aa; EntryList
                    // entries use ab and aV with g in the same way.
                    if ((bool)value)
                    {
                        o.ah(((Er)descr).b);
                        return;
                    }
                    o.aa(((Er)descr).b);
                    return;
                }
                if (descr is EntryList)
                {
                    if ((bool)value)
                    {
                        o.ab(((EntryList)descr).g);
                        return;
                    }
                    o.aV(((EntryList)descr).g);
                }
                return;
            }
            throw new InvalidOperationException("The field '" + propertyName + "' is readonly.");
        }
    }

    public partial class ChartInteractionController : GraphComponent
    {
        /// <summary>
        /// A real change records whether the current tracker is running (Jh), stops it, switches c
        /// to J for Absolute or to m for Relative, then restores that running state on the new
        /// tracker. Any other value keeps c but still stops and restarts it.
        /// </summary>
        public K.rs TimeMode
        {
            get { return i; }
            set
            {
                if (i != value)
                {
                    i = value;
                    bool hover = c.Jh();
                    c.HQ(false);
                    switch (i)
                    {
                        case K.rs.Absolute:
                            c = J;
                            break;
                        case K.rs.Relative:
                            c = m;
                            break;
                    }
                    c.HQ(hover);
                }
            }
        }

        protected internal override void OnInitializing()
        {
            base.OnInitializing();
            // The tracker starts out stopped until the first drag.
            c.HQ(false);
        }

        protected internal override void OnSaveState()
        {
            base.OnSaveState();
        }

        /// <summary>
        /// Any canvas other than E throws before base is called. It then hands s to both trackers,
        /// registers c with Tz, and subscribes to host closing and to two canvas events;
        /// OnCanvasDetached undoes each step.
        /// </summary>
        public override void OnCanvasAttached(K.GraphCanvas canvas)
        {
            if (canvas != E)
            {
                throw new InvalidOperationException("Wrong canvas");
            }
            base.OnCanvasAttached(canvas);

            J.Hb(s);
            m.Hb(s);
            E.Tz(c);
            GraphHost host = base.s.L;
            host.x += new CancelEventHandler(OnHostClosing);
            E.Tx(new EventHandler(OnCanvasChanged));
            E.Ta(new EventHandler(OnCanvasChanged));
        }

        private void OnCanvasChanged(object sender, EventArgs e)
        {
            // c is checked for null before bV is called on it.
            if (c != null)
                c.bV();
        }

        public override void OnCanvasDetached()
        {
            // Unsubscribes the same handlers that attach added, stops the tracker, and clears the
            // trackers' s and both canvas registrations.
            base.OnCanvasDetached();

            GraphHost host = base.s.L;
            host.x -= new CancelEventHandler(OnHostClosing);
            E.RemoveCanvasChanged(new EventHandler(OnCanvasChanged));
            E.RemoveTransformChanged(new EventHandler(OnCanvasChanged));
            c.HQ(false);
            J.Hb((K.rv)null);
            m.Hb((K.rv)null);
            E.Tz((K.rM)null);
            E.cE((K.rI)null);
        }

        /// <summary>
        /// The tracker stops only when both host.L and E.bK() are false.
        /// </summary>
        private void StopIfIdle()
        {
            GraphHost host = base.s.L;
            if (!host.L && !E.bK())
                c.HQ(false);
        }

        public override void OnDragStart(K.GraphPointerEvent e)
        {
            // Positions the tracker at the pointer before starting it.
            c.F(new GaltaVan.UI.PointD(e.F(), e.NY()));
            c.HQ(true);
        }

        public override void OnDragEnd(K.GraphPointerEvent e)
        {
            StopIfIdle();
        }

        private void OnHostClosing(object sender, CancelEventArgs e)
        {
            StopIfIdle();
        }

        /// <summary>
        /// When E.iZ() returns N, the tracker follows N.b rather than the pointer position.
        /// </summary>
        public override void OnDragMove(K.GraphPointerEvent e)
        {
            base.OnDragMove(e);
            double x, y;
            if (E.iZ() == N)
            {
                x = N.b.X;
                y = N.b.Y;
            }
            else
            {
                x = e.F();
                y = e.NY();
            }
            c.HQ(true);
            c.F(new GaltaVan.UI.PointD(x, y));
        }

        /// <summary>
        /// A positive wheel value scales by 1.2 about the pointer; zero or negative scales by
        /// 0.8333… (1/1.2), so one step in and one step out cancel. The event is then passed to
        /// gJ(true).
        /// </summary>
        public override void OnWheelZoom(K.rL e)
        {
            base.OnWheelZoom(e);
            if (e.F() > 0d)
                base.F().Iw(1.2, new GaltaVan.UI.PointD(((K.GraphPointerEvent)e).F(), ((K.GraphPointerEvent)e).NY()));
            else
                base.F().Iw(0.8333333333333334, new GaltaVan.UI.PointD(((K.GraphPointerEvent)e).F(), ((K.GraphPointerEvent)e).NY()));
            ((K.GraphPointerEvent)e).gJ(true);
        }

        private sealed partial class ZoomPanBehavior : K.rI
        {
            /// <summary>
            /// Builds x from X.t with 0.5 and 0.3, then sets its scale at once so the first
            /// ComputeTargetPoint starts from current values.
            /// </summary>
            internal ZoomPanBehavior(ChartInteractionController owner)
            {
                X = owner;
                x = new K.rJ(X.t, 0.5, 0.3);
                UpdateScale();
            }

            /// <summary>
            /// Refreshes the scale, stores x.TV(point) in b, and moves from b toward point by
            /// factor = E.bJ() / c.JP().F(). For b=(10,10), point=(14,13) and factor 0.5, the
            /// result is (12,11.5); a factor of 1 returns point unchanged.
            /// </summary>
            public GaltaVan.UI.PointD ComputeTargetPoint(GaltaVan.UI.PointD point)
            {
                UpdateScale();
                b = x.TV(point);
                double dx = point.X - b.X;
                double dy = point.Y - b.Y;
                double factor = X.E.bJ() / X.c.JP().F();
                return new GaltaVan.UI.PointD(b.X + dx * factor, b.Y + dy * factor);
            }

            private void UpdateScale()
            {
                // scale is the reciprocal of E.bJ(): bJ 2 gives 0.5, and TQ then gets X.t * 0.5
                // while To gets 0.5.
                double scale = 1d / X.E.bJ();
                x.TQ(X.t * scale);
                x.To(scale);
            }
        }
    }
}
