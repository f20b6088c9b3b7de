/*
 * Walks a visual tree with VisualTreeEnumerator and disposes each element it yields that
 * implements IDisposable. A null root does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpf.Core.Native;

namespace GaltaVan.WpfControls {
    static class DisposeHelpers {
        public static void DisposeVisualTree(DependencyObject treeRoot) {
            if (treeRoot != null) {
                var enumerator = new VisualTreeEnumerator(treeRoot);
                var disposables = new List<IDisposable>();
                while (enumerator.MoveNext()) {
                    var disposable = enumerator.Current as IDisposable;
                    if (disposable != null) {
                        disposables.Add(disposable);
                    }
                }

                // Disposal waits until the walk has finished, so that disposing an element cannot
                // change the tree while it is being enumerated.
                foreach (var disposable in disposables) {
                    disposable.Dispose();
                } //foreach
            } //if
        }
    }
}
