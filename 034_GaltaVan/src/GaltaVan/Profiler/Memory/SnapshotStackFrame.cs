/*
 * Immutable holder for one stack frame's class id, function index, ip, line and column, compared
 * field by field.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    internal sealed class SnapshotStackFrame : IEquatable<SnapshotStackFrame>
    {
        private readonly int _classId;
        private readonly int _functionIndex;
        private readonly long _ip;
        private readonly int _line;
        private readonly int _column;

        internal SnapshotStackFrame(int classId, int functionIndex, long ip, int line, int column)
        {
            _classId = classId;
            _functionIndex = functionIndex;
            _ip = ip;
            _line = line;
            _column = column;
        }

        internal int ClassId
        {
            get { return _classId; }
        }

        internal int FunctionIndex
        {
            get { return _functionIndex; }
        }

        internal long Ip
        {
            get { return _ip; }
        }

        internal int Line
        {
            get { return _line; }
        }

        internal int Column
        {
            get { return _column; }
        }

        /// <summary>
        /// Some fields are shifted before being XORed together, and only the low 32 bits of ip take
        /// part. Example: class id 1, function index 2 and all other fields 0 give 65536 ^ 2 =
        /// 65538.
        /// </summary>
        public override int GetHashCode()
        {
            return _classId << 16 ^ _functionIndex ^ (int)_ip ^ _line << 12 ^ _column << 8;
        }

        /// <summary>
        /// Two frames are equal only when all five fields match, so equal frames always produce the
        /// same hash code.
        /// </summary>
        public bool Equals(SnapshotStackFrame other)
        {
            return _classId == other._classId && _functionIndex == other._functionIndex && _ip == other._ip && _line == other._line && _column == other._column;
        }
    }
}
