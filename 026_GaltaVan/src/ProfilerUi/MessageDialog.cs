/*
 * Shows message dialogs that the user can silence per message key. A stored answer for the key is
 * returned without showing anything; otherwise a MessageForm is shown and, if its checkbox is
 * ticked, the chosen result is stored under the key. Every Show overload ends in ShowFormatted,
 * filling in a null owner, the Button1 default or plain-to-formatted text conversion.
 */
using System.Windows.Forms;
using GaltaVan.Presenters;

namespace ProfilerUi
{
    public sealed class MessageDialog
    {
        private const string RegistryRoot = "Software\\GaltaVan\\MemProfiler3"; //registry

        /// <summary>
        /// All members are static, so no instance is ever needed.
        /// </summary>
        private MessageDialog()
        {
        }

        /// <summary>
        /// Check if an answer has been stored for a message.
        /// </summary>
        /// <param name="key">The unique key for the message.</param>
        /// <returns><c>true</c> if an answer is stored and the message box will not be displayed, otherwise <c>false</c>.</returns>
        public static bool HasStoredAnswer(string key)
        {
            // None is passed as the fallback, so reading None back is taken to mean that no answer
            // is stored for this key.
            DialogResult storedResult = (DialogResult)messageOptions.GetInt(key, (int)DialogResult.None);
            return storedResult != DialogResult.None;
        }

        public static DialogOutcome ShowFormatted(string key, IWin32Window owner,
            FormattedText text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // Same lookup as HasStoredAnswer; any value other than None skips the dialog entirely.
            DialogResult result = (DialogResult)messageOptions.GetInt(key, (int)DialogResult.None);

            if (result == DialogResult.None)
            {
                using (MessageForm msgBox = new MessageForm(text, caption, buttons, icon, defaultButton))
                {
                    result = msgBox.ShowDialog(owner);
                    // DontShowAgain is read inside the using block, while the form is still
                    // undisposed; the result is saved as an int, which the cast above turns back
                    // into a DialogResult on later calls.
                    if (msgBox.DontShowAgain)
                    {
                        messageOptions.SetInt(key, (int)result);
                    }

                    return new DialogOutcome(result, false);
                }
            }
            else
            {
                // true tells the caller that the result was replayed from storage and the user saw
                // nothing.
                return new DialogOutcome(result, true);
            }
        }
        public static DialogOutcome ShowPlain(string key, IWin32Window owner,
            string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton)
        {
            return ShowFormatted(key, owner, FormattedText.FromPlain(text), caption, buttons, icon, defaultButton);
        }
        public static DialogOutcome ShowFormattedNoOwner(string key, FormattedText text,
            string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowFormatted(key, null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogOutcome ShowPlainNoOwner(string key, string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            return ShowFormatted(key, null, FormattedText.FromPlain(text), caption, buttons,
                icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogOutcome ShowPlainWithOwner(string key, IWin32Window owner,
            string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            return ShowPlain(key, owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shared by every call; the keys passed to the Show methods are names within this store.
        /// </summary>
        private static OptionStore messageOptions = OptionStore.Open("Software\\GaltaVan\\MemProfiler3\\OptionalMessages");
    }
}
