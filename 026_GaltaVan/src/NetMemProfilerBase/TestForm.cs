/*
 * Plain Windows Forms form whose constructor only runs the designer's InitializeComponent.
 */
using System.Windows.Forms;

namespace NetMemProfilerBase {
    public partial class TestForm : Form {
        public TestForm() {
            InitializeComponent();
        }
    }
}
