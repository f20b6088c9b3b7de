/*
 * Connects a type-instance details view to the command system and to shared settings. Copy and
 * go-to-type-details are registered with update handlers that enable them when an instance is
 * focused. Settings changes are pushed onto the view's display options, and Dispose detaches that
 * settings handler.
 */
namespace App.Memory.Presenters
{
    using System;
    using DevExpress.XtraTreeList.Nodes;
    using DevExpress.XtraTreeList;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.UI;

    internal sealed class TypeDetailsController : ControllerBase {
	/// <summary>
	/// Each binding pairs an execute handler with an update handler, and both update handlers
	/// delegate to UpdateCommand.
	/// </summary>
	void InitializeCommandBindings() {
	    UICommandBindingCollection commandBindings = this.View.CommandBindings;

	    commandBindings.Add(new UICommandBinding(CommandIds.Copy,
		    new ProcessUICommandEventHandler(this.OnProcessCopyUICommand),
		    new UpdateUICommandEventHandler(this.OnUpdateCopyUICommand)));

	    commandBindings.Add(new UICommandBinding(CommandIds.GotoTypeDetails,
		    new ProcessUICommandEventHandler(this.OnProcessGotoTypeDetailsUICommand),
		    new UpdateUICommandEventHandler(this.OnUpdateGotoTypeDetailsUICommand)));
	}

	/// <summary>
	/// Only ever sets Enabled to true; with no focused instance it leaves Enabled as the updater
	/// already had it. The caption is changed only for the go-to-type-details command.
	/// </summary>
	void UpdateCommand(CommandUpdater e) {
	    GaltaVan.Profiler.Memory.TypeInstance type = this.View.FocusedInstance;
	    
	    if (type != null)
		e.Enabled = true;
	    if (e.Command == CommandIds.GotoTypeDetails)
		e.Text = "Show Type details";
	}

        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.View.ShowHexFields = this.settings.ShowHexFields;
	    this.View.FieldsPresentationStyle = this.settings.FieldsPresentationStyle;
	    // Shows the type column only for the ColumnsAndValues style; any other style hides it.
	    this.View.ShowTypeColumn = this.settings.FieldsPresentationStyle == t.PresentationStyle.ColumnsAndValues;
	    this.View.EnableGCHandleIdentification = this.settings.EnableGCHandleIdentification;
	    
        }

	public GaltaVan.Profiler.Memory.TypeInstance SelectedInstance
	{
	    get	{ return this.View.Instance; }
	    set	{ this.View.Instance = value; }
	}

	/// <summary>
	/// Removing a newly created delegate works because delegate removal matches by target and
	/// method. This drops the shared settings object's reference to this controller.
	/// </summary>
	public override void Dispose()
	{
	    // Unregister shared event handlers
	    settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);

	    base.Dispose();
	}

	private void OnProcessCopyUICommand(object sender, ProcessUICommandEventArgs e)
	{
	    this.ExecuteCommand(e.Command);
	    e.Handled = true;
	}

	private void OnUpdateCopyUICommand(object sender, UpdateUICommandEventArgs e)
	{
	    this.UpdateCommand(e.CommandUpdater);
	    e.Handled = true;
	}

	private void OnProcessGotoTypeDetailsUICommand(object sender, ProcessUICommandEventArgs e)
	{
	    this.ExecuteCommand(e.Command);
	    e.Handled = true;
	}

	private void OnUpdateGotoTypeDetailsUICommand(object sender, UpdateUICommandEventArgs e)
	{
	    this.UpdateCommand(e.CommandUpdater);
	    e.Handled = true;
	}
    }
}
