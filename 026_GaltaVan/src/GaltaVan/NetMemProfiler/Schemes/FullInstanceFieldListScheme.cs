/*
 * Describes a field-list scheme by a field id and fixed read-only, sorting and grouping flags, and
 * produces a string key from them.
 */
using System;

namespace GaltaVan.NetMemProfiler.Schemes
{
    /// <summary>
    /// The full key used to identical a scheme, with all the capabilities
    /// of the scheme. 
    /// </summary>
    public sealed class FullInstanceFieldListScheme
    {
        private string fieldId;
        private bool displayAsReadOnly;
        private bool supportsSorting;
        private bool supportsGrouping;

        internal FullInstanceFieldListScheme(string fieldId, bool displayAsReadOnly, bool supportsSorting, bool supportsGrouping)
        {
            // An empty id is rejected as well as null, both with ArgumentNullException.
            if (String.IsNullOrEmpty(fieldId))
                throw new ArgumentNullException("fieldId");

            this.fieldId = fieldId;
            this.displayAsReadOnly = displayAsReadOnly;
            this.supportsSorting = supportsSorting;
            this.supportsGrouping = supportsGrouping;
        }

        public string FieldId
        {
            get
            {
                return this.fieldId;
            }
        }

        public bool CanSelectMultiple
        {
            get
            {
                // Multiple selection is offered exactly when grouping is supported.
                return supportsGrouping;
            }
        }

        public override string ToString()
        {
            // The key is built from the id, read-only flag and sorting flag only, so two schemes
            // that differ only in grouping give the same string.
            return ScalarInstancesFieldListScheme.BuildScalarFullKey(this.fieldId, displayAsReadOnly, supportsSorting);
        }
    }
}
