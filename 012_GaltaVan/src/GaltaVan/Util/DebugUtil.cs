using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Schema;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util {
    public class DebugUtil {

        /// <summary> Specifies whether the assertion windows should (and will) break into the code on the spot where the
        /// assertion failed. This might be usefull if you're trying to debug/step into the code that leads to one or more
        /// failed assertions
        /// </summary>
        public static bool BreakOnFailedAssertion {
            get { return breakOnFailedAssertion;  }
            set { breakOnFailedAssertion = value; }
        }
        /// <summary>
        /// Neither the shown Assert methods nor anything else shown reads this flag.
        /// </summary>
        static private bool breakOnFailedAssertion = true;

        /// <summary>
        /// These methods are empty; because of Conditional, calls to them, argument evaluation
        /// included, are dropped unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool assertion) {
        }
        [Conditional("DEBUG")]
        public static void Assert(bool assertion, string message) { 
        }
        [Conditional("DEBUG")]
        public static void Assert(bool assertion, string message, string detailMessage) {
        }
    }
}
