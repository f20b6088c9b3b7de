using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	/// <summary>
	/// 
	/// This class defines the standard text format commands Bold, Italic and
	/// Underline, together with the face name and font size commands.
	/// <p/> 
	/// The face name and font size commands are of the "Collection" type, so have been
	/// associated with combo box controls by registering their command data with
	/// the command manager.
	/// 
	/// </summary>
	public class TextFormatCommand
	{
		public static readonly UICommand BOLD		= new UICommand("textFormatBold");
		public static readonly UICommand ITALIC		= new UICommand("textFormatItalic");
		public static readonly UICommand UNDERLINE	= new UICommand("textFormatUnderline");
		public static readonly UICommand FACE_NAME	= new UICommand("textFormatFaceName");
		public static readonly UICommand FONT_SIZE	= new UICommand("textFormatFontSize");

		/**
		 * Defines the standard sizes available in the font size editor.
		 */
		static string[] STANDARD_SIZES={"6","7","8","9","10","11","12","14","16","18","20","22","24","26","28","36","48","72" };


		/// <summary>
		/// Keeps font-size entries as text and lets only digits be typed, so sizes are whole
		/// numbers.
		/// </summary>
		private class SizeEditor : IItemsEditor
		{
			public object parseString(string str)
			{
				return str;
			}

			public bool filterChar(char ch)
			{
				return ch>='0' && ch<='9';
			}
		}
			


		/// <summary>
		/// Registers default combo box data for the face name and size commands before any member
		/// of this class is used.
		/// </summary>
		static TextFormatCommand() 
		{
		   

			ComboBoxCommandData faceData = new ComboBoxCommandData(FACE_NAME, typeof(FaceNameEdit), true, 120, 250);
			
			
			// Offers the standard sizes with the digit-only editor; 45 and 0 are passed as given
			// alongside the "Font size" label.
			ComboBoxCommandData sizeData = new ComboBoxCommandData(FONT_SIZE , STANDARD_SIZES, null , "Font size", new SizeEditor (), 45 , 0);
			
			UICommandManager.AddDefaultCommandData(faceData);
			UICommandManager.AddDefaultCommandData(sizeData);
		}
	 

	}
}
