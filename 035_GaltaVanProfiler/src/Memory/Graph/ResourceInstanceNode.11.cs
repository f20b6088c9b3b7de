/*
 * Instance graph node for resources, which reads its resource instance id from the node's attached
 * data on each access.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GaltaVan.Collections;

using GaltaVan.Collections.Graph;
using GaltaVan.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public ResourceInstanceId ResourceInstanceId {
            // The cast throws InvalidCastException unless Data is ResourceData, and a null Data
            // throws NullReferenceException.
            get { return ((ResourceData)Data).ResourceInstanceId; }  
        }
    }
}
