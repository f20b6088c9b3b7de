/*
 * Binds two profiler commands, ShowInstanceDetails and ShowTypeDetails, to this presenter through
 * the view's command bindings. Both execute handlers route to ExecuteCommand and both update
 * handlers route to UpdateCommand, and each marks its event handled. A settings PropertyChanged
 * handler copies the display options and the session into the view on every change, whichever
 * property changed. Dispose unhooks that handler before calling the base dispose. ManagedType and
 * TypeInstance pass straight through to the view.
 */
using System;
using System.ComponentModel;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.BaseUI {
    internal sealed partial class TypeInstanceDetailsPresenter : PresenterBase {
        private void BindCommands() {
            UICommandBindingCollection bindings = this.view.CommandBindings;
            bindings.Add( new UICommandBinding( ProfilerCommands.ShowInstanceDetails, new ProcessUICommandEventHandler( this.ShowInstanceDetails_Execute ), new UpdateUICommandEventHandler( this.ShowInstanceDetails_Update ) ) );
            bindings.Add( new UICommandBinding( ProfilerCommands.ShowTypeDetails, new ProcessUICommandEventHandler( this.ShowTypeDetails_Execute ), new UpdateUICommandEventHandler( this.ShowTypeDetails_Update ) ) );
        }

        private void UpdateCommand( CommandUpdater updater ) {
            TypeInstance selectedInstance = this.view.SelectedFieldInstance;
            // Enabled is only ever set to true here, so when no field instance is selected the
            // updater's Enabled is left as it was.
            if( selectedInstance != null ) {
                updater.Enabled = true;
            }
            // Only ShowTypeDetails has its text changed; ShowInstanceDetails keeps its existing
            // text.
            if( updater.Command == ProfilerCommands.ShowTypeDetails ) {
                updater.Text = "Show Type details";
            }
        }

        private void settings_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
            this.view.ShowHexFields = this.settings.ShowHexFields;
            this.view.FieldsPresentationStyle = this.settings.FieldsPresentationStyle;
            // ShowFieldsAsTree is derived: it is true only when FieldsPresentationStyle equals
            // Tree.
            this.view.ShowFieldsAsTree = this.settings.FieldsPresentationStyle == FieldsPresentationStyle.Tree;
            this.view.EnableGCHandleIdentification = this.settings.EnableGCHandleIdentification;
            this.view.Session = this.Session;
        }

        public ManagedType ManagedType {
            get { return this.view.ManagedType; }
            set { this.view.ManagedType = value; }
        }

        public TypeInstance TypeInstance {
            get { return this.view.TypeInstance; }
            set { this.view.TypeInstance = value; }
        }

        public override void Dispose() {
            // Unhooking stops settings from calling back into a disposed presenter. Removing with
            // a new delegate works because delegates compare equal by target and method.
            this.settings.PropertyChanged -= new PropertyChangedEventHandler( settings_PropertyChanged );
            base.Dispose();
        }

        private void ShowInstanceDetails_Execute( object sender, ProcessUICommandEventArgs e ) {
            ExecuteCommand( e.Command );
            e.Handled = true;
        }

        private void ShowInstanceDetails_Update( object sender, UpdateUICommandEventArgs e ) {
            UpdateCommand( e.CommandUpdater );
            e.Handled = true;
        }

        private void ShowTypeDetails_Execute( object sender, ProcessUICommandEventArgs e ) {
            ExecuteCommand( e.Command );
            e.Handled = true;
        }

        private void ShowTypeDetails_Update( object sender, UpdateUICommandEventArgs e ) {
            UpdateCommand( e.CommandUpdater );
            e.Handled = true;
        }
    }
}
