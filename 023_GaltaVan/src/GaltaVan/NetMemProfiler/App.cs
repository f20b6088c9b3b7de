/*
 * Declares a delegate type for callbacks that take no arguments and return nothing.
 */
using System;
using System.Windows;
using GaltaVan;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Application.ViewModel;

namespace GaltaVan.NetMemProfiler {
	/// <summary>
	/// Code inside this namespace that names Action gets this type rather than System.Action.
	/// </summary>
	public delegate void Action();
}
