// Stand-in for DevExpress Data helpers: the type of a grid list source whose rows load in the background (none does here).
namespace DevExpress.Data.Helpers
{
    public abstract class AsyncListWrapper
    {
        public abstract bool IsRowLoaded(int rowHandle);
    }
}
