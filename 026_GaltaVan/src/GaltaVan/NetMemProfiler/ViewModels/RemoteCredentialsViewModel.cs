/*
 * Backs a dialog that gathers credentials for profiling on a remote machine. The user picks a
 * `CredentialsType` and, for the name-and-password type, enters `UserName` and `Password`.
 * `MachineName` and the invalid-credentials message are set from inside the assembly before the
 * dialog is shown. `Accept` closes the dialog with a true result. The caller then calls
 * `CreateCredentials` to turn the choice into a `RemoteProfilingCredentials` value.
 */
#region Using Directives
using System;
using System.ComponentModel.Design;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using GaltaVan;
using GaltaVan.IO;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Client;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.ComponentModel;

#endregion // Using Directives

namespace GaltaVan.NetMemProfiler.ViewModels
{
    [POCOViewModel]
    public class RemoteCredentialsViewModel
    {
        protected RemoteCredentialsViewModel()
        {
        }

        /// <summary>
        /// `Create` is a factory delegate rather than a method; invoking `Create()` yields the
        /// generated subclass with change notification on the virtual properties.
        /// </summary>
        public static Func<RemoteCredentialsViewModel> Create = ViewModelSource.Factory( () => new RemoteCredentialsViewModel() );

        public virtual string UserName { get; set; }
        
        public virtual string Password { get; set; }

        public virtual string MachineName { get; protected internal set; }

        /// <summary>
        /// These two properties are not virtual, so the generated subclass raises no change
        /// notification for them; a value set after the view has bound is not shown.
        /// </summary>
        public bool IsInvalidCredentials { get; protected internal set; }

        public string InvalidCredentialsMessage { get; protected internal set; }

        public virtual bool? DialogResult { get; protected set; }

        public virtual RemoteCredentialsType CredentialsType { get; set; }

        /// <summary>
        /// Returns the specified credentials to be used for the profiling session.
        /// </summary>
        public RemoteProfilingCredentials CreateCredentials()
        {
            // Only the UserName type carries the name and password; any type not listed falls back to
            // no credentials rather than failing.
            switch ( this.CredentialsType )
            {
                case RemoteCredentialsType.None:
                    return new RemoteProfilingCredentials( RemoteCredentialsType.None );
                case RemoteCredentialsType.Windows:
                    return new RemoteProfilingCredentials( RemoteCredentialsType.Windows );
                case RemoteCredentialsType.UserName:
                    // `UserName` and `Password` are passed as they stand, with no check, so either
                    // may be null or empty.
                    return new RemoteProfilingCredentials( this.UserName, this.Password );
                default:
                    return new RemoteProfilingCredentials( RemoteCredentialsType.None );
            }
        }

        protected void OnCredentialsTypeChanged()
        {
        }


        /// <summary>
        /// Only sets `DialogResult`; the credentials are read afterwards through
        /// `CreateCredentials`.
        /// </summary>
        public void Accept()
        {
            this.DialogResult = true;
        }
    }
}
