/*
 * Supplies a flyout where the user types a field path and picks from suggested completions for the
 * profiled runtime types. Each suggestion list is rebuilt by walking every runtime type along all
 * but the last parsed part of FieldPath, using normal fields first and the process's pseudo-fields
 * second. The walk ends at a type whose fields and pseudo-fields are offered, each prefixed with
 * the already typed base path. Edits that stay inside the last path segment reuse the current
 * list, because baseFieldPath remembers the prefix the list was built for. AddField raises Apply,
 * and a handler can cancel it to keep the flyout open.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The support behind the add field view and panel
    /// </summary>
    [SuppressMessage("Microsoft.MicrosoftCodeQualityAnalysis", "CA1001", Justification = "Managed by DevExpress.Mvvm")]
    [POCOViewModel]
    public class AddFieldViewModel : ObservableBase, IFlyoutViewModel
    {
        private readonly ProfiledProcess process;
        private readonly RuntimeType[] runtimeTypes;
        private readonly NameProvider nameProvider;

        /// <summary>
        /// Text of FieldPath up to where its last parsed part begins, or empty when there are fewer
        /// than two parts; every suggestion starts with it.
        /// </summary>
        private string baseFieldPath;

        #region Constructors and Factory methods

        /// <summary>
        /// Creates a new add field view model. 
        /// </summary>
        protected AddFieldViewModel(ProfiledProcess process, RuntimeType[] runtimeTypes, NameProvider nameProvider)
        {
            this.process = process;
            this.runtimeTypes = runtimeTypes;
            this.nameProvider = nameProvider;


            // Runs with FieldPath still empty, so the walk loop does nothing and the list holds
            // the fields and pseudo-fields of every runtime type.
            this.UpdateAvailableFieldPaths();
        }

        /// <summary>
        /// Factory method for creating the dialog view model. 
        /// </summary>
        public static Func<ProfiledProcess, RuntimeType[], NameProvider, AddFieldViewModel> Create =
            DevExpress.Mvvm.POCO.ViewModelSource.Factory<ProfiledProcess, RuntimeType[], NameProvider, AddFieldViewModel>((p, rt, np) => new AddFieldViewModel(p, rt, np));

        #endregion Constructors and Factory methods

        #region UI Properties

        public event System.ComponentModel.CancelEventHandler Apply;

        public virtual string FieldPath { get; set; } = string.Empty;

        public BulkObservableCollection<string> AvailableFieldPaths { get; } = new BulkObservableCollection<string>();

        public virtual bool IsOpen { get; set; }

        #endregion UI Properties


        #region IFlyoutViewModel Members

        bool IFlyoutViewModel.StaysOpen => false;

        #endregion IFlyoutViewModel Members

        #region UI Commands

        public void AddField()
        {
            CancelEventArgs e = new CancelEventArgs();
            // Handlers see a fresh CancelEventArgs and can set Cancel to keep the flyout open, for
            // example when the path cannot be applied.
            this.Apply?.Invoke(this, e);

            if (!e.Cancel)
                this.IsOpen = false;
        }

        public bool CanAddField()
        {
            // A null FieldPath gives a null length, which compares false, so the command is
            // disabled for both null and empty text.
            return this.FieldPath?.Length > 0;
        }

        #endregion UI Commands

        protected void OnFieldPathChanged(string oldFieldPath)
        {
            bool updateAvailableFieldPaths=false;
            // The list is rebuilt when the typed text leaves the remembered prefix, or when a
            // separator appears after that prefix because the user started a new segment.
            if( this.FieldPath.StartsWith(baseFieldPath))
            {
                if(this.FieldPath.IndexOf(this.nameProvider.FieldPathSeparator, this.baseFieldPath.Length) >= 0)
                {
                    updateAvailableFieldPaths = true;
                }
            }
            else
            {
                updateAvailableFieldPaths = true;
            }

            if (updateAvailableFieldPaths)
                this.UpdateAvailableFieldPaths();
        }

        private void UpdateAvailableFieldPaths()
        {
            IReadOnlyList<ParsedFieldPathPart> fieldPathParts = this.nameProvider.ParseFieldPath(this.FieldPath);

            int count = fieldPathParts.Count;

            // Example: if the last part starts at index 5, the first five characters, including
            // the trailing separator, become the base path.
            if (count > 1)
                this.baseFieldPath = this.FieldPath.Substring(0, fieldPathParts[count - 1].FieldPathIndex);
            else
                this.baseFieldPath = "";

            HashSet<string> fieldPaths = new HashSet<string>();
            foreach (var rt in runtimeTypes)
            {
                RuntimeType iterType = rt;
                // Follows every part except the last, which is the partial name still being typed.
                for (int i = 0; i < count - 1; i++)
                {
                    ParsedFieldPathPart sourceFoundPathPart = fieldPathParts[i];

                    string fieldName = sourceFoundPathPart.FieldName;
                    var field = iterType.EnumFields().FirstOrDefault((f) => f.Name == fieldName);

                    if (field == null)
                    {
                        // Pseudo-fields are searched only when no real field of that name exists
                        // on the current type.
                        field = process.EnumPseudoFields(iterType).FirstOrDefault((f) => f.Field.Name == fieldName)?.Field;
                    }

                    if (field != null)
                    {
                        iterType = field.FieldType;
                        // A part that carries its own type narrows the walk to that type, but only
                        // if the field's type is assignable from it; otherwise this runtime type
                        // yields no suggestions.
                        if( iterType != null && sourceFoundPathPart.FieldType != null)
                        {
                            if (field.FieldType.IsAssignableFrom(sourceFoundPathPart.FieldType))
                                iterType = sourceFoundPathPart.FieldType;
                            else
                                iterType = null;
                        }
                    }
                    else
                        iterType = null;

                    if (iterType == null)
                        break;
                }

                if (iterType != null)
                {
                    FieldPathPart[] pathParts = new FieldPathPart[Math.Max(1, count)];
                    for (int i = 0; i < count - 1; i++)
                    {
                        pathParts[i] = fieldPathParts[i];
                    }

                    // Real fields are named through the name provider, while the walk above
                    // matches parts against the raw field name.
                    foreach (var field in iterType.EnumFields())
                    {
                        string name = nameProvider.GetName(field);
                        pathParts[pathParts.Length-1] = new FieldPathPart(name, null);
                        // The HashSet keeps a name only once when several runtime types reach
                        // types with the same fields.
                        fieldPaths.Add(this.baseFieldPath + name);
                    }

                    foreach (var pseudoField in process.EnumPseudoFields(iterType))
                    {
                        pathParts[pathParts.Length - 1] = new FieldPathPart(pseudoField.Field.Name, null);
                        fieldPaths.Add(this.baseFieldPath + pseudoField.Field.Name);
                    }
                }
            }

            var foundFieldNames = fieldPaths.ToArray();
            // Sorted ordinally by default string comparison before replacing the observable list
            // in a single update.
            Array.Sort(foundFieldNames);
            this.AvailableFieldPaths.Update(foundFieldNames);
        }
    }
}
