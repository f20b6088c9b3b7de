/*
 * Disposes the tooltip's content first, then runs the base tooltip's cleanup.
 */
namespace MemoryProfilerPresenters
{
    public class DisposableTooltip : TooltipBase
    {
        public override void Dispose()
        {
            Content.Dispose();
            base.Dispose();
        }
    }
}
