using System.ComponentModel;
using System.Reflection;
using GaltaVan.ComponentModel;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// A view model over a data object: the changes of the data object's properties are raised as
    /// changes of the view model's properties of the same names, after the view model's own
    /// On&lt;Name&gt;Changed method, if it has one, has run.
    /// </summary>
    public abstract class WrapperVM<T> : ObservableBase where T : class, INotifyPropertyChanged
    {
        protected WrapperVM(T innerData)
        {
            this.InnerData = innerData;
            innerData.PropertyChanged += this.InnerData_PropertyChanged;
        }

        public T InnerData { get; }

        private void InnerData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName))
            {
                MethodInfo onChanged = this.GetType().GetMethod("On" + e.PropertyName + "Changed",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                onChanged?.Invoke(this, null);
            }

            this.RaisePropertyChanged(e.PropertyName);
        }
    }
}
