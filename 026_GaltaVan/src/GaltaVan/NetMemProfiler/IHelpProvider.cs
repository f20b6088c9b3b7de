namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Shows the product help: the host (standalone program or Visual Studio) supplies it.
    /// </summary>
    public interface IHelpProvider
    {
        void ShowHelpContents();

        void ShowHelpTopic(string topicId);
    }
}
