/*
 * Four page-set choices; Default comes first and so has value 0.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Settings {
  public enum PropertyPagesSet {
    Default,
    Session,
    SessionSettings,
    Project,
  }
}
