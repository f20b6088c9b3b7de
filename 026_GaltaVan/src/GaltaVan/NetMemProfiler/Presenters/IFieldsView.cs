/*
 * Contract for the view that shows the fields of type instances within a profiler comparison. A
 * presenter sets the type, the base instance, the name provider and display options such as hex
 * output, presentation style, column sorting, GC handle identification and additional references.
 * The user's current pick comes back read-only through SelectedInstance.
 */
using System;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IFieldsView
    {
        ProfilerComparison Comparison { get; set; }
        bool ShowHex { get; set; }
        FieldsPresentationStyle FieldsView { get; set; }
        bool AllowColumnSort { get; set; }
        bool EnableGCHandleIdentification { get; set;}
        bool IncludeAdditionalReferences { get; set; }
        UICommandBindingCollection CommandBindings { get; }

        TypeInstance SelectedInstance { get; }
        TypeInstance BaseInstance { get; set; }

        ManagedType Type { get; set; }
        string EmptyFieldsMessage { get; set; }
        NameProvider NameProvider { get; set; }
    }
}
