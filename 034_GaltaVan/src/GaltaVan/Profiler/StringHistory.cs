using System;
using System.Collections.Generic;

using Microsoft.Win32;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// A named list of recently used strings, most recent first, without duplicates, kept in the
	/// profiler's registry key as a multi-string value.
	/// </summary>
	public class StringHistory
	{
		/// <summary>
		/// Maximum number of strings kept in a history; the oldest are dropped.
		/// </summary>
		public const int MaxCount = 20;

		/// <summary>
		/// Stored in place of an empty string, as the profiler's other multi-string values do.
		/// </summary>
		private const string EmptyRegValue = "~__<empty>__~";

		private const string HistoriesKeyName = @"Software\GaltaVan\MemProfiler4\Histories";

		private static readonly Dictionary<string, StringHistory> _histories = new Dictionary<string, StringHistory>();

		private readonly string _name;
		private readonly List<string> _strings = new List<string>();

		private StringHistory(string name)
		{
			_name = name;
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(HistoriesKeyName))
			{
				string[] stored = key?.GetValue(name, null) as string[];
				if (stored != null)
				{
					foreach (string s in stored)
						_strings.Add(s == EmptyRegValue ? "" : s);
				}
			}
		}

		/// <summary>
		/// Gets the history with the given name, loading it on first use.
		/// </summary>
		public static StringHistory GetHistoryOf(string name)
		{
			lock (_histories)
			{
				StringHistory history;
				if (!_histories.TryGetValue(name, out history))
				{
					history = new StringHistory(name);
					_histories.Add(name, history);
				}
				return history;
			}
		}

		/// <summary>
		/// Gets whether the history is empty or its most recent string is empty.
		/// </summary>
		public bool MostRecentIsEmpty
		{
			get
			{
				lock (_strings)
				{
					return _strings.Count == 0 || string.IsNullOrEmpty(_strings[0]);
				}
			}
		}

		/// <summary>
		/// Makes the string the most recent one, removing an earlier occurrence, and stores the
		/// history.
		/// </summary>
		public void AddString(string value)
		{
			value = value ?? "";
			string[] stored;
			lock (_strings)
			{
				_strings.Remove(value);
				_strings.Insert(0, value);
				if (_strings.Count > MaxCount)
					_strings.RemoveRange(MaxCount, _strings.Count - MaxCount);

				stored = _strings.ToArray();
			}

			for (int i = 0; i < stored.Length; i++)
			{
				if (stored[i].Length == 0)
					stored[i] = EmptyRegValue;
			}
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(HistoriesKeyName))
			{
				key.SetValue(_name, stored, RegistryValueKind.MultiString);
			}
		}

		/// <summary>
		/// Gets the strings, most recent first.
		/// </summary>
		/// <param name="includeEmpty">Whether an empty string is included.</param>
		public string[] GetStrings(bool includeEmpty = false)
		{
			lock (_strings)
			{
				return includeEmpty ? _strings.ToArray() : _strings.FindAll(s => s.Length > 0).ToArray();
			}
		}
	}
}
