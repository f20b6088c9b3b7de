/*
 * Enums for presenter options and view modes; many values carry LocalizedDescription, EditorLabel
 * or MetadataType attributes that pair them with keys in Resources, from which editors take
 * localized labels and descriptions.
 */
using System;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Properties;
using PropertyGridSettings.Metadata;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public enum IgnoreAllocationOption
    {
        /// <summary>
        /// Don't report allocations originating from the method
        /// </summary>
        [LocalizedDescription("IgnoreForMethod", typeof(Resources))]
        [EditorLabel("IgnoreForMethod", typeof(Resources))]
        IgnoreForMethod,

        /// <summary>
        /// Don't report allocations originating from the method, or directly called methods
        /// </summary>
        [LocalizedDescription("IgnoreForContainedMethods", typeof(Resources))]
        [EditorLabel("IgnoreForContainedMethods", typeof(Resources))]
        IgnoreForContainedMethods,


        /// <summary>
        /// Report allocations that don't originate from the method or (directly) called methods
        /// </summary>
        [LocalizedDescription("IgnoreForCallStack", typeof(Resources))]
        [EditorLabel("IgnoreForCallStack", typeof(Resources))]
        IgnoreForCallStack,
    }

    /// <summary>
    /// Scope of an ignore rule: Always has no limit, and the others limit it to types, allocations,
    /// both of those, or instances. Values have no explicit numbers, so reordering them changes
    /// their stored values.
    /// </summary>
    internal enum IgnoreOption
    {
        [LocalizedDescription("IgnoreOptionAlways", typeof(Resources))]
        [EditorLabel("IgnoreOptionAlways", typeof(Resources))]
        Always,
        
        [LocalizedDescription("IgnoreOptionInTypes", typeof(Resources))]
        [EditorLabel("IgnoreOptionInTypes", typeof(Resources))]
        IgnoreForTypes,
        
        [LocalizedDescription("IgnoreOptionInAllocations", typeof(Resources))]
        [EditorLabel("IgnoreOptionInAllocations", typeof(Resources))]
        IgnoreForAllocations,
        
        [LocalizedDescription("IgnoreOptionInTypesAndAllocations", typeof(Resources))]
        [EditorLabel("IgnoreOptionInTypesAndAllocations", typeof(Resources))]
        IgnoreForTypesAndAllocations,
        
        [LocalizedDescription("IgnoreOptionInInstances", typeof(Resources))]
        [EditorLabel("IgnoreOptionInInstances", typeof(Resources))]
        IgnoreForInstances,
    }

    /// <summary>
    /// Kind of row in a root path: a path entry, the root, or a truncation marker.
    /// </summary>
    public enum RootPathViewItemType
    {
        RootPathEntry,
        Root,
        Truncated
    }

    /// <summary>
    /// Values combine as bits even without [Flags]: Both (3) is Left (1) | Right (2). All four
    /// share one MetadataType key.
    /// </summary>
    public enum RootPathItemNavigation
    {
        [MetadataType("RootPathItemNavigation", typeof(Resources))]
        None = 0,
        [MetadataType("RootPathItemNavigation", typeof(Resources))]
        Left = 1,
        [MetadataType("RootPathItemNavigation", typeof(Resources))]
        Right = 2,
        [MetadataType("RootPathItemNavigation", typeof(Resources))]
        Both = 3
    }

    /// <summary>
    /// Single or consecutive selection of root path items, each with its own metadata key.
    /// </summary>
    public enum RootPathItemSelectionStyle
    {
        [MetadataType("RootPathSelectionStyleSingle", typeof(Resources))]
        Single,
        [MetadataType("RootPathSelectionStyleConsecutive", typeof(Resources))]
        Consecutive
    }

    /// <summary>
    /// Internal kind of type details: a type, a GC handle, an array or a filter.
    /// </summary>
    enum TypeDetailsKind
    {
        Type,
        GCHandle,
        Array,
        Filter
    }


    internal enum MergedTextType
    {
        Managed,
        Native
    }

    /// <summary>
    /// Which start-profiling panel is shown, if any.
    /// </summary>
    public enum StartProfilingPanel
    {
        None,
        Initial,
        WaitForSnapshot
    }
}
