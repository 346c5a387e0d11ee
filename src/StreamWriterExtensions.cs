using System.IO;

/// <summary>
/// Writes one "key": value line of a catalogue entry, three tabs in and ending with a comma.
/// String values are written as given, so the caller escapes any quotes in them.
/// </summary>
public static class StreamWriterExtensions
{
	public static void WriteJSONString(this StreamWriter writer, string key, string value)
	{
		writer.WriteLine("\t\t\t\"" + key + "\": \"" + value + "\",");
	}

	public static void WriteJSONInt(this StreamWriter writer, string key, int value)
	{
		writer.WriteLine("\t\t\t\"" + key + "\": " + value + ",");
	}

	public static void WriteJSONNull(this StreamWriter writer, string key)
	{
		writer.WriteLine("\t\t\t\"" + key + "\": null,");
	}

	public static void WriteJSONBool(this StreamWriter writer, string key, bool value)
	{
		writer.WriteLine("\t\t\t\"" + key + "\": " + (value ? "true" : "false") + ",");
	}
}
