namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Handles a can-execute query from sender; the details travel in e.
    /// </summary>
    public delegate void CanExecuteEventHandler(object sender, CanExecuteEventArgs e);
}
