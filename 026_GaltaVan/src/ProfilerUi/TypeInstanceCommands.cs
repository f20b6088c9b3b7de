/*
 * Binds the show-details and show-type-details commands to the selected type instance, read from
 * I.j. Both commands share one process routine and one update routine, and every handler marks its
 * event handled. Processing passes the instance id to the inherited C's JI, or the managed type to
 * its JV; updating enables the command when an instance is present. A settings change copies
 * display options into members of I, and Dispose detaches that handler.
 */
using System;
using System.ComponentModel;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

using j;

namespace ProfilerUi
{
    internal sealed partial class TypeInstanceCommands : BrowserBase
    {
        private void RegisterCommands()
        {
            UICommandBindingCollection bindings = this.I.l;
            bindings.Add(new UICommandBinding(ProfilerCommands.ShowDetailsCommand, new ProcessUICommandEventHandler(this.OnShowDetailsProcess), new UpdateUICommandEventHandler(this.OnShowDetailsUpdate)));
            bindings.Add(new UICommandBinding(ProfilerCommands.ShowTypeDetailsCommand, new ProcessUICommandEventHandler(this.OnShowTypeDetailsProcess), new UpdateUICommandEventHandler(this.OnShowTypeDetailsUpdate)));
        }

        private void ProcessCommand(UICommand command)
        {
            TypeInstance instance = this.I.j;
            // With no selected instance, neither command does anything.
            if (instance != null)
            {
                if (command == ProfilerCommands.ShowDetailsCommand)
                {
                    base.C.JI(instance.InstanceId, true, true);
                    // The return stops a details request from also reaching the type call; every
                    // other command is treated as show-type-details.
                    return;
                }
                base.C.JV(instance.ManagedType, true, true);
            }
        }

        private void UpdateCommand(CommandUpdater updater)
        {
            TypeInstance instance = this.I.j;
            if (instance != null)
            {
                // Enabled is only ever set to true here; without an instance, this routine leaves
                // it as it was.
                updater.Enabled = true;
            }
            if (updater.Command == ProfilerCommands.ShowTypeDetailsCommand)
            {
                updater.Text = "Show Type details";
            }
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.I.p = this.V.ShowHexFields;
            this.I.Q = this.V.FieldsPresentationStyle;
            // Hierarchical presentation sets I.v to true, and any other style sets it to false.
            this.I.v = this.V.FieldsPresentationStyle == Kp.Hierarchical;
            this.I.F = this.V.EnableGCHandleIdentification;
            this.I.x = this.e;
        }

        public ManagedType ManagedType
        {
            get { return this.I.V; }
            set { this.I.V = value; }
        }

        public TypeInstance SelectedInstance
        {
            get { return this.I.E; }
            set { this.I.E = value; }
        }

        public override void Dispose()
        {
            // Detaches the settings handler before the base dispose, so the settings object keeps
            // no reference to this instance.
            this.V.PropertyChanged -= new PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
            base.Dispose();
        }

        private void OnShowDetailsProcess(object sender, ProcessUICommandEventArgs e)
        {
            this.ProcessCommand(e.Command);
            // The event is marked handled after processing; the other three handlers follow the
            // same pattern.
            e.Handled = true;
        }

        private void OnShowDetailsUpdate(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateCommand(e.CommandUpdater);
            e.Handled = true;
        }

        private void OnShowTypeDetailsProcess(object sender, ProcessUICommandEventArgs e)
        {
            this.ProcessCommand(e.Command);
            e.Handled = true;
        }

        private void OnShowTypeDetailsUpdate(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateCommand(e.CommandUpdater);
            e.Handled = true;
        }
    }
}
