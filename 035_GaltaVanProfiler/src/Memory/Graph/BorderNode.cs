/*
 * Defines entry and exit border node kinds, and collapse directions in which Both equals
 * Horizontal | Vertical.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
  public enum BorderNodeType
  {
    Entry,
    Exit
  }

  public enum CollapseDirection
  {
    None = 0, Horizontal = 1, Vertical = 2, Both = 3
  }
}
