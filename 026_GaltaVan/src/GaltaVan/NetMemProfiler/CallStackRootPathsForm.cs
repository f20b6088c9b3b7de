/*
 * Shows a fixed-size dialog of shortest root paths for a set of type instances. The constructor
 * builds the controls, then gives the root paths control's tree and truncation combo to a
 * TypeRootPathsBrowser and passes it the instance ids. The close button serves as both accept and
 * cancel button and returns OK. Dispose releases the browser along with the designer components.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler
{
    public partial class CallStackRootPathsForm : Form
    {
        private const int MaxPathCount = 1000;

        private static readonly ILogger logger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.CallStackRootPathsForm" );

        private static readonly RootPathTrunc[] truncationOptions = new RootPathTrunc[] { (RootPathTrunc)0, (RootPathTrunc)2, (RootPathTrunc)1, (RootPathTrunc)3 };

        private Button closeButton;
        private Container components;
        private RootPathsControl rootPathsControl;

        public CallStackRootPathsForm( IMainView mainView, IList<TypeInstanceId> instanceIds, ProfilerServices.RootPathsContext context )
        {
            InitializeComponent();

            rootPathsBrowser = new TypeRootPathsBrowser( mainView, rootPathsControl.RootPathsTree, rootPathsControl.TruncationCombo );
            // The first argument is passed as null; only the instance id list is supplied.
            rootPathsBrowser.SetInstances( null, instanceIds );
        }

        /// <summary>
        /// The browser is disposed only on the explicit dispose path, before the base form tears
        /// down its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                rootPathsBrowser.Dispose();
                if ( components != null )
                    components.Dispose();
            }

            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.closeButton = new Button();
            this.rootPathsControl = new RootPathsControl();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.Anchor = AnchorStyles.Bottom;
            this.closeButton.DialogResult = DialogResult.OK;
            this.closeButton.Location = new Point( 246, 396 );
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size( 75, 23 );
            this.closeButton.TabIndex = 10;
            this.closeButton.Text = "Close";
            // 
            // rootPathsControl
            // 
            this.rootPathsControl.Location = new Point( 12, 12 );
            this.rootPathsControl.Name = "rootPathsControl";
            this.rootPathsControl.Size = new Size( 548, 378 );
            this.rootPathsControl.TabIndex = 11;
            // 
            // CallStackRootPathsForm
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new SizeF( 6f, 13f );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size( 572, 431 );
            this.Controls.Add( this.rootPathsControl );
            this.Controls.Add( this.closeButton );
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "CallStackRootPathsForm";
            this.ShowInTaskbar = false;
            this.Text = "Shortest Root Paths for Selected Allocation Call Stack";
            this.ResumeLayout( false );
        }
    }
}
