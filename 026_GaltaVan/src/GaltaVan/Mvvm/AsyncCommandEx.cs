/*
 * Extends the DevExpress asynchronous commands so callers can await one run directly: each
 * ExecuteAsync invokes the execute delegate held by the base class and hands back its Task, with a
 * non-generic and a typed variant behind matching interfaces.
 */
using DevExpress.Mvvm;
using GaltaVan.Threading;
using System;
using System.Threading.Tasks;

namespace GaltaVan.Mvvm
{
    public class AsyncCommandEx : DevExpress.Mvvm.AsyncCommand, IAsyncCommandEx
    {
        public AsyncCommandEx(Func<Task> executeMethod) : base(executeMethod, null)
        {

        }

        public AsyncCommandEx(Func<Task> executeMethod, Func<bool> canExecuteMethod) : base(executeMethod, canExecuteMethod)
        {
        }

        /// <summary>
        /// Returns the delegate's own Task so the caller can await completion and observe its
        /// exceptions; CanExecute is not checked here.
        /// </summary>
        public Task ExecuteAsync(object parameter)
        {
            return this.executeMethod(parameter);
        }
    }

    public class AsyncCommandEx<T> : DevExpress.Mvvm.AsyncCommand<T>, IAsyncCommandEx<T>
    {
        public AsyncCommandEx(Func<T, Task> executeMethod) : base(executeMethod, null)
        {
        }

        public AsyncCommandEx(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod) : base(executeMethod, canExecuteMethod)
        {
        }

        public Task ExecuteAsync(T parameter)
        {
            return this.executeMethod(parameter);
        }
    }

    public interface IAsyncCommandEx : IAsyncCommand
    {
        Task ExecuteAsync(object parameter);
    }

    /// <summary>
    /// The typed variant takes its parameter as T rather than object.
    /// </summary>
    public interface IAsyncCommandEx<T> : IAsyncCommand
    {
        Task ExecuteAsync(T parameter);
    }
}
