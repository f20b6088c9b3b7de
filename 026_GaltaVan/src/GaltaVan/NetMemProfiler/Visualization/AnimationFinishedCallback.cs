/*
 * Callback with no arguments and no result, for the end of an animation.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{

    public delegate void AnimationFinishedCallback();
}
