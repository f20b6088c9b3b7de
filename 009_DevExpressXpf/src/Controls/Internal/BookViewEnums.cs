/*
 * Four enums for the book view: kinds of page animation, covering full, partial and one-page turns
 * and returns; six page layout slots split into previous, current and next odd and even pages;
 * template element kinds, including three shadow layers; and whether a view state is current, next
 * or previous.
 */
using System.Windows;

namespace DevExpress.Xpf.Controls.Internal {
    public enum BookAnimationType
    {
        None,
        LeaveActiveArea,
        TurnPage,
        ReturnPage,
        TurnOnePageForward,
        TurnOnePageBackward,
        PartialTurnForward,
        PartialTurnBackward,
        PartialReturn
    }

    public enum BookPageLayout
    {
        PrevOdd,
        PrevEven,
        Odd,
        Even,
        NextOdd,
        NextEven
    }

    public enum BookTemplateElementType
    {
        Grid,
        Content,
        BaseForeShadow,
        OverlayForeShadow,
        BackShadow
    }

    public enum BookViewState
    {
        Current,
        Next,
        Prev
    }
}
