/*
 * Canvas container whose WPF Transform can be read and replaced, and which also exposes its input
 * element and visual renderer.
 */
using System.Windows.Media;

namespace Magnifier
{
    internal interface ITransformTarget : d.ICanvasContainer
    {
        System.Windows.Media.Transform GetTransform();
        
        void SetTransform(System.Windows.Media.Transform transform);
        
        System.Windows.IInputElement GetTarget();
        
        IVisualRenderer GetRenderer();
    }
}
