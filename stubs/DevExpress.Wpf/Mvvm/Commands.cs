// Stand-in for DevExpress MVVM: DelegateCommand and AsyncCommand, commands that run their delegates and report CanExecute (WPF's CommandManager only for requeries, where it exists).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public interface IDelegateCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    /// <summary>A command whose parameter has the type T.</summary>
    public interface ICommand<T> : ICommand
    {
        bool CanExecute(T parameter);
        void Execute(T parameter);
    }

    public interface IAsyncCommand : IDelegateCommand
    {
        bool IsExecuting { get; }
        bool IsCancellationRequested { get; }
        CancellationTokenSource CancellationTokenSource { get; }
        Task ExecuteAsync(object parameter);
    }

    /// <summary>
    /// Holds the CanExecuteChanged handlers and raises them on demand; unless made with
    /// useCommandManager false, the handlers also run when WPF's CommandManager suggests a requery
    /// (focus or input changes), so bound buttons follow CanExecute.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        EventHandler canExecuteChanged;
        protected bool useCommandManager = true;

        public event EventHandler CanExecuteChanged
        {
            add
            {
                canExecuteChanged += value;
                if (useCommandManager)
                    CommandManagerRequery.Add(value);
            }
            remove
            {
                canExecuteChanged -= value;
                if (useCommandManager)
                    CommandManagerRequery.Remove(value);
            }
        }

        public virtual void RaiseCanExecuteChanged()
        {
            // This always invokes the handlers at once, even when the command manager is in use.
            // DevExpress instead calls CommandManager.InvalidateRequerySuggested in that case, so
            // the handlers run later through the requery.
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

        /// <summary>Converts a command parameter to T, as a binding would hand it over.</summary>
        protected static T ConvertParameter<T>(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T t)
                return t;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)(parameter is string s ? Enum.Parse(target, s) : Enum.ToObject(target, parameter));
            return (T)Convert.ChangeType(parameter, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public abstract class CommandBase<T> : CommandBase, IDelegateCommand
    {
        protected Func<T, bool> canExecuteMethod;

        protected CommandBase(Func<T, bool> canExecuteMethod)
        {
            this.canExecuteMethod = canExecuteMethod;
        }

        public virtual bool CanExecute(T parameter)
        {
            return canExecuteMethod == null || canExecuteMethod(parameter);
        }

        public override bool CanExecute(object parameter)
        {
            return CanExecute(ConvertParameter<T>(parameter));
        }
    }

    public class DelegateCommand<T> : CommandBase<T>, ICommand<T>
    {
        protected Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null, null) { }

        public DelegateCommand(Action<T> executeMethod, bool useCommandManager) : this(executeMethod, null, useCommandManager) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool? useCommandManager = null)
            : base(canExecuteMethod)
        {
            if (executeMethod == null)
                throw new ArgumentNullException(nameof(executeMethod));
            this.executeMethod = executeMethod;
            this.useCommandManager = useCommandManager ?? true;
        }

        public virtual void Execute(T parameter)
        {
            if (!CanExecute(parameter))
                return;
            executeMethod(parameter);
        }

        public override void Execute(object parameter)
        {
            Execute(ConvertParameter<T>(parameter));
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : this(executeMethod, null, null) { }

        public DelegateCommand(Action executeMethod, bool useCommandManager) : this(executeMethod, null, useCommandManager) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, bool? useCommandManager = null)
            : base(executeMethod == null ? null : new Action<object>(p => executeMethod()),
                   canExecuteMethod == null ? null : new Func<object, bool>(p => canExecuteMethod()),
                   useCommandManager)
        {
        }
    }

    /// <summary>
    /// Runs a Task-returning delegate; while it runs IsExecuting is true and CanExecute is false.
    /// </summary>
    public class AsyncCommand<T> : CommandBase<T>, IAsyncCommand, System.ComponentModel.INotifyPropertyChanged
    {
        protected Func<T, Task> executeMethod;
        bool isExecuting;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public AsyncCommand(Func<T, Task> executeMethod) : this(executeMethod, null, null) { }

        public AsyncCommand(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod, bool? useCommandManager = null)
            : base(canExecuteMethod)
        {
            if (executeMethod == null)
                throw new ArgumentNullException(nameof(executeMethod));
            this.executeMethod = executeMethod;
            this.useCommandManager = useCommandManager ?? true;
        }

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        public bool IsCancellationRequested => CancellationTokenSource != null && CancellationTokenSource.IsCancellationRequested;

        public bool IsExecuting
        {
            get { return isExecuting; }
            private set
            {
                if (isExecuting == value)
                    return;
                isExecuting = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsExecuting)));
                RaiseCanExecuteChanged();
            }
        }

        public void Cancel()
        {
            CancellationTokenSource?.Cancel();
        }

        public override bool CanExecute(T parameter)
        {
            if (IsExecuting)
                return false;
            return base.CanExecute(parameter);
        }

        public override void Execute(object parameter)
        {
            ExecuteAsync(ConvertParameter<T>(parameter));
        }

        public async Task ExecuteAsync(T parameter)
        {
            if (!CanExecute(parameter))
                return;
            CancellationTokenSource = new CancellationTokenSource();
            IsExecuting = true;
            try
            {
                await executeMethod(parameter);
            }
            finally
            {
                IsExecuting = false;
            }
        }

        Task IAsyncCommand.ExecuteAsync(object parameter)
        {
            return ExecuteAsync(ConvertParameter<T>(parameter));
        }
    }

    public class AsyncCommand : AsyncCommand<object>
    {
        public AsyncCommand(Func<Task> executeMethod) : this(executeMethod, null, null) { }

        public AsyncCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod, bool? useCommandManager = null)
            : base(executeMethod == null ? null : new Func<object, Task>(p => executeMethod()),
                   canExecuteMethod == null ? null : new Func<object, bool>(p => canExecuteMethod()),
                   useCommandManager)
        {
        }
    }

    /// <summary>
    /// Hooks handlers to CommandManager.RequerySuggested, which holds them weakly (the command
    /// keeps them); where WPF is not there (tests under Mono) commands are requeried only on
    /// RaiseCanExecuteChanged.
    /// </summary>
    static class CommandManagerRequery
    {
        static bool unavailable;

        public static void Add(EventHandler handler)
        {
            Run(() => AddCore(handler));
        }

        public static void Remove(EventHandler handler)
        {
            Run(() => RemoveCore(handler));
        }

        static void Run(Action action)
        {
            if (unavailable)
                return;
            try
            {
                action();
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException || e is System.IO.FileLoadException)
            {
                unavailable = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddCore(EventHandler handler)
        {
            CommandManager.RequerySuggested += handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RemoveCore(EventHandler handler)
        {
            CommandManager.RequerySuggested -= handler;
        }
    }
}
