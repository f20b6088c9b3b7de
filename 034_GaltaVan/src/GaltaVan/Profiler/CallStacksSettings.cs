using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// How allocation call stacks are collected: whether native frames are walked, and the
    /// stack depth limit with the optional stack reducer. Every change raises PropertyChanged.
    /// </summary>
    public class CallStacksSettings : INotifyPropertyChanged
    {
        private bool performNativeStackWalk;
        private int? maxStackDepth;
        private bool enableStackReducer;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool PerformNativeStackWalk { get => this.performNativeStackWalk; set => this.Set(ref this.performNativeStackWalk, value); }

        /// <summary>
        /// Null when stacks are not limited in depth.
        /// </summary>
        public int? MaxStackDepth { get => this.maxStackDepth; set => this.Set(ref this.maxStackDepth, value); }

        public bool EnableStackReducer { get => this.enableStackReducer; set => this.Set(ref this.enableStackReducer, value); }

        /// <summary>
        /// Takes the values of other; the changed ones are announced.
        /// </summary>
        public void Assign(CallStacksSettings other)
        {
            this.PerformNativeStackWalk = other.PerformNativeStackWalk;
            this.MaxStackDepth = other.MaxStackDepth;
            this.EnableStackReducer = other.EnableStackReducer;
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
