namespace GaltaVan.UI
{
	/// <summary>
	/// Summary description for CheckboxLabel.
	/// </summary>
	public class CheckboxLabel : RichTextLabel
	{
		/// <summary>
		/// Adds nothing to RichTextLabel and keeps its default construction.
		/// </summary>
		public CheckboxLabel()
		{
		}
	}
}
