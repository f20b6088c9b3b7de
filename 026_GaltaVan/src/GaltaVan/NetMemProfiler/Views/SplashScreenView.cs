using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// The splash screen shown while the standalone profiler starts: the product name and version
    /// of the profiler's assembly.
    /// </summary>
    public class SplashScreenView : UserControl
    {
        public SplashScreenView()
        {
            Assembly assembly = typeof(SplashScreenView).Assembly;
            var product = (AssemblyProductAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));

            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(new TextBlock { Text = product != null ? product.Product : assembly.GetName().Name, FontSize = 20 });
            panel.Children.Add(new TextBlock { Text = assembly.GetName().Version.ToString() });
            this.Content = panel;
        }
    }
}
