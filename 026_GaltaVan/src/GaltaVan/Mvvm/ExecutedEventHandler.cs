namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Handles an executed notification from sender; the details travel in e.
    /// </summary>
    public delegate void ExecutedEventHandler(object sender, ExecutedEventArgs e);
}
