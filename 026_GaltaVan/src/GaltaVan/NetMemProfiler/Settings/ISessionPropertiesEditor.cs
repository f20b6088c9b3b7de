/*
 * Small editor contracts that each expose one read-write property. The session settings and start
 * info editors also inherit ActiveSession, while the data collection and preferences editors stand
 * alone.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Settings {
  public interface ISessionPropertiesEditor {
    ActiveSession ActiveSession { get; set; }
  }

  public interface ISessionSettingsEditor : ISessionPropertiesEditor {
    SessionSettings Settings { get; set; }
  }

  public interface IProcessStartInfoEditor : ISessionPropertiesEditor {
    ProfileProcessStartInfo StartInfo { get; set; }
  }

  public interface IInstanceDataCollectionEditor {
    DataCollectionRuleCollection DataCollectionRules { get; set; }
  }

  public interface IPreferencesEditor {
    UserPreferences Preferences { get; set; }
  }
}
