/*
 * Dialog that lists the failed memory-leak assertions for one instance and names that instance in
 * its header label. Setting ProfilerSession or Instance rebuilds the label, so they can be set in
 * either order, and the text appears only once both are non-null. The manager given to the
 * constructor supplies the type names.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Framework.Fundamental.FundamentalDocument;

namespace GaltaVan.Profiler.Gui.Controls {
    public partial class FailedAssertionsForm : BaseForm {
        private TypeInstance _instance;
        private FundamentalManager _manager;

        public FailedAssertionsForm(FundamentalManager manager) {
            InitializeComponent();
            _manager = manager;
        }

        /// <summary>
        /// Passes the leaks for the instance id to the list control and picks singular wording when
        /// exactly one leak exists, plural otherwise, zero included. Without both session and
        /// instance the label is blanked, but the list control keeps its previous leaks.
        /// </summary>
        private void UpdateFormText() {
            if( this.ProfilerSession != null && _instance != null) {
                var leaks = ProfilerSession.GetMemoryLeaksForInstance(_instance.InstanceId);
                failedAssertionsControl1.MemoryLeaks = leaks;
                string text;
                if (leaks.Length == 1)
                    text = "The following failed assertion has identified instance {0} ({1}.{2}) as a potential memory leak." ;
                else
                    text = "The following failed assertions have identified instance {0} ({1}.{2}) as a potential memory leak.";
                GaltaVan.Metadata.Managed.RuntimeType rtType = _instance.RuntimeType;
                GaltaVan.Metadata.NameProvider nameProvider = _manager.GetNameProvider();
                // {0} is the instance's string form; {1} and {2} are the namespace and nested type
                // name from the name provider.
                string instanceText = string.Format(CultureHelper.FormatProvider, text, _instance, nameProvider.GetNamespace(rtType), nameProvider.GetNestedName(rtType));
                lcInstanceAssertions.Text = instanceText;
            } else {
                lcInstanceAssertions.Text = "";
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ProfilerSession ProfilerSession {
            get {
                return failedAssertionsControl1.ProfilerSession;
            }
            set {
                // The control is assigned first so UpdateFormText reads the new session; the text
                // is rebuilt even when the same session is set again.
                failedAssertionsControl1.ProfilerSession = value;
                UpdateFormText();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TypeInstance Instance {
            get {
                return _instance;
            }
            set {
                // Assigning the same instance again skips the rebuild.
                if (_instance != value) {
                    _instance = value;
                    UpdateFormText();
                }
            }
        }
    }
}
