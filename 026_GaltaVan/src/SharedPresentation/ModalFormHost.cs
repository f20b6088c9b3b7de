namespace SharedPresentation
{
   using System;
   using System.Windows.Forms;

   using GaltaVan.Diagnostics;
   using GaltaVan.Threading;
   using GaltaVan.WinInterop.User;

   /// <summary>
   /// User interface that keeps the user in sync with an asynchronous operation.
   /// </summary>
   /// <typeparam name="TForm">The type of form used for the dialog.</typeparam>
   public class ModalFormHost<TForm> : ComponentBase
      where TForm : Form, new()
   {
      private Form dialog;

      /// <summary>
      /// Creates a dialog that keeps the user in sync with the asyncronous operation.
      /// </summary>
      /// <param name="operation">The asynchronous operation.</param>
      /// <param name="readyEvent">An event that should be signalled when the dialog is ready.</param>
      public void ShowUntilCompleted(AsyncOp operation, System.Threading.ManualResetEvent readyEvent)
      {
         // Disposing the hosted dialog on completion is what ends ShowDialog in the top-level
         // case.
         operation.Completed += HandleOperationCompleted;
         using(Form dialog = new TForm())
         {
            Form activeForm;
            try
            {
               activeForm = Form.ActiveForm;
               // A form owned by another thread cannot be parented or disabled from here, so it is
               // treated as absent.
               if (activeForm != null && activeForm.InvokeRequired)
                  activeForm = null;
            }
            catch(Exception x)
            {
               // Fatal exceptions propagate; any other failure just falls back to a centred
               // top-level dialog.
               if (ExceptionManager.IsFatalException(x))
                  throw;

               activeForm = null;
            }
            if (activeForm != null)
            {
               // The dialog becomes a child control centred in the active form's client area, e.g.
               // a 600x400 client and 310x170 dialog gives (145, 115).
               dialog.TopLevel = false;
               dialog.Location = new System.Drawing.Point(
                   (activeForm.ClientSize.Width - dialog.Width) / 2,
                   (activeForm.ClientSize.Height - dialog.Height) / 2);

               activeForm.Controls.Add(dialog);
               dialog.BringToFront();
               dialog.Visible = true;
               if (readyEvent != null)
                  readyEvent.Set();

               bool wasEnabled = activeForm.Enabled;
               // Disabling the owner blocks input to it while the local loop below still
               // dispatches painting and progress messages.
               GaltaVan.WinInterop.User.UnsafeNativeMethods.EnableWindow(activeForm.Handle, false);

               MSG msg;
               int result;
               while ((!operation.IsCompleted) &&
                  ((result = GaltaVan.WinInterop.User.UnsafeNativeMethods.GetMessage(out msg, IntPtr.Zero, 0, 0)) != 0))
               {
                  // GetMessage returns -1 on error and 0 on WM_QUIT; either ends the loop before
                  // completion.
                  if (result == -1)
                  {
                     break;
                  }
                  else
                  {
                     GaltaVan.WinInterop.User.UnsafeNativeMethods.TranslateMessage(ref msg);
                     GaltaVan.WinInterop.User.UnsafeNativeMethods.DispatchMessage(ref msg);
                  }
               }

               // Restores the owner's earlier enabled state rather than forcing it on.
               GaltaVan.WinInterop.User.UnsafeNativeMethods.EnableWindow(activeForm.Handle, wasEnabled);
            }
            else
            {
               this.dialog = dialog;
               this.dialog.StartPosition = FormStartPosition.CenterScreen;
               if (readyEvent != null)
                  readyEvent.Set();
            }

            // Only the top-level path sets this.dialog, so the embedded path never calls
            // ShowDialog.
            if(this.dialog != null && !operation.IsCompleted)
               this.dialog.ShowDialog(activeForm);

         }

         // Cleared so a later completion callback does not dispose an already disposed form.
         this.dialog = null;
      }

      private void HandleOperationCompleted(object sender, OperationCompletedEventArgs e)
      {
         if (dialog != null)
            dialog.Dispose();
      }

      /// <summary>
      /// Called when an error occurs on the operation.
      /// </summary>
      /// <param name="error">The error.</param>
      public void HandleException(Exception error)
      {
      }
   }

}
