using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Collects the validation errors of a view model during one validation pass. Errors are kept
    /// per property name; an error that belongs to no property is kept under the empty name.
    /// </summary>
    public class ModelValidator
    {
        private sealed class Entry
        {
            public string Text;
            public bool IsWarning;
        }

        private sealed class PassScope : IDisposable
        {
            private ModelValidator validator;

            public PassScope(ModelValidator validator)
            {
                this.validator = validator;
            }

            public void Dispose()
            {
                if (this.validator != null)
                {
                    this.validator.EndValidate();
                    this.validator = null;
                }
            }
        }

        private readonly Dictionary<string, List<Entry>> errors = new Dictionary<string, List<Entry>>();

        /// <summary>
        /// True while the pass validates for a commit (OK/Finish), false for the checks made while
        /// the user edits.
        /// </summary>
        public bool IsCommitting { get; private set; }

        /// <summary>
        /// The property whose change started the pass, or null for a full pass.
        /// </summary>
        public string ChangedProperty { get; private set; }

        public bool IsValidating { get; private set; }

        /// <summary>
        /// Starts a new pass: the errors of the previous pass are cleared.
        /// </summary>
        public IDisposable BeginValidate(bool forCommit, string changedProperty = null)
        {
            this.errors.Clear();
            this.IsCommitting = forCommit;
            this.ChangedProperty = changedProperty;
            this.IsValidating = true;
            return new PassScope(this);
        }

        public void EndValidate()
        {
            this.IsValidating = false;
        }

        public void AddError(string errorText)
        {
            AddError(string.Empty, errorText, false, false);
        }

        public void AddError(string propertyName, string errorText)
        {
            AddError(propertyName, errorText, false, false);
        }

        /// <summary>
        /// Adds an error for a property. An error added only for commits is skipped while the user
        /// edits; a warning is shown for the property but does not fail the validation.
        /// </summary>
        public void AddError(string propertyName, string errorText, bool onlyWhenCommitting, bool isWarning)
        {
            if (onlyWhenCommitting && !this.IsCommitting)
            {
                return;
            }

            propertyName = propertyName ?? string.Empty;
            List<Entry> entries;
            if (!this.errors.TryGetValue(propertyName, out entries))
            {
                entries = new List<Entry>();
                this.errors.Add(propertyName, entries);
            }
            entries.Add(new Entry { Text = errorText, IsWarning = isWarning });
        }

        /// <summary>
        /// Adds the error when the condition fails, else removes the errors of the property.
        /// </summary>
        public void UpdateError(string propertyName, bool isValid, string errorText)
        {
            if (isValid)
            {
                RemoveError(propertyName);
            }
            else
            {
                AddError(propertyName, errorText);
            }
        }

        public void RemoveError(string propertyName)
        {
            this.errors.Remove(propertyName ?? string.Empty);
        }

        /// <summary>
        /// True when the pass found an error (warnings not counted).
        /// </summary>
        public bool HasError
        {
            get { return this.errors.Values.Any(list => list.Any(e => !e.IsWarning)); }
        }

        /// <summary>
        /// The names of the properties that have errors or warnings; the empty name stands for the
        /// errors of no property.
        /// </summary>
        public IEnumerable<string> Errors
        {
            get { return this.errors.Keys.ToArray(); }
        }

        /// <summary>
        /// The error texts of the pass, one a line (warnings not included).
        /// </summary>
        public string ErrorText
        {
            get
            {
                return string.Join(Environment.NewLine,
                    this.errors.Values.SelectMany(list => list).Where(e => !e.IsWarning).Select(e => e.Text));
            }
        }

        /// <summary>
        /// The errors and warnings of a property, one a line, or null when it has none.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                List<Entry> entries;
                if (this.errors.TryGetValue(propertyName ?? string.Empty, out entries) && entries.Count > 0)
                {
                    return string.Join(Environment.NewLine, entries.Select(e => e.Text));
                }
                return null;
            }
        }
    }
}
