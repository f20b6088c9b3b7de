// Stand-in for SciChart's mouse plumbing (SciChart.Core.Utility.Mouse, SciChart.Core.Framework): the arguments that chart modifiers receive.
using System;
using System.Windows;
using System.Windows.Input;

namespace SciChart.Core.Framework
{
    public interface IHitTestable
    {
        bool IsPointWithinBounds(Point point);
        Point TranslatePoint(Point point, IHitTestable relativeTo);
    }
}

namespace SciChart.Core.Utility.Mouse
{
    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 4
    }

    public class ModifierEventArgsBase : EventArgs
    {
        public object Source { get; set; }
        public bool Handled { get; set; }
        public bool IsMaster { get; set; } = true;
    }

    public class ModifierMouseArgs : ModifierEventArgsBase
    {
        public ModifierMouseArgs()
        {
        }

        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons, ModifierKeys modifier, bool isMaster)
        {
            MousePoint = mousePoint;
            MouseButtons = mouseButtons;
            Modifier = modifier;
            IsMaster = isMaster;
        }

        public Point MousePoint { get; set; }
        public MouseButtons MouseButtons { get; set; }
        public ModifierKeys Modifier { get; set; }
        public int Delta { get; set; }
    }
}
