/*
 * Abstract base for command providers over graph elements keyed by hMS. Subclasses supply uW,
 * which returns an item's entries, and a. W enables each command by default, and overriders such
 * as hMh call it first. H holds a hoS<hMS> that can be set only once, and the hYJ.H interface
 * property reads l and casts assigned values to hoS<hMS>.
 */
#region Using directives

using System;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Util;
using GaltaVan.UI;
using GaltaVan.Drawing;

using g = GaltaVan.Drawing;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;

#endregion

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Abstract base class for providers of UI commands for graph elements.
    /// </summary>
    public abstract partial class hYz<hMS> : hYJ
        where hMS : IEquatable<hMS>
    {
        hMJ hYJ.H
        {
            get { return l; }
            set
            {
                H = (hoS<hMS>)value;
            }
        }

        public hoS<hMS> H
        {
            get { return this.l as hoS<hMS>; }
            protected set
            {
                // Assigning the same object again is allowed; any different value after one is set
                // throws.
                if (l != null && l != value)
                    throw new InvalidOperationException("Cannot change GraphPresenter in a GraphElementCommandProvider");
                l = value;
            }
        }

        public abstract ICollection<CommandData> uW(Q.IT p0);

        public abstract void a(Q.IT p0, UICommand p1, CommandState p2);

        public virtual void W(Q.IT b, UICommand c, CommandUpdater d)
        {
            d.enable();
        }
    }
}
