/*
 * Presents the details of a single type instance and binds two UI commands to the details view.
 * Both commands go through the same click and update handlers, and these branch on which command
 * arrived: one opens a reference window for the focused instance and the other opens one for its
 * managed type. The ManagedType and TypeInstance properties pass the selection straight through to
 * the details view. Dispose detaches from the presenter settings before the base class removes the
 * presenter from its host.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Grid;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using GaltaVan.UI.Plots;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

#endregion

namespace GaltaVan.NetMemProfiler.NetMemProfilerBase
{
    internal sealed partial class VTypeInstanceDetails : PViewBase
    {
        #region Private Methods

        private void InitializeEvents()
        {
            // Each binding pairs a click handler with an update handler; the handlers delegate to
            // the shared ProcessCommand and UpdateCommand.
            UICommandBindingCollection commands = this.detailsView.UICommands;
            commands.Add(new UICommandBinding(NetMemProfilerUICommands.CreateRootReference,
               new ProcessUICommandEventHandler(CreateRootReference_Click),
               new UpdateUICommandEventHandler(CreateRootReference_Update)));

            commands.Add(new UICommandBinding(NetMemProfilerUICommands.ShowInTypeDetails,
                new ProcessUICommandEventHandler(CreateTypeDetails_Click),
                new UpdateUICommandEventHandler(CreateTypeDetails_Update)));
        }

        private void ProcessCommand(UICommand command)
        {
			// Acts on the focused instance, not on the selected instance exposed by the
			// TypeInstance property.
			TypeInstance inst = this.detailsView.FocusedInstance;
			if (inst != null)
			{
				// CreateRootReference opens a window by instance id; any other command bound here,
				// which is ShowInTypeDetails, opens one by the instance's managed type. With no
				// focused instance nothing happens.
				if (command == NetMemProfilerUICommands.CreateRootReference)
					MemPresenter.CreateInstanceTypeReferenceWindow(inst.InstanceId, true, true);
				else
					MemPresenter.CreateTypeReferenceWindow(inst.ManagedType, true, true);
			}
        }

        private void UpdateCommand(CommandUpdater command)
        {
            TypeInstance inst = this.detailsView.FocusedInstance;
            if (inst != null)
            {
                // Enabled is only ever set to true here; with no focused instance it is left as
                // the updater already had it.
                command.Enabled = true;
            }
            // The label is set whether or not an instance is focused.
            if (command.Command == NetMemProfilerUICommands.ShowInTypeDetails)
                command.Text = "Show Type details";
        }

        #endregion

        #region Public Properties

        public ManagedType ManagedType
        {
            get { return this.detailsView.SelectedType; }
            set { this.detailsView.SelectedType = value; }
        }

        public TypeInstance TypeInstance
        {
            get
            {
                return this.detailsView.SelectedInstance;
            }

            set
            {
                this.detailsView.SelectedInstance = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Disposes the presenter.
        /// </summary>
        public override void Dispose()
        {
            // Detaches the settings handler first, while this presenter is still registered with
            // its host.
            this.presenterSettings.PropertyChanged -= new PropertyChangedEventHandler(this.VTypeInstanceDetails_PropertyChanged);

            base.Dispose();
        }

        #endregion

        #region Command Handlers

        private void CreateRootReference_Click(object sender, ProcessUICommandEventArgs e)
        {
            ProcessCommand(e.Command);
            // Marks the command as handled so it is not processed again after this handler.
            e.Handled = true;
        }

        private void CreateRootReference_Update(object sender, UpdateUICommandEventArgs e)
        {
            UpdateCommand(e.CommandUpdater);
            e.Handled = true;
        }

        private void CreateTypeDetails_Click(object sender, ProcessUICommandEventArgs e)
        {
            ProcessCommand(e.Command);
            e.Handled = true;
        }

        private void CreateTypeDetails_Update(object sender, UpdateUICommandEventArgs e)
        {
            UpdateCommand(e.CommandUpdater);
            e.Handled = true;
        }

        #endregion
    }
}
