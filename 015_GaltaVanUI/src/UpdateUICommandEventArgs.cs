/*
 * Carries a command and the CommandUpdater that bindings set its state on during an update pass.
 * The same instance goes to each matching binding in turn until one sets Handled to true.
 */
using System;

namespace GaltaVan.UI {
    public class UpdateUICommandEventArgs : EventArgs {
        private UICommand m_cmd;
        private CommandUpdater m_cmdUpdater;
        private bool m_handled;

        public UpdateUICommandEventArgs(UICommand cmd, CommandUpdater cmdUpdater) {
            m_cmd = cmd;
            m_cmdUpdater = cmdUpdater;
        }

        public UICommand Command {
            get {
                return m_cmd;
            }
        }

        public CommandUpdater CommandUpdater {
            get {
                return m_cmdUpdater;
            }
        }

        public bool Handled {
            get {
                return m_handled;
            }
            set {
                m_handled = value;
            }
        }
    }
}
