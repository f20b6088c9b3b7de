/*
 * Internal contract joining IProfileView and IRealTimeView with name, enabled, visible and
 * modified state, a profile mode, a bulk Apply of targets with a replace flag, change and refresh
 * events, and an owner and context.
 */
namespace App.Inspector
{
    using System;

    using Framework;

    internal interface IProfilingTarget : IProfileView, IRealTimeView
    {
        string Name { get; set; }

        bool IsEnabled { get; set; }

        bool IsVisible { get; set; }

        event EventHandler ValueChanged;

        bool IsModified { get; set; }

        ProfileTarget Mode { get; set; }

        void Apply(ProfileTarget[] targets, bool replace);

        event EventHandler Refreshed;

        OwnerView Owner { get; }

        ViewContext Context { get; }
    }
}
