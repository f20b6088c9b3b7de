/*
 * Declares a factory that builds a FormattedTextBuilder bound to a link-click command.
 */
using System.Windows.Input;

namespace GaltaVan.Presenters
{
  public interface IFormattedTextBuilderFactory
  {
    FormattedTextBuilder CreateTextBuilder(ICommand linkClickCommand);
  }
}
