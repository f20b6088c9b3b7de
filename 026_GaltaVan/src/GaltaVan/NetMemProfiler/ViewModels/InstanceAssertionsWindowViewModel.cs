/*
 * Prepares the window that explains why one type instance was flagged as a potential memory leak
 * by failed assertions. Create builds the instance through ViewModelSource, then Init must be
 * called to fill InfoText from the process and instance, and Close records a positive
 * DialogResult. The nested LeakAssertionsViewModel is created together with the window model and
 * exposed through Assertions.
 */
using System;
using DevExpress.Mvvm.POCO;
using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class InstanceAssertionsWindowViewModel : ObservableBase
    {
        LeakAssertionsViewModel assertionsVm;

        protected InstanceAssertionsWindowViewModel()
        {
            assertionsVm = LeakAssertionsViewModel.Create();
        }

        public static InstanceAssertionsWindowViewModel Create()
        {
            return ViewModelSource.Factory( () => new InstanceAssertionsWindowViewModel() ).Invoke();
        }

        public LeakAssertionsViewModel Assertions { get { return assertionsVm; } }

        public void Init( NameProvider nameProvider, ProfiledProcess process, TypeInstance instance )
        {
            if( process == null )
                throw new ArgumentNullException( "process" );

            if( instance == null )
                throw new ArgumentNullException( "instance" );

            // Singular wording is used when exactly one leak is recorded for the instance; zero,
            // or two and more, take the plural wording. For example, three leaks produce
            // "assertions have identified".
            string titleFormat;
            if ( process.GetMemoryLeaksForInstance( instance.InstanceId ).Length == 1 )
            {
                titleFormat = "The following failed assertion has identified instance {0} ({1}.{2}) as a potential memory leak.";
            }
            else
            {
                titleFormat = "The following failed assertions have identified instance {0} ({1}.{2}) as a potential memory leak.";
            }
            
            var type = instance.RuntimeType;

            // Fills {0} with the instance's string form and {1}.{2} with the namespace and nested
            // name of its runtime type, formatted with the profiler's culture.
            string text = string.Format( ProfilerCultureInfo.CurrentCulture, titleFormat,
                instance, nameProvider.GetNamespace( type ), nameProvider.GetNestedName( type ) );

            InfoText = text;
        }

        public void Close()
        {
            DialogResult = true;
        }

        public virtual string InfoText { get; protected set; }

        public virtual bool? DialogResult { get; protected set; }
    }
}
