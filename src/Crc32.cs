/// <summary>
/// The standard CRC-32 (polynomial 0xEDB88320, as in zip): "123456789" gives 0xCBF43926.
/// </summary>
public static class Crc32
{
	private static uint[] s_table;

	public static uint Compute(byte[] bytes)
	{
		if (s_table == null)
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint entry = i;
				for (int bit = 0; bit < 8; bit++)
					entry = (entry & 1) != 0 ? (entry >> 1) ^ 0xEDB88320u : entry >> 1;
				table[i] = entry;
			}
			s_table = table;
		}

		uint crc = 0xFFFFFFFFu;
		foreach (byte b in bytes)
			crc = (crc >> 8) ^ s_table[(crc ^ b) & 0xFF];
		return ~crc;
	}
}
