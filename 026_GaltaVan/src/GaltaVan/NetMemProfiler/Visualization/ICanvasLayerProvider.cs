/*
 * BeginLayerDrawing returns a drawing context object, and EndLayerDrawing takes it back for the
 * same layer.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface ICanvasLayerProvider
    {
        object BeginLayerDrawing(CanvasLayer layer, CanvasRenderContents contents, bool freezable);

        void EndLayerDrawing(CanvasLayer layer, object drawingContext);
    }
}
