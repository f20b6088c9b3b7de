/*
 * Shows a message dialog that the user can suppress for good. Each message has a key: if an answer
 * is already kept for that key, it is returned at once and no dialog appears. The seven-argument
 * Show is the only routine that reads or writes the kept answers, and it runs OptionalMessageForm
 * to ask the user. The other overloads just fill in plain text, a null owner or the first button
 * as default. OptionalMessageResult carries the answer and whether it came from storage.
 */
namespace S {
	using System.Windows.Forms;
	using Microsoft.Win32;
	
	using GaltaVan.Presenters;

	public sealed class OptionalMessageBox
	{
		/// <summary>
		/// Shared by every call. An int equal to DialogResult.None (0) for a key means no answer is
		/// kept for it, which is the default passed to GetInt.
		/// </summary>
		static OptionStore optionalMessagesKey = OptionStore.Open(@"Software\GaltaVan\MemProfiler3\OptionalMessages");
		private const string RegistryKeyPath = @"Software\GaltaVan\MemProfiler3";
		private OptionalMessageBox()
		{
		}

		/// <summary>
		/// Returns true when a non-None answer is kept for messageKey, which is exactly the case in
		/// which Show returns that answer without opening the dialog.
		/// </summary>
		public static bool HasStoredResult(string messageKey)
		{
			DialogResult storedResult = (DialogResult)optionalMessagesKey.GetInt(messageKey,(int)DialogResult.None);
			return storedResult != DialogResult.None;
		}
		
		public static OptionalMessageResult Show(
			string messageKey,
			IWin32Window owner, 
			FormattedText text, 
			string caption, 
			MessageBoxButtons buttons, 
			MessageBoxIcon icon, 
			MessageBoxDefaultButton defaultButton)
		{
			DialogResult result = (DialogResult)optionalMessagesKey.GetInt(messageKey,(int)DialogResult.None);

			if(result == DialogResult.None)
			{
				using(OptionalMessageForm dialog = new OptionalMessageForm(text,caption,buttons,icon,defaultButton))
				{
					result = dialog.ShowDialog(owner);
					// The checkbox is read before the using block disposes the form. Whatever
					// button result came back is saved, and later calls return it with WasStored
					// true.
					if(dialog.DontShowAgain)
					{
						optionalMessagesKey.SetInt(messageKey,(int)result);
					}
					return new OptionalMessageResult(result,false);
				}
			}
			else
			{
				return new OptionalMessageResult(result,true);
			}
		}
		

		public static OptionalMessageResult ShowPlain(
			string messageKey,
			IWin32Window owner, 
			string text, 
			string caption, 
			MessageBoxButtons buttons, 
			MessageBoxIcon icon, 
			MessageBoxDefaultButton defaultButton)
		{
			return Show(messageKey,owner,FormattedText.FromPlain(text),caption,buttons,icon,defaultButton);
		}
		
		public static OptionalMessageResult Show(
			string messageKey,
			FormattedText text, 
			string caption, 
			MessageBoxButtons buttons, 
			MessageBoxIcon icon
			)
		{
			return Show(messageKey,null,text,caption,buttons,icon,MessageBoxDefaultButton.Button1);
		}

		public static OptionalMessageResult ShowPlain(
			string messageKey,
			string text, 
			string caption, 
			MessageBoxButtons buttons, 
			MessageBoxIcon icon)
		{
			return Show(messageKey,null,FormattedText.FromPlain(text),caption,buttons,icon,MessageBoxDefaultButton.Button1);
		}

		public static OptionalMessageResult ShowPlain(
			string messageKey,
			IWin32Window owner, 
			string text, 
			string caption, 
			MessageBoxButtons buttons, 
			MessageBoxIcon icon)
		{
			return ShowPlain(messageKey,owner,text,caption,buttons,icon,MessageBoxDefaultButton.Button1);
		}
		
	}
	
	public struct OptionalMessageResult
	{
		/// <summary>
		/// Builds a result with WasStored false; only the internal constructor can mark a result as
		/// coming from storage.
		/// </summary>
		public OptionalMessageResult(DialogResult result)
		{
			dialogResult = result;
			wasStored = false;
		}

		internal OptionalMessageResult(DialogResult result,bool stored)
		{
			dialogResult = result;
			wasStored = stored;
		}
		public DialogResult Result
		{
			get
			{
				return dialogResult;
			}
		}

		public bool WasStored
		{
			get
			{
				return wasStored;
			}
		}
		private DialogResult dialogResult;
		private bool wasStored;
	}
}
