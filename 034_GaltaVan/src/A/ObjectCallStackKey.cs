/*
 * Pairs an object id with a call stack id as one value key, compared field by field and exposing
 * the call stack id through the profiler's call stack key interface.
 */
namespace A
{
    struct ObjectCallStackKey : System.IEquatable<ObjectCallStackKey>, GaltaVan.Profiler.ICallStackKey
    {
        private uint _objectId;
        private GaltaVan.Profiler.CallStackId _callStackId;

        internal ObjectCallStackKey(uint objProf, GaltaVan.Profiler.CallStackId callStackId) 
        {
            _objectId = objProf;
            _callStackId = callStackId;
        }

        internal uint ObjectId
        {
            get { return _objectId; }
        }

        internal GaltaVan.Profiler.CallStackId CallStackId
        {
            get { return _callStackId; }
        }

        GaltaVan.Profiler.CallStackId GaltaVan.Profiler.ICallStackKey.CallStackId
        {
            get { return _callStackId; }
        }
        
        public override int GetHashCode()
        {
            // Object id 3 with a call stack hash of 10 gives 13, as does id 4 with hash 9; Equals
            // tells such pairs apart.
            return (int)_objectId + _callStackId.GetHashCode();
        }

        public override bool Equals(object other)
        {
            // Null or any other type gives false.
            return other is ObjectCallStackKey && this.Equals((ObjectCallStackKey)other);
        }

        public bool Equals(ObjectCallStackKey other)
        {
            // Both the object id and the call stack id must match.
            return other._objectId == _objectId && other._callStackId == _callStackId;
        }    
    }
}
