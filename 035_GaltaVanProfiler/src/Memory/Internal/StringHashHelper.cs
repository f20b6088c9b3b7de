/*
 * Computes a 32-bit FNV-1a hash of a string and returns 0 for null.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory.Internal;
using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.Memory.Internal
{
  internal sealed class StringHashHelper
  {
    // FNV-1a
    internal static uint CalculateHash(string value)
    {
      uint u = default;

      if (value != null)
      {
        u = 2166136261U;
        for (int i = 0; i < value.Length; ++i)
          u = unchecked((uint)(value[i] ^ u) * 16777619U);
      }

      return u;
    }
  }
}
