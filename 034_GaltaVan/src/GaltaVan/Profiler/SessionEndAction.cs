/*
 * Action at session end, numbered AskUser 0 to SaveSessionWithSnapshots 3.
 */
namespace GaltaVan.Profiler
{
    public enum SessionEndAction
    {
        AskUser,

        SaveSession,

        DiscardSession,

        SaveSessionWithSnapshots,
    }
}
