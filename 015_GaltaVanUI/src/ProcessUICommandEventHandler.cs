namespace GaltaVan.UI
{
    public delegate void ProcessUICommandEventHandler(object sender, ProcessUICommandEventArgs e);
}
