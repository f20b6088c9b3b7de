/*
 * Contract for an address-keyed, disposable store that registers addresses and returns each one's
 * value, name and description.
 */
using System;

namespace GaltaVan.NetMemProfiler.Internal;

internal interface IAddressDataSource : IDisposable
{
	bool IsOpen { get; }

	ulong Size { get; }

	bool TryRegister(ulong address, KJB info);

	ulong[] GetAddresses();

	void SetAddresses(ulong[] addresses);

	ulong GetValue(ulong address);

	string GetName(ulong address);

	string GetDescription(ulong address);
}
