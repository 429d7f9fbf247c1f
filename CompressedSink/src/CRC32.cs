namespace CompressedSink
{
	/// <summary>
	/// The standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final XOR 0xFFFFFFFF).
	/// </summary>
	internal static class CRC32
	{
		private static readonly uint[] table = BuildTable();

		private static uint[] BuildTable()
		{
			uint[] result = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				result[n] = c;
			}
			return result;
		}

		public static int Compute( byte[] bytes, int offset, int count )
		{
			uint crc = 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				crc = table[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
			}
			return (int)~crc;
		}
	}
}
