/*
 * Interface that returns a sequence of child objects for any given item object.
 */
using System.Collections.Generic;

namespace DevExpress.Xpf.Controls {
    public interface IChildSelector {
        IEnumerable<object> SelectChildren(object item);
    }
}
