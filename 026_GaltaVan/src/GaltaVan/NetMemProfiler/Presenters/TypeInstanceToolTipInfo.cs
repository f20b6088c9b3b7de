/*
 * Holds, as public mutable fields, what a type-instance tooltip shows: its title, instance id,
 * found analysis issues, and optional held and reachable instance sizes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Profiler.Services;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class TypeInstanceToolTipInfo
    {
        public String Title;
        public TypeInstanceId InstanceId;
        public IList<FoundAnalysisIssue> InstanceIssues;
        /// <summary>
        /// Nullable, so a tooltip can have no held or reachable size.
        /// </summary>
        public ExtendedSize? HeldInstances;
        public ExtendedSize? ReachableInstances;
    }
}
