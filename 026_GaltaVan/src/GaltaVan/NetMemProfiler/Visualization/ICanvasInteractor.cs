/*
 * Interaction attached to a canvas from Start to Stop; it supplies a mouse handler and context
 * menu commands.
 */
using System.Collections.Generic;
using GaltaVan.Mvvm;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface ICanvasInteractor
    {
        ICanvasMouseHandler MouseHandler { get; }

        void Start(AnimatedCanvas canvas);

        void Stop();

        IList<NewCommandData> GetContextMenuCommands(PointD mousePt);
    }
}
