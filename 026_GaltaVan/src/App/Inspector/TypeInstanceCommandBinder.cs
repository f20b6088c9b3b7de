/*
 * Binds two UI commands to the current type instance. Both are registered in h.r with execute and
 * update handlers, and all of those handlers funnel into ExecuteCommand and UpdateCommand.
 * Execution and enabling both depend on h.y holding an instance, and ExecuteCommand tells the two
 * commands apart by reference to CommandIds.k. The selection properties wrap h.W and h.a.
 */
namespace App.Inspector
{
    using System;

    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.UI;

    internal sealed partial class TypeInstanceCommandBinder : InstanceWrapper
    {
        private void RegisterCommandBindings()
        {
            UICommandBindingCollection bindings = this.h.r;
            bindings.Add(new UICommandBinding(CommandIds.k, new ProcessUICommandEventHandler(this.OnShowInstanceExecute), new UpdateUICommandEventHandler(this.OnShowInstanceUpdate)));
            bindings.Add(new UICommandBinding(CommandIds.W, new ProcessUICommandEventHandler(this.OnShowTypeExecute), new UpdateUICommandEventHandler(this.OnShowTypeUpdate)));
        }

        private void ExecuteCommand(UICommand command)
        {
            TypeInstance instance = this.h.y;
            // With no instance in h.y the command does nothing.
            if (instance != null)
            {
                // Reference equality with CommandIds.k picks the instance path; every other
                // command, including CommandIds.W, passes the instance's ManagedType to IW.
                if (object.ReferenceEquals(command, CommandIds.k))
                {
                    this.f.Ig(instance.InstanceId, true, true);
                    return;
                }
                this.f.IW(instance.ManagedType, true, true);
            }
        }

        private void UpdateCommand(CommandUpdater updater)
        {
            TypeInstance instance = this.h.y;
            // Only ever sets Enabled to true; with no instance the updater's Enabled is left as it
            // was.
            if (instance != null)
            {
                updater.Enabled = true;
            }
            // The text is set for the CommandIds.W command whether or not an instance exists.
            if (object.ReferenceEquals(updater.Command, CommandIds.W))
            {
                updater.Text = "Show Type details";
            }
        }

        public ManagedType SelectedManagedType
        {
            get
            {
                return this.h.W;
            }
            set
            {
                this.h.W = value;
            }
        }

        public TypeInstance SelectedInstance
        {
            get
            {
                return this.h.a;
            }
            set
            {
                this.h.a = value;
            }
        }

        public override void Dispose()
        {
            // Detaches Of from Y.PropertyChanged before base disposal, so Y no longer calls into
            // this object.
            this.Y.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.Of);
            base.Dispose();
        }

        private void OnShowInstanceExecute(object sender, ProcessUICommandEventArgs e)
        {
            this.ExecuteCommand(e.Command);
            e.Handled = true;
        }

        private void OnShowInstanceUpdate(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateCommand(e.CommandUpdater);
            e.Handled = true;
        }

        private void OnShowTypeExecute(object sender, ProcessUICommandEventArgs e)
        {
            this.ExecuteCommand(e.Command);
            e.Handled = true;
        }

        private void OnShowTypeUpdate(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateCommand(e.CommandUpdater);
            e.Handled = true;
        }
    }
}
