using System;
using System.IO;
using System.Collections.Generic;

namespace GaltaVan.Util {
	/// <summary>
	/// Holds an INI-style file as a map from section to key to raw value, where a raw value may
	/// still end in a ";" comment. Lookups lowercase the section and key names, and ParseLine
	/// lowercases whole lines, so everything read from the file is stored in lowercase.
	/// </summary>
	public sealed class IniFile {
		/// <summary>
		/// eReadWrite is its own flag, not eRead|eWrite. Reading accepts eRead or eReadWrite, and
		/// saving accepts eWrite or eReadWrite.
		/// </summary>
		public enum Permissions { 
			eRead=1, 
			eWrite=2, 
			eReadWrite=4 
		};

		public enum TimeUnits {
			eSeconds,
			eMinutes,
			eHours
		};

		private const string _emptyLine = "\n";
		private const string _commentMarker = ";";

		/// <summary>
		/// Enumerated wrapper for internal list structure (dictionary)
		/// </summary>
		private Dictionary<string, Dictionary<string, string>>.Enumerator _sectionEnumerator;

		/// <summary>
		/// Enumerated wrapper for internal list structure (dictionary)
		/// </summary>
		private Dictionary<string, string>.Enumerator _keyEnumerator;

		/// <summary>
		/// Internal list structure (dictionary) that copies the format of a .ini file.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> _map = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// Save(bool) writes to this lowercased name. It stays null when the instance was loaded
		/// from a stream.
		/// </summary>
		private string _sFileName;

		private Permissions _permissions;

		/// <summary>
		/// ParseLine files key-value lines under this section. It is null until the first header,
		/// so a key-value line before any header fails inside ParseLine's try and is dropped.
		/// </summary>
		private string _currentSection;

		/// <summary>
		/// List containing legal time delimiters
		/// </summary>
		private List<string> _delimitersList = new List<string>();

		/// <summary>
		/// Dictionary mapping known time units to legal tokens
		/// </summary>
		private Dictionary<string, List<string>> _timeUnitsMap = new Dictionary<string, List<string>>();

		/// <summary>
		/// Load is never run here, so no delimiters or time units exist. Writes also fail, because
		/// WriteString needs an existing section.
		/// </summary>
		public IniFile() {
		}

		/// <summary>
		/// Constructor for loading from stream
		/// </summary>
		/// <param name="stream"></param>
		public IniFile(Stream stream) {
			// Disposing the reader also closes the caller's stream. No permissions are set on this
			// path, so Save on this instance always throws.
			try {
				using (StreamReader reader = new StreamReader(stream)) {
					string line;
					while ((line = reader.ReadLine()) != null) {
						ParseLine(line);
					}
					reader.Close();
				}

				// Load must run after every line is parsed, because it reads the parsed
				// "delimiters" and "time_units" sections.
				Load();
			}
			catch (Exception e) {
				throw e;
			}
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sFileName">Name of ini file to load</param>
		public IniFile(string sFileName, Permissions permissions) {
			// Only Save uses the lowercased copy; the read below uses the name as given.
			_sFileName = sFileName.ToLower();
			_permissions = permissions;

			try {
				// eWrite alone is rejected, because loading needs read permission.
				if((permissions & Permissions.eRead) == 0 && (permissions & Permissions.eReadWrite) == 0) {
					throw new Exception("No permission to read the file was granted by the caller");
				}

				if(!FF.FileExists(sFileName)) {
					throw new FileNotFoundException(string.Format("{0} not found", sFileName), sFileName);
				}

				using(StreamReader reader = new StreamReader(sFileName)) {
					string line;
					while((line = reader.ReadLine()) != null) {
						ParseLine(line);
					}
					reader.Close();
				}

				Load();
			}
			catch(Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// Instantiate known data members based on data read from file 
		/// </summary>
		private void Load() {
			//check if user specified delimiters
			if (SectionExists("delimiters")) {
				// Every value in [delimiters] becomes a delimiter; the key names are ignored.
				foreach (KeyValuePair<string, string> entry in _map["delimiters"]) {
					_delimitersList.Add(entry.Value);
				}
			}

			//default delimiter
			if (_delimitersList.Count == 0) {
				// "|" is used only when no delimiter was read.
				_delimitersList.Add("|");
			}

			//check if user specified time units
			if (SectionExists("time_units")) {
				// Delimiters are loaded first because ParseString splits with them. Each key
				// becomes the unit name that ParseTimeUnit returns, and the converters know only
				// "hours", "minutes" and "seconds".
				foreach (KeyValuePair<string, string> entry in _map["time_units"]) {
					List<string> timeUnits = new List<string>();
					ParseString(entry.Value, timeUnits);
					_timeUnitsMap[entry.Key] = timeUnits;
				}
			}

			//default time units
			if (_timeUnitsMap.Count == 0) {
				List<string> hoursList = new List<string>();
				ParseString("h|hour|hours", hoursList);
				_timeUnitsMap["hours"] = hoursList;

				List<string> minutesList = new List<string>();
				ParseString("m|min|minute|minutes", minutesList);
				_timeUnitsMap["minutes"] = minutesList;

				List<string> secondsList = new List<string>();
				ParseString("s|sec|second|seconds", secondsList);
				_timeUnitsMap["seconds"] = secondsList;
			}
		}

		/// <summary>
		/// Returns the first section in the ini file
		/// </summary>
		/// <returns></returns>
		public string GetFirstSection() {
			try {
				// GetNextSection continues this shared enumerator. Adding or removing a section
				// between calls makes MoveNext throw, the error is swallowed, and "" is returned,
				// the same value that marks the end.
				_sectionEnumerator = _map.GetEnumerator();
				_sectionEnumerator.MoveNext();

				KeyValuePair<string, Dictionary<string, string>> entry = _sectionEnumerator.Current;
				return entry.Key;
			}
			catch {}

			return "";
		}

		/// <summary>
		/// Returns the next section in the ini file
		/// </summary>
		/// <returns></returns>
		public string GetNextSection() {
			try {
				if (_sectionEnumerator.MoveNext()) {
					KeyValuePair<string, Dictionary<string, string>> entry = _sectionEnumerator.Current;
					return entry.Key;
				}
			}
			catch {}

			return "";
		}

		/// <summary>
		/// Checks if section exists in map
		/// </summary>
		/// <param name="section"></param>
		/// <returns></returns>
		public bool SectionExists(string section) {
			try {
				Dictionary<string, string> tmpDictionary = _map[section.ToLower()];
			}
			catch {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the first key on a given section
		/// </summary>
		/// <param name="section"></param>
		/// <returns></returns>
		public string GetFirstKey(string section) {
			// An empty name throws here, while most other lookups just return an empty result.
			if (section.Length == 0) {
				throw new InvalidOperationException("GetFirstKey called with an empty section name");
			}

			try {
				Dictionary<string, string> tmpDictionary = _map[section.ToLower()];
				// GetFirstKey and GetFirstKeyValuePair share this enumerator, so GetNextKey and
				// GetNextKeyValuePair continue whichever one started last.
				_keyEnumerator = tmpDictionary.GetEnumerator();

				if (_keyEnumerator.MoveNext()) {
					return _keyEnumerator.Current.Key;
				}
			}
			catch {}

			return "";
		}
		
		/// <summary>
		/// Returns the next key on a given section
		/// </summary>
		/// <returns></returns>
		public string GetNextKey() {
			try {
				if (_keyEnumerator.MoveNext()) {
					return _keyEnumerator.Current.Key;
				}
			}
			catch {}

			return "";
		}
		
		/// <summary>
		/// Returns the key-value pair of the first key on a given section
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public bool GetFirstKeyValuePair(string section, out string key, out string val) {
			key = "";
			val = "";

			if (section.Length == 0) {
				throw new InvalidOperationException("GetFirstKeyValuePair called with an empty section name");
			}

			try {
				Dictionary<string, string> tmpDictionary = _map[section.ToLower()];
				_keyEnumerator = tmpDictionary.GetEnumerator();

				if (_keyEnumerator.MoveNext()) {
					key = _keyEnumerator.Current.Key;
					// The value is returned raw, with any trailing comment, unlike ReadString.
					val = _keyEnumerator.Current.Value;
					return true;
				}
			}
			catch {}

			return false;
		}

		/// <summary>
		/// Returns the key-value pair of the next key on a given section
		/// </summary>
		/// <param name="key"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public bool GetNextKeyValuePair(out string key, out string val) {
			key = "";
			val = "";

			try {
				if (_keyEnumerator.MoveNext()) {
					key = _keyEnumerator.Current.Key;
					val = _keyEnumerator.Current.Value;
					return true;
				}
			}
			catch {}

			return false;
		}

		/// <summary>
		/// Checks if a given key exist on a section
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool KeyExists(string section, string key) {
			try {
				Dictionary<string, string> tmpDictionary = _map[section.ToLower()];
				if (tmpDictionary == null) {
					return false;
				}

				// A missing key throws KeyNotFoundException, which is caught and gives false.
				key = tmpDictionary[key.ToLower()];
				return true;
			}
			catch {}

			return false;
		}

		/// <summary>
		/// Returns the total number of sections in the ini file
		/// </summary>
		/// <returns></returns>
		public int SectionCount() {
			try {
				return _map.Count;
			}
			catch {}

			return 0;
		}

		/// <summary>
		/// Returns the total number of keys on a given section
		/// </summary>
		/// <param name="section"></param>
		/// <returns></returns>
		public int KeyCount(string section) {
			if (section.Length == 0) {
				return 0;
			}

			try {
				Dictionary<string, string> tmpDictionary = _map[section.ToLower()];
				return tmpDictionary.Count;
			}
			catch {}

			return 0;
		}

		/// <summary>
		/// Removes a section from the ini file
		/// </summary>
		/// <param name="section"></param>
		public void DeleteSection(string section) {
			try {
				_map.Remove(section.ToLower());
			}
			catch {};
		}

		/// <summary>
		/// Removes a key from a speciefied section in the ini file
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		public void DeleteKey(string section, string key) {
			try {
				Dictionary<string, string> tmpDictionary;
				if (_map.TryGetValue(section.ToLower(), out tmpDictionary)) {
					tmpDictionary.Remove(key.ToLower());
				}
			}
			catch {}
		}

		/// <summary>
		/// Public method to read an integer value associated with a given key in a given section 
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public int? ReadInt(string section, string key) {
			// A missing key reads as "", which TryParse rejects, so the result is null.
			string sVal = ReadString(section, key);

			int val = 0;
			if (int.TryParse(sVal, out val)) {
				return val;
			}

			return null;
		}

		/// <summary>
		/// Public method to read an double-precision floating-point value associated with a given key in a given section
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public double? ReadDouble(string section, string key) {
			string sVal = ReadString(section, key);

			double val = 0;
			if (double.TryParse(sVal, out val)) {
				return val;
			}

			return null;
		}

		/// <summary>
		/// For example, "90 min" read with eHours gives 1.5. A bare "90" counts as seconds and
		/// gives 0.025.
		/// </summary>
		public double? ReadDoubleAndConvert(string section, string key, TimeUnits eUnit) {
			string sTime = "";
			string sUnit = "";

			string sData = ReadString(section, key);

			double val = 0;
			if (ParseTimeUnit(sData, out sTime, out sUnit)) {
				switch (eUnit) {
					case TimeUnits.eHours:
						double? hVal = ConvertTimeToHours(sTime, sUnit);
						if (hVal == null) {
							return null;
						}
						val = (double)hVal;
						break;
					case TimeUnits.eMinutes:
						double? mVal = ConvertTimeToMinutes(sTime, sUnit);
						if (mVal == null) {
							return null;
						}
						val = (double)mVal;
						break;
					case TimeUnits.eSeconds:
						double? sVal = ConvertTimeToSeconds(sTime, sUnit);
						if (sVal == null) {
							return null;
						}
						val = (double)sVal;
						break;
					default:
						return null;
				}

				return val;
			}
			else if (double.TryParse(sData, out val)) {
				return val;
			}

			return null;
		}

		/// <summary>
		/// Public method to read a boolean value associated with a given key in a given section 
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool? ReadBool(string section, string key) {
			string sVal = ReadString(section, key);

			bool val;
			if (bool.TryParse(sVal, out val)) {
				return val;
			}

			return null;
		}

		/// <summary>
		/// Public method to read a string value associated with a given key in a given section 
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public string ReadString(string section, string key) {
			try {
				string val;
				// The trailing ";" comment is removed. A missing section throws inside the try,
				// which gives "".
				if(_map[section.ToLower()].TryGetValue(key.ToLower(), out val)) {
					val = StripComment(val);
					return val;
				}
			}
			catch {}

			return "";
		}

		/// <summary>
		/// Public method to write an integer value associated with a given key in a given section
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <param name="val"></param>
		/// <param name="bKeepComment"></param>
		/// <returns></returns>
		public bool WriteInt(string section, string key, int val, bool bKeepComment) {
			return WriteString(section, key, val.ToString(), bKeepComment);
		}
		
		/// <summary>
		/// Public method to write a double-precision floating-point value associated with a given key in a given section 
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <param name="val"></param>
		/// <param name="bKeepComment"></param>
		/// <returns></returns>
		public bool WriteDouble(string section, string key, double val, bool bKeepComment) {
			return WriteString(section, key, val.ToString(), bKeepComment);
		}

		/// <summary>
		/// Public method to write a boolean value associated with a given key in a given section 
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <param name="val"></param>
		/// <param name="bKeepComment"></param>
		/// <returns></returns>
		public bool WriteBool(string section, string key, bool val, bool bKeepComment) {
			return WriteString(section, key, val.ToString(), bKeepComment);
		}

		/// <summary>
		/// Public method to write a string value associated with a given key in a given section 
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <param name="val"></param>
		/// <param name="bKeepComment"></param>
		/// <returns></returns>
		public bool WriteString(string section, string key, string val, bool bKeepComment) {
			string value = val.ToString();
			// The old comment is read before the value is replaced, so bKeepComment can carry it
			// over. For example, the old value "5 ;max" written with "7" becomes "7 ;max".
			string comment = GetComment(section, key);

			if (bKeepComment && comment.Length > 0) {
				value = value + " " + comment;
			}

			try {
				if(KeyExists(section, key)) {
					Dictionary<string, string> tmpDictionary;
					tmpDictionary = _map[section.ToLower()];
					tmpDictionary[key.ToLower()] = value;
				}
				else {
					// The section must already exist; if it does not, Add throws inside the try
					// and the method returns false.
					_map[section.ToLower()].Add(key.ToLower(), value);	
				}

				return true;
			}
			catch {}

			return false;
		}

		/// <summary>
		/// Writes the ini file to disk
		/// </summary>
		/// <param name="bOverwrite"></param>
		/// <returns></returns>
		public bool Save(bool bOverwrite) {
			return Save(_sFileName, bOverwrite);
		}

		/// <summary>
		/// Writes the ini file to disk with an alternative file name
		/// </summary>
		/// <param name="sFileName"></param>
		/// <param name="bOverwrite"></param>
		/// <returns></returns>
		public bool Save(string sFileName, bool bOverwrite) {
			if((_permissions & Permissions.eWrite) == 0 && (_permissions & Permissions.eReadWrite) == 0) {
				throw new Exception("No permission to write the file was granted by the caller");
			}

			try {
				// When bOverwrite is false, the text is appended to an existing file instead of
				// replacing it.
				using(StreamWriter writer = new StreamWriter(sFileName, !bOverwrite)) {
					string line;
					foreach (string keyValue in _map.Keys) {
						// A blank line goes before each section header.
						writer.WriteLine();
						line = string.Format("[{0}]", keyValue);	
						writer.WriteLine(line);

						Dictionary<string, string> tmpMap = _map[keyValue];
						foreach (string key in tmpMap.Keys) {
							line = string.Format("{0}={1}", key, tmpMap[key]);
							// Key-value lines are lowercased on output, including values set
							// through WriteString; section headers are not.
							writer.WriteLine(line.ToLower());
						}
					}

					writer.Flush();
					writer.Close();
				}
			}
			catch(Exception e) {
				throw e;
			}

			return true;
		}

		/// <summary>
		/// Tries to return a comment associated with a given key in a given section
		/// </summary>
		/// <param name="section"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		private string GetComment(string section, string key) {
			try {
				string line;
				if(_map[section.ToLower()].TryGetValue(key.ToLower(), out line)) {
					return GetComment(line);
				}
			}
			catch {}

			return "";
		}

		/// <summary>
		/// Returns a comment from a line in the ini file.
		/// A comment is assumed to follow a key-value pair and is 
		/// signaled with the comment marker ';'.
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		private string GetComment(string line) {
			// The comment runs from the first ";" to the end, so a ";" inside a value starts the
			// comment.
			int start = line.IndexOf(_commentMarker);
			if(start > -1) {
				return line.Substring(start).Trim();
			}

			return "";
		}

		/// <summary>
		/// Strips the comment from a line in the ini file and returns the key-value pair.
		/// A comment is assumed to follow a key-value pair and is 
		/// signaled with the comment marker ';'.
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		private string StripComment(string line) {
			int start = line.IndexOf(_commentMarker);
			if(start > -1) {
				line = line.Substring(0, start).ToLower().Trim();
			}

			return line;
		}

		/// <summary>
		/// Converts a given time in units of seconds, minutes 
		/// or hours to hours-time. Returns a nullable double.
		/// </summary>
		/// <param name="time"></param>
		/// <param name="sUnit"></param>
		/// <returns></returns>
		private double? ConvertTimeToHours(double time, string sUnit) {
			// sUnit must be one of the unit names used as keys in _timeUnitsMap; any other name
			// gives null.
			switch (sUnit) {
				case "hours":
					return time;
				case "minutes":
					return time / 60;
				case "seconds":
					// For example, 5400 seconds is 1.5 hours.
					return time / 3600;
			}

		    return null;
		}

		/// <summary>
		/// Converts a given time in units of seconds, minutes 
		/// or hours to hours-time. Returns a nullable double.
		/// </summary>
		/// <param name="sTime"></param>
		/// <param name="sUnit"></param>
		/// <returns></returns>
		private double? ConvertTimeToHours(string sTime, string sUnit) {
			double time = 0d;
			if (!double.TryParse(sTime, out time)) {
				return null;
			}

			return ConvertTimeToHours(time, sUnit);
		}

		/// <summary>
		/// Converts a given time in units of seconds, minutes 
		/// or hours to minute-time. Returns a nullable double.
		/// </summary>
		/// <param name="time"></param>
		/// <param name="sUnit"></param>
		/// <returns></returns>
		private double? ConvertTimeToMinutes(double time, string sUnit) {
			switch (sUnit) {
				case "hours":
					return time * 60;
				case "minutes":
					return time;
				case "seconds":
					return time / 60;
			}

			return null;
		}

		/// <summary>
		/// Converts a given time in units of seconds, minutes 
		/// or hours to minute-time. Returns a nullable double.
		/// </summary>
		/// <param name="sTime"></param>
		/// <param name="sUnit"></param>
		/// <returns></returns>
		private double? ConvertTimeToMinutes(string sTime, string sUnit) {
			double time = 0d;
			if (!double.TryParse(sTime, out time)) {
				return null;
			}

			return ConvertTimeToMinutes(time, sUnit);
		}
	
		/// <summary>
		/// Converts a given time in units of seconds, minutes 
		/// or hours to seconds-time. Returns a nullable double.
		/// </summary>
		/// <param name="time"></param>
		/// <param name="sUnit"></param>
		/// <returns></returns>
		private double? ConvertTimeToSeconds(double time, string sUnit) {
			switch (sUnit) {
				case "hours":
								// For example, 1.5 hours is 5400 seconds.
								return time * 60 * 60;
				case "minutes":
					return time * 60;
				case "seconds":
					return time;
			}

			return null;
		}

		/// <summary>
		/// Converts a given time in units of seconds, minutes 
		/// or hours to seconds-time. Returns a nullable double.
		/// </summary>
		/// <param name="sTime"></param>
		/// <param name="sUnit"></param>
		/// <returns></returns>
		private double? ConvertTimeToSeconds(string sTime, string sUnit) {
			double time = 0d;
			if (!double.TryParse(sTime, out time)) {
				return null;
			}

			return ConvertTimeToSeconds(time, sUnit);
		}

		/// <summary>
		/// Parses a given line and tries to return a time and a time unit.
		/// </summary>
		/// <param name="line"></param>
		/// <param name="time"></param>
		/// <param name="unit"></param>
		/// <returns></returns>
		private bool ParseTimeUnit(string line, out string time, out string unit) {
			bool timeParsed = false;
			time = "";
			unit = "";

			try {
				line = StripComment(line);
				line = line.ToLower().Trim();

				if (line.Length == 0) {
					return false;
				}

				while (line.Length > 0) {
					// Only digits and "." build the number, so a sign or exponent ends it. For
					// example, "1.5h" gives time "1.5" and unit text "h".
					if (line[0].ToString().IndexOfAny("1234567890.".ToCharArray()) == -1) {
						break;
					}

					time += line[0];
					line = line.Remove(0, 1);
					timeParsed = true;
				}

				line = line.Trim();

				if (!timeParsed) {
					return false;
				}

				if (line.Length == 0) {
					// A number with no unit text counts as seconds.
					unit = "seconds";
					return true;
				}

				foreach (string units in _timeUnitsMap.Keys) {
					List<string> timeUnits = _timeUnitsMap[units];
					foreach (string valid in timeUnits) {
						// Matching is exact and ordinal against the lowercased text. If a token is
						// listed under two units, the first unit in dictionary order wins.
						if (line.CompareTo(valid) == 0) {
							unit = units;
							return true;
						}
					}
				}
			}
			catch {}

			return false;
		}
		
		/// <summary>
		/// Parses a delimiter-separated line and returns a set of words.
		/// </summary>
		/// <param name="line"></param>
		/// <param name="list"></param>
		/// <returns></returns>
		private int ParseString(string line, List<string> list) {
			if (line.Length == 0) {
				return 0;
			}

			line = StripComment(line).Trim();

			foreach (string delimiter in _delimitersList) {
				int pos = -1;

				// Pieces before each delimiter are lowercased and trimmed; the last piece is added
				// as it stands. The returned count includes items already in the list.
				while ((pos = line.IndexOf(delimiter)) > 0) {
					string word = line.Substring(0, pos).ToLower().Trim();
					list.Add(word);
					line = line.Substring(pos + 1);
				}

				list.Add(line);
			}

			return list.Count;
		}

		private bool ParseLine(string line) {
			string comment = "";
			int pos = -1;

			// Lowercasing the whole line makes names, values and comments all lowercase.
			line = line.ToLower();
			line = line.Trim();

			//empty line
			if (line == "") {
				return true;
			}
			
			try {
				//remove comment (no values after)
				pos = line.IndexOf(_commentMarker);
				if (pos > -1) {
					//error if the comment starts the line or precedes the '='
					if (pos == 0 || pos < line.IndexOf('=')) {
						throw new Exception("Comments can only exist on the right side of the key/value pair (i.e 'mykey=myval ;my comment')");
					}

					comment = line.Substring(pos);
					line = line.Substring(0, pos).Trim();
				}

				//section
				pos = line.IndexOf('[');
				if (pos == 0 && line.IndexOf(']') > pos) {
					_currentSection = line.Substring(pos + 1, line.IndexOf(']') - 1).Trim();

					//error if [sec=tion]
					if (_currentSection.IndexOf('=') > -1) {
						throw new Exception("Section name cannot contain a '=' character");
					}

					//error if [section;comment]
					if (_currentSection.IndexOf(_commentMarker) > -1) {
						throw new Exception("Section name cannot contain a comment marker ';'");
					}

					// A repeated header replaces the section, losing the keys read under the
					// earlier header.
					_map[_currentSection] = new Dictionary<string, string>();
					return true;
				}
			
				//key-value pair
				line = line.Trim();
				pos = line.IndexOf('=');

				//error if =value
				if (pos == 0) {
					throw new Exception("Illegal key value pair: You must have something on the left side of the '='");
				}

				//parse key-value pair
				if (pos > 0) {
					//error if value is not inside section
					if (_currentSection.Length == 0) {
						throw new Exception("key value pair must be inside a section");
					}

					string key = line.Substring(0, pos).Trim();
					string val = line.Substring(pos + 1).Trim();

					if (comment.Length > 0) {
						// The comment is kept with the value so ReadString can strip it and
						// WriteString can keep it.
						val = val + " " + comment;
					}

					// A duplicate key in the same section makes Add throw; the line is dropped and
					// the first value stays.
					_map[_currentSection].Add(key, val);
					return true;
				}
			}
			catch {};

			// Returns false for lines that are neither a header nor a pair, and for rejected
			// lines; the constructors ignore the result.
			return false;
		}

		private class ParsedLine {
			public string section = "";
			public string key = "";
			public string value = "";
			public string comment = "";

			public ParsedLine() {
			}
		}
	}
}
