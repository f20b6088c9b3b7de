// Stand-in for yFiles' data providers and maps (values attached to nodes, edges or any key).
using System.Collections.Generic;

namespace yWorks.yFiles.Algorithms
{
    public interface IDataProvider
    {
        object Get(object dataHolder);
        bool GetBool(object dataHolder);
        double GetDouble(object dataHolder);
        int GetInt(object dataHolder);
    }

    public interface IDataAcceptor
    {
        void Set(object dataHolder, object value);
        void SetBool(object dataHolder, bool value);
        void SetDouble(object dataHolder, double value);
        void SetInt(object dataHolder, int value);
    }

    public interface IDataMap : IDataProvider, IDataAcceptor
    {
    }

    public interface INodeMap : IDataMap
    {
    }

    public interface IEdgeMap : IDataMap
    {
    }

    /// <summary>A map backed by a hash table; unset keys read as null, false or 0.</summary>
    internal sealed class HashedDataMap : INodeMap, IEdgeMap
    {
        private readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public object Get(object dataHolder)
        {
            object value;
            values.TryGetValue(dataHolder, out value);
            return value;
        }

        public bool GetBool(object dataHolder) => Get(dataHolder) is bool b && b;

        public double GetDouble(object dataHolder) => Get(dataHolder) is double d ? d : 0.0;

        public int GetInt(object dataHolder) => Get(dataHolder) is int i ? i : 0;

        public void Set(object dataHolder, object value) => values[dataHolder] = value;

        public void SetBool(object dataHolder, bool value) => values[dataHolder] = value;

        public void SetDouble(object dataHolder, double value) => values[dataHolder] = value;

        public void SetInt(object dataHolder, int value) => values[dataHolder] = value;

        internal void Clear() => values.Clear();
    }
}

namespace yWorks.yFiles.Algorithms.Util
{
    public static class Maps
    {
        public static IDataMap CreateHashedDataMap() => new HashedDataMap();
    }
}
