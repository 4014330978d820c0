/*
 * Byte-backed storage kinds where each plain kind is followed by its encrypted variant, so plain
 * kinds take 0, 2, 4 and encrypted ones 1, 3, 5.
 */
namespace Assets._Others.Tools
{
    public enum ContainerType : byte
    {
		Prefs,
		PrefsEncrypted,
		File,
		FileEncrypted,
		Cache,
		CacheEncrypted
	}
}
