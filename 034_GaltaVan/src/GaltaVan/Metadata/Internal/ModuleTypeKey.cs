/*
 * Value key pairing a module id with a type token so the pair can be used in hashed lookups. Two
 * keys are equal only when both fields match.
 */
using System;

namespace GaltaVan.Metadata.Internal
{
    internal struct ModuleTypeKey : System.IEquatable<ModuleTypeKey>
    {
        #region Public Fields

        internal uint ModuleId; // ModuleID
        internal uint TypeToken; // Type token

        #endregion Public Fields

        #region Public Constructors

        internal ModuleTypeKey( uint moduleId, uint typeToken )
        {
            this.ModuleId = moduleId;
            this.TypeToken = typeToken;
        }

        #endregion Public Constructors

        #region Public Methods

        public override int GetHashCode()
        {
            // Adds the module id's hash to the token and truncates the result to int. Swapped
            // pairs such as (1, 2) and (2, 1) get the same hash, and Equals tells them apart.
            return (int)(this.ModuleId.GetHashCode() + this.TypeToken);
        }

        public bool Equals( ModuleTypeKey other )
        {
            return (other.TypeToken == this.TypeToken && other.ModuleId == this.ModuleId);
        }

        #endregion Public Methods
    }
}
