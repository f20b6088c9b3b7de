/*
 * Holds a native thread id paired with a call stack id, exposed both directly and through
 * ITraceData, with value equality and hashing that cover both fields.
 */
using System;

using GaltaVan;
using GaltaVan.Profiler.Client;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.Profiler.Native
{
    internal struct UnmanagedTraceData : IEquatable<UnmanagedTraceData>, ITraceData
    {
        private uint _nativeThreadId;
        private CallStackId _callStackId;

        internal UnmanagedTraceData( uint nativeThreadId, CallStackId callStackId )
        {
            _nativeThreadId = nativeThreadId;
            _callStackId = callStackId;
        }

        internal uint NativeThreadId
        {
            get { return _nativeThreadId; }
        }

        internal CallStackId CallStackId
        {
            get { return _callStackId; }
        }

        CallStackId ITraceData.CallStackId
        {
            get { return _callStackId; }
        }

        public override int GetHashCode()
        {
            // Adds the thread id to the call stack hash and casts the sum to int; for example,
            // thread 5 with stack hash 10 gives 15. Pairs with equal sums collide, and Equals
            // tells them apart.
            return (int)( _nativeThreadId + (uint)_callStackId.GetHashCode() );
        }

        public override bool Equals( Object other )
        {
            // Null or any other type yields false before the unboxing cast runs.
            return ( other is UnmanagedTraceData ) && this.Equals( (UnmanagedTraceData)other );
        }

        public bool Equals( UnmanagedTraceData other )
        {
            return other._nativeThreadId == _nativeThreadId && other._callStackId == _callStackId;
        }
    }

}
