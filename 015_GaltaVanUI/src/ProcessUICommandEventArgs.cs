/*
 * Carries a command and its CommandState to command-binding handlers while the command is
 * dispatched. A handler sets Handled to true to stop the dispatch, and the same instance can pass
 * through several bindings in turn.
 */
using System;

namespace GaltaVan.UI {
    public class ProcessUICommandEventArgs : EventArgs {
        private UICommand m_cmd;
        private CommandState m_cmdState;
        private bool m_handled;

        public ProcessUICommandEventArgs(UICommand cmd, CommandState cmdState) {
            m_cmd = cmd;
            m_cmdState = cmdState;
        }

        public UICommand Command {
            get {
                return m_cmd;
            }
        }

        public CommandState CommandState {
            get {
                return m_cmdState;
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
