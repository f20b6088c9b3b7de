// Stand-in for DevExpress Data: the placeholder a grid hands out for a row that has not been loaded yet.
namespace DevExpress.Data
{
    public sealed class NotLoadedObject
    {
    }
}
