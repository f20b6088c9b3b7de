/*
 * Plain data holder that groups an instance's title and id with its found issues and two optional
 * sizes. All fields are public and start unset.
 */
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.UI
{
    public class InstanceIssuesInfo
    {
        public string Title;
        public TypeInstanceId InstanceId;
        public IList<FoundAnalysisIssue> Issues;
        public ExtendedSize? Size;
        public ExtendedSize? ReferencedSize;

        public InstanceIssuesInfo()
        {
        }
    }
}
