using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using GaltaVan.NetMemProfiler.Licensing;
using Xunit;

namespace GaltaVan.Tests.Mvvm
{
    // A POCO view model as ViewModelSource builds it: its public method becomes a command, and its
    // virtual property notifies when the command changes it.
    public class ViewModelSourceTests
    {
        [Fact]
        public void OkCommand_SetsDialogResult_AndNotifies()
        {
            RegisteredPreviewViewModel vm = RegisteredPreviewViewModel.Create();
            var changed = new List<string>();
            ((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var ok = (ICommand)vm.GetType().GetProperty("OkCommand").GetValue(vm);

            Assert.True(ok.CanExecute(null));
            ok.Execute(null);

            Assert.True(vm.DialogResult);
            Assert.Equal(new[] { nameof(vm.DialogResult) }, changed);
        }
    }
}
