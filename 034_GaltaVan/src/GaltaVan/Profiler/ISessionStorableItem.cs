/*
 * An item kept in session storage, with a name and a session-specific flag.
 */
namespace GaltaVan.Profiler
{
    public interface ISessionStorableItem
    {
        string Name { get; }

        bool IsSessionSpecific { get;  }
    }
}
