// Stand-in for UnityEngine.PlayerPrefs: a real key/value store; Save() writes it to one file in the working folder,
// read back on first use in a later run.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string file = "PlayerPrefs.txt";
		static Dictionary<string, string> values;

		static Dictionary<string, string> all {
			get {
				if (values == null) {
					values = new Dictionary<string, string> ();
					if (File.Exists (file)) {
						foreach (string line in File.ReadAllLines (file)) {
							string[] pair = line.Split ('\t', 2);
							values [pair [0]] = pair [1];
						}
					}
				}
				return values;
			}
		}

		public static int GetInt (string key, int defaultValue)
		{
			return all.TryGetValue (key, out string value) && int.TryParse (value, out int number) ? number : defaultValue;
		}

		public static void SetInt (string key, int value)
		{
			all [key] = value.ToString ();
		}

		public static string GetString (string key, string defaultValue)
		{
			return all.TryGetValue (key, out string value) ? value : defaultValue;
		}

		public static void SetString (string key, string value)
		{
			all [key] = value;
		}

		public static void Save ()
		{
			File.WriteAllLines (file, all.Select (pair => pair.Key + "\t" + pair.Value));
		}

		internal static void forget ()
		{
			values = null;
		}
	}
}
