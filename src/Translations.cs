using System.Collections.Generic;

/// <summary>
/// The texts the server sends for the chosen language, by key.
/// </summary>
public static class Translations
{
	private static Dictionary<string, string> texts = new Dictionary<string, string>();

	/// <summary>
	/// Adds the server's key/text pairs, replacing the texts of keys already held.
	/// </summary>
	public static void UpdateDictionary(Dictionary<string, object> data)
	{
		foreach (KeyValuePair<string, object> pair in data)
		{
			texts[pair.Key] = pair.Value.ToString();
		}
	}

	/// <summary>
	/// Gives the text for key, or the key itself when there is no text for it.
	/// </summary>
	public static string Translate(string key)
	{
		string text;
		if (texts.TryGetValue(key, out text))
			return text;
		return key;
	}
}
