/*
 * Three values, Always, OnlySafe and Never, choose how readily the resource tracker injects code.
 */
using System;
using GaltaVan.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    public enum CodeInjection
    {
        Always,
        OnlySafe,
        Never,
    }
}
