/*
 * DevExpress dialog service that can resolve a view from a view model when no document type is
 * given. It brackets each such dialog with DialogServices.BeginShowDialog and EndShowDialog. It
 * also chooses the dialog window's owner from the window's current owner, the attached element and
 * an optional fallback window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using GaltaVan.Mvvm;

namespace GaltaVan.Services
{
    public class DialogService : DevExpress.Xpf.Core.DialogService, DevExpress.Mvvm.IDialogService
    {
        public DialogService(Window fallbackOwner)
            : base()
        {
            this.FallbackOwner = fallbackOwner;
        }

        public DialogService()
            : base()
        {
        }

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        internal Window FallbackOwner { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, string documentType, object viewModel, object parameter, object parentViewModel)
        {
            // Specify a document type so the DialogService can initialize the ParentViewModel and Parameter
            string viewType = documentType;
            // Without a document type, the view type name is looked up from the view model using
            // this service's ViewLocator, or the default locator when none is set.
            if (String.IsNullOrEmpty(documentType) )
            {
                viewType = (this.ViewLocator ?? DevExpress.Mvvm.UI.ViewLocator.Default).LookupViewTypeNameFromViewModel(viewModel);
            }


            object view = CreateAndInitializeView(viewType, viewModel, parameter, parentViewModel, this);

            // The finally block makes EndShowDialog run even when showing the dialog throws, which
            // keeps the begin and end calls paired.
            DialogServices.BeginShowDialog();
            try
            {
                return ShowDialog(dialogCommands, title, view);
            }
            finally
            {
                DialogServices.EndShowDialog();
            }
        }

        protected override Window CreateDialogWindow(object view)
        {
            Window window = base.CreateDialogWindow(view);
            Window owner = DialogServices.GetOwner(window.Owner, this.AssociatedObject, this.FallbackOwner);
            // When the chosen owner can't be used, DialogServices.InitDialogOwner gets a chance to
            // assign one, and a dialog still left without an owner appears in the taskbar. When
            // SetWindowOwner is false, the window is returned exactly as the base class created
            // it.
            if (this.SetWindowOwner && !DialogServices.CanUseOwner(owner))
            {
                bool hasOwner = DialogServices.InitDialogOwner(window);
                if (!hasOwner)
                {
                    if (window.WindowStartupLocation == WindowStartupLocation.CenterOwner)
                    {
                        // if there is no owner then the dialog can be centered to the screen
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    window.ShowInTaskbar = true;
                }
            }
            else if (this.SetWindowOwner)
            {
                window.Owner = owner;
            }

            return window;
        }
    }
}
