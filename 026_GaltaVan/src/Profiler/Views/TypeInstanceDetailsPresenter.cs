/*
 * Shows details of the type instance the user selects. Each change of member or instance clears
 * the member presenter and the call stack first. A new non-null instance is then looked up in the
 * comparison and shown at its display position. View is the synchronizer: its updating is
 * cancelled before new content is set, and it is started last.
 */
namespace Profiler.Views {
    using System;
    using System.Drawing;

    using GaltaVan.ComponentModel;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;

    public partial class TypeInstanceDetailsPresenter : PresenterBase {
        void ActiveMemberUpdated( object sender, EventArgs e ) {
            this.ClearDetails();
        }

        void ActiveTypeInstanceUpdated( object sender, TypeInstanceSelectedArgs e ) {
            this.ClearDetails();
            if( e.TypeInstance != null ) {
                UpdateDetailsAt( e.DisplayPosition, e.TypeInstance );
            }
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>The view.</value>
        public ProfilerView View {
            get {
                return this._synchronizer;
            }
        }

        /// <summary>
        /// Returns early, after cancelling, for a null reference, an empty id, or an id the
        /// comparison does not resolve. Without a label, the cell shows the id and the C# type name
        /// with namespace and generic argument count; for id 42 the label is "42 - " followed by
        /// that name.
        /// </summary>
        private void UpdateDetailsAt( Rectangle position, TypeInstanceReference displayInstance ) {
            View.CancelUpdating();

            if( displayInstance == null || displayInstance.Id == TypeInstanceId.Empty ) {
                return;
            }

            ProfilerComparison comparison = this.Comparison;

            TypeInstance newTypeInstance = comparison.GetTypeInstance( displayInstance.Id );
            if( newTypeInstance == null ) {
                return;
            }

            string cellLabel = displayInstance.Label;

            if( string.IsNullOrEmpty( cellLabel ) ) {
                cellLabel = string.Format( "{0} - {1}", displayInstance.Id,
                    newTypeInstance.ManagedType.ToString( SyntaxLanguage.CSharp, 
                    TypeNameOptions.AppendGenericArgumentCount
                    |TypeNameOptions.IncludeNamespace ) );
            }

            View.CellLabel = cellLabel;

            ProfiledSession primarySession = comparison.PrimarySession;

            this.callStackStackControl1.CallStack = newTypeInstance.CallStack;

            
            this._memberPresenter.TypeInstance = newTypeInstance;

            // The view starts only after the label, call stack and member presenter hold the new
            // instance.
            View.Start( position );
        }

        public void ClearDetails() {
            this.View.CancelUpdating();
            this._memberPresenter.TypeInstance = null;
            this.callStackStackControl1.CallStack = null;
        }
    }
}
