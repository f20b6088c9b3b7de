/*
 * Builds the HTML texts shown for a single type instance. The type description is delegated to
 * InstanceRootGraphProvider. The instance line holds the instance's size, its age when the session
 * is not attached, and the root flags of GC handle pseudo types, with icons for new, disposed and
 * leaked instances. Both methods return empty formatted text for a null instance.
 */
using System;

using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;

namespace App.Memory.Presenters
{
    public class InstanceInfoPresenter : PresenterBase
    {
        internal new DetailsViewModel View
        {
            get { return (DetailsViewModel) base.View; }
        }

        private FormattedText GetTypeDescription(TypeInstance instance)
        {
            if( instance != null )
            {
                ManagedType type = instance.ManagedType;
                return InstanceRootGraphProvider.BuildTypeDetailsHtml(type, Session, false);
            }
            return FormattedText.Empty;
        }

        private FormattedText GetInstanceDescription(TypeInstance instance)
        {
            if( instance != null )
            {
                string format;
                // The attached format has no {1} placeholder, so the age argument passed below is
                // not shown while attached.
                if( Session.IsAttached )
                    format = "Instance bytes: {0:N0}";
                else
                    format = "Instance bytes: {0:N0}; Age: {1}";

                // Age is measured against the GC count of the instance's own runtime, as held by
                // the comparison.
                int gcCount = Comparison.GetGcCount(instance.Runtime);
                string text = string.Format(FormatSettings.Culture, format, instance.Size, instance.GetAge(gcCount));

                if( instance.ManagedType.IsGCHandlePseudoType )
                {
                    GCHandleRootReferrer gcHandleRoot = Comparison.GetRootFromGCHandle(instance.InstanceId);
                    RootFlags flags;
                    // When no root can be found for the handle, it is described with the Weak
                    // flag.
                    if( gcHandleRoot != null )
                        flags = gcHandleRoot.RootFlags;
                    else
                        flags = RootFlags.Weak;

                    // The flag text followed by " GCHandle; " is put in front of the size text.
                    text = RootReferrer.GetRootFlagsText(FormatSettings.DisplayCulture, flags, true) + " GCHandle; " + text;
                }

                TextBuilder builder = new TextBuilder();
                // The new-instance icon needs both new-and-removed data in the comparison and
                // IsNew on the instance.
                if( Comparison.HasNewAndRemovedData && instance.IsNew )
                    builder.AppendIcon("NewInstance.png", "New instance");
                if( instance.IsDisposed )
                    builder.AppendIcon("DisposedInstance.png", "Disposed instance");
                if( instance.IsMemoryLeak )
                    builder.AppendIcon("MemLeak.png", "Memory leak instance");

                builder.AppendText(text);
                return new FormattedText(builder.ToString(), TextFormat.Html);
            }
            return FormattedText.Empty;
        }
    }
}
