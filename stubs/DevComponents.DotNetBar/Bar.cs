// Stand-in for DevComponents DotNetBar's Bar (a tool bar); the project only passes it around.
namespace DevComponents.DotNetBar
{
    public class Bar
    {
    }
}
