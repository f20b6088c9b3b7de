/*
 * Wizard enums: string ids for the four button captions, an internal flag set of buttons combined
 * with bitwise OR, where All is 1|2|4|8 = 15, a default-button choice and an initial focus choice.
 */
using System;

namespace DevExpress.Xpf.Controls {
    public enum WizardStringId {
        NextButtonText,
        BackButtonText,
        CancelButtonText,
        FinishButtonText,
    }
    [Flags]
    internal enum WizardButtons{
        None = 0,
        Back = 1,
        Next = 2,
        Cancel = 4,
        Finish = 8,
        All = Back | Next | Cancel | Finish
    }
    public enum WizardDefaultButton {
        None,
        Next,
        NextThenFinish
    }
    public enum WizardDefaultFocus {
        Empty,
        DefaultButton
    }
}
