/*
 * Four named modes with explicit values 0 through 3, with None as 0.
 */
namespace GaltaVan.NetMemProfiler.RealTime.ViewModels {
  public enum AutoScale {

    None = 0,

    Full = 1,
    LockedRange = 2,

    Last = 3
  }
}
