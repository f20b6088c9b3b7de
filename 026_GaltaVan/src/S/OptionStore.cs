namespace S {
	using Microsoft.Win32;

	/// <summary>
	/// A key under HKEY_CURRENT_USER holding integer values by name.
	/// </summary>
	internal sealed class OptionStore
	{
		private readonly string keyPath;

		private OptionStore(string keyPath)
		{
			this.keyPath = keyPath;
		}

		/// <summary>
		/// The key at the given path below HKEY_CURRENT_USER; it is created on the first write.
		/// </summary>
		internal static OptionStore Open(string keyPath)
		{
			return new OptionStore(keyPath);
		}

		/// <summary>
		/// The integer value stored under the name, or defaultValue when there is none.
		/// </summary>
		internal int GetInt(string name, int defaultValue)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(this.keyPath))
			{
				object value = key != null ? key.GetValue(name) : null;
				return value is int ? (int)value : defaultValue;
			}
		}

		internal void SetInt(string name, int value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(this.keyPath))
			{
				key.SetValue(name, value, RegistryValueKind.DWord);
			}
		}
	}
}
