/*
 * Bindable state for a key-request dialog: commands, activation data, an enable flag, a message
 * and a nullable dialog result, with instances built by a DevExpress POCO factory.
 */
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System;
using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.Licensing.ViewModels
{
    [POCOViewModel]
    public class RequestKeyViewModel
    {
        /// <summary>
        /// ViewModelSource generates a subclass that adds change notification to the virtual
        /// properties, so outside code should create instances through this factory.
        /// </summary>
        public static Func<RequestKeyViewModel> Create = ViewModelSource.Factory(() => new RequestKeyViewModel());

        protected RequestKeyViewModel()
        {
        }

        public ICommand ManagerRequestCommand { get; internal set; }

        public ICommand EMailRequestCommand { get; internal set; }

        public ICommand CloseCommand{ get; internal set; }

        public ActivationFormData ActivationData { get; internal set; }

        public virtual bool EnableRequest { get; set; }
        
        public virtual string RegistrationMessage { get; set; }

        public virtual bool? DialogResult { get; protected internal set; }

        public ICommand<Uri> NavigateCommand { get; internal set; }
    }
}
