// Stand-in for DevComponents DotNetBar's BaseItem (an item of a bar); the project only keeps a reference to it.
namespace DevComponents.DotNetBar
{
    public class BaseItem
    {
    }
}
