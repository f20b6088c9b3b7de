/*
 * Holds the default margins, gaps and group-box top pad that FlowLayout starts from, and exposes
 * them through read-only static properties. The Target setter in FlowLayout compares its top
 * margin with these values.
 */
namespace GaltaVan.UI.Layouts {

	 /// <summary>
	 /// Guidelines for the autolayout capability
	 /// </summary>
	 public class AutoLayoutGuidelines {
		 /// <summary>
		 /// No code here writes these fields, so the properties keep returning these starting
		 /// values.
		 /// </summary>
		 static int defaultHorizontalBorderMargin = 8;
		 static int defaultVerticalBorderMargin = 8;
		 static int defaultGroupBoxTopPad = 8;
		 static int defaultHorizontalControlGap = 4;
		 static int defaultVerticalControlGap = 4;

		  public static int DefaultHorizontalBorderMargin { get { return defaultHorizontalBorderMargin;  } }
		  
		  public static int DefaultVerticalBorderMargin { get { return defaultVerticalBorderMargin; } }

		  public static int DefaultGroupBoxTopPad { get { return defaultGroupBoxTopPad; } }

		  public static int DefaultHorizontalControlGap { get { return defaultHorizontalControlGap; } }

		  public static int DefaultVerticalControlGap { get { return defaultVerticalControlGap; } }
	 }
}
