/*
 * Binds two type-inspection commands into the shared command bindings and exposes the shared
 * state's managed type and type instance as properties. Both commands open the inspect-type
 * document for the invoked command. Both update handlers route to one method that decides the
 * enabled state and the caption.
 */
namespace Profiler.Views {
    using GaltaVan.ComponentModel;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.UI;

    internal sealed partial class TypeDetailsCommands : PresenterBase {
        private void InitializeBindings() {
            var bindings = SharedState.CommandBindings;
            bindings.Add( new UICommandBinding( RootPathCommands.InspectType, ProcessShowTypeInspector, UpdateShowTypeInspector ) );
            bindings.Add( new UICommandBinding( RootPathCommands.InspectTypeDetails, ProcessInspectType, UpdateInspectType ) );
        }

        /// <summary>
        /// Enables the command when an active type instance exists. It never disables, so with no
        /// active instance the updater keeps whatever state it arrived with. Note that this reads
        /// ActiveTypeInstance, while the SelectedTypeInstance property reads TypeInstance.
        /// </summary>
        void UpdateInspectType( CommandUpdater update ) {
            TypeInstance ti = SharedState.ActiveTypeInstance;
            if( ti != null ) {
                update.Enabled = true;
            }
            
            // Only InspectTypeDetails gets a caption here; InspectType keeps its own text.
            if( update.Command == RootPathCommands.InspectTypeDetails ) {
                update.Text = "Show Type details";
            }
        }

        /// <summary>
        /// Gets or sets ManagedType holding the inspected type.
        /// </summary>
        public ManagedType SelectedManagedType {
            get {
                return SharedState.ManagedType;
            }
            set {
                SharedState.ManagedType = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected type instance.
        /// </summary>
        public TypeInstance SelectedTypeInstance {
            get {
                return SharedState.TypeInstance;
            }
            set {
                SharedState.TypeInstance = value;
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="TypeDetailsCommands"/>
        /// </summary>
        public override void Dispose() {
            MemoryGraphService.PropertyChanged -= this.ApplicationDataPropertyChanged;
            base.Dispose();
        }

        void ProcessShowTypeInspector( object sender, ProcessUICommandEventArgs e ) {
            OpenInspectTypeDocument( e.Command );
            e.Handled = true;
        }

        void UpdateShowTypeInspector( object sender, UpdateUICommandEventArgs e ) {
            UpdateInspectType( e.CommandUpdater );
            e.Handled = true;
        }

        void ProcessInspectType( object sender, ProcessUICommandEventArgs e ) {
            OpenInspectTypeDocument( e.Command );
            e.Handled = true;
        }

        void UpdateInspectType( object sender, UpdateUICommandEventArgs e ) {
            UpdateInspectType( e.CommandUpdater );
            e.Handled = true;
        }
    }
}
