/*
 * Immutable pair of a dialog's result and whether that result was replayed from a stored answer
 * instead of being shown to the user.
 */
using System.Windows.Forms;

namespace ProfilerUi
{
	/// <summary>
	/// Encapsulates the result of a message dialog.
	/// </summary>
	public struct DialogOutcome
	{
        private DialogResult result;
        /// <summary>
        /// Only the internal constructor can set this to true; the public one always leaves it
        /// false.
        /// </summary>
        private bool suppressed;

        public DialogOutcome(DialogResult result)
		{
			this.result = result;
            this.suppressed = false;
		}

		internal DialogOutcome(DialogResult result, bool suppressed)
		{
			this.result = result;
            this.suppressed = suppressed;
		}

        public DialogResult Result
		{
			get
			{
				return result;
			}
		}

        public bool WasSuppressed
        {
            get
            {
                return this.suppressed;
            }
        }
    }
}
