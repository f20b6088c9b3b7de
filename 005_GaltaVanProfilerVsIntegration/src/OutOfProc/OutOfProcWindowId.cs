/*
 * Wraps a Guid as a serializable window identifier with value equality. Equals, ==, !=,
 * GetHashCode and ToString all delegate to the inner Guid, so two ids are equal exactly when their
 * Guids are. New ids come from NewId or from parsing a string, and Empty is the struct's default
 * value.
 */
namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    [DataContract]
    [Serializable]
    [Obfuscation]
	public struct OutOfProcWindowId: IEquatable<OutOfProcWindowId>
	{
        public static readonly OutOfProcWindowId Empty;

        [DataMember]
        private Guid id;

		private OutOfProcWindowId(Guid id)
		{
			this.id = id;
		}

        /// <summary>
        /// new Guid(string) throws on null or malformed text, so a bad id fails here.
        /// </summary>
        public OutOfProcWindowId(string id)
        {
			this.id = new Guid(id);
        }

        public static OutOfProcWindowId NewId()
        {
            return new OutOfProcWindowId(Guid.NewGuid());
        }

        public bool Equals(OutOfProcWindowId other)
        {
            return id == other.id;
        }

        public static bool operator ==(OutOfProcWindowId op1, OutOfProcWindowId op2)
        {
            return op1.id == op2.id;
        }

        public static bool operator !=(OutOfProcWindowId op1, OutOfProcWindowId op2)
        {
            return op1.id != op2.id;
        }

        public override bool Equals(object obj)
        {
            // Returns false for null and for boxed values of any other type.
            return obj is OutOfProcWindowId && Equals((OutOfProcWindowId) obj);
        }

        public override string ToString()
        {
            return id.ToString();
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
	}
}
