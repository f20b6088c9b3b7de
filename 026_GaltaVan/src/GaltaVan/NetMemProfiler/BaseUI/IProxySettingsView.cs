/*
 * Declares a proxy settings dialog view holding address, port (as a string), credentials, domain
 * and status text. It has events for the two toggles, a connection test and a cancelable close.
 */
using System;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.BaseUI {
    internal interface IProxySettingsView {
        string ProxyAddress { get; set; }

        string ProxyPort { get; set; }

        string ProxyUserName { get; set; }

        bool UseProxy { get; set; }

        event CancelEventHandler Closing;

        bool UseDefaultCredentials { get; set; }

        string ProxyPassword { get; set; }

        string ProxyDomain { get; set; }

        string StatusText { get; set; }

        event EventHandler UseProxyChanged;

        event EventHandler UseDefaultCredentialsChanged;

        event EventHandler TestConnectionClick;
    }
}
