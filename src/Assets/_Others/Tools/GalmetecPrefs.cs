/*
 * Key-value storage that routes each key to PlayerPrefs or to a file in the persistent-data or
 * temporary-cache folder. Either kind can be AES-encrypted, with the key name replaced by its MD5
 * hex digest. The key-to-type map is loaded on the first Set, Get, Load, HasKey or Save call.
 * Reads answer from the in-memory cache first. Otherwise they look the value up where the map says
 * it lives, so a key missing from the map reads as empty even if its data exists. SetString values
 * can be read back at once but outlast the process only after Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;
using Convert = System.Convert;
using Assets._Others.Tools;
using System.Collections;

namespace Assets._Others.Tools
{
    public enum ContainerType : byte
    {
        Prefs,
        PrefsEncrypted,
        Cache,
        CacheEncrypted,
        File,
        FileEncrypted,
    }

    /// <summary>
    /// Holds values in memory until Save writes them. Each key remembers the ContainerType it was
    /// last set with, and that key-to-type map is stored encrypted under the "GalmetecPrefs" pref.
    /// </summary>
    public class GalmetecPrefs
    {
        private const bool EncryptPrefs = true;

        /// <summary>
        /// One shared hasher, used by CalculateMD5Hash to derive the pref and file names for the
        /// encrypted container types.
        /// </summary>
        private static readonly MD5 md5 = MD5.Create();

        /// <summary>
        /// Fixed IV and key shared by every encrypt and decrypt call below. Encrypted prefs and
        /// files can only be read back with this same pair, so changing either makes existing
        /// encrypted data unreadable.
        /// </summary>
        private static readonly byte[] IV = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");
        private static readonly byte[] Key = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

        /// <summary>
        /// Every value known in memory, whether set by SetString or loaded by LoadString; GetString
        /// answers from here before touching storage.
        /// </summary>
        private static readonly Dictionary<string, string> cache = new Dictionary<string, string>();

        /// <summary>
        /// Values set since the last Save. Save writes exactly these keys and then empties it, and
        /// DeleteAll drops them unsaved.
        /// </summary>
        private static readonly Dictionary<string, string> modified = new Dictionary<string, string>();

        /// <summary>
        /// Key to boxed ContainerType map; it decides where SaveString writes, where ReadString
        /// reads and where HasKey looks for each key.
        /// </summary>
        private static Hashtable _container = new Hashtable();
        /// <summary>
        /// Set before the map is loaded. DeleteAll does not reset it, so after DeleteAll the
        /// emptied map is kept rather than reloaded.
        /// </summary>
        private static bool _isInitialized = false;

        /// <summary>
        /// Both folders are read once, when the class is first used, and reused by every path built
        /// below.
        /// </summary>
        private static readonly string PrefsDataPath = GetDataPath();
        private static readonly string PrefsCachePath = GetCachePath();

        /// <summary>
        /// Replaces the map with the one decoded by the Settings getter; a missing or unreadable
        /// stored map yields an empty one.
        /// </summary>
        private static void Initialize()
        {
            _isInitialized = true;
            _container = Settings;
        }

        /// <summary>
        /// Stored as decimal text that GetInt parses back, so 42 becomes "42".
        /// </summary>
        public static void SetInt(string key, int value, ContainerType type = ContainerType.Prefs)
        {
            SetString(key, value.ToString(), type);
        }

        /// <summary>
        /// Returns -1 when the key is missing or its value is empty, so a stored -1 looks the same
        /// as no value. Text that is not a valid int makes int.Parse throw a FormatException to the
        /// caller.
        /// </summary>
        public static int GetInt(string key)
        {
            var value = GetString(key);
            if (string.IsNullOrEmpty(value))
            {
                return -1;
            }

            return int.Parse(value);
        }

        /// <summary>
        /// Nothing reaches storage here: the value goes to both the cache and the pending set, and
        /// the key's type is overwritten. Setting a key again with a different type makes the next
        /// Save write it to the new place, and the copy already written under the old type is left
        /// where it is.
        /// </summary>
        public static void SetString(string key, string value, ContainerType type = ContainerType.Prefs)
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            cache[key] = value;
            modified[key] = value;

            _container[key] = type;
        }

        public static string GetString(string key)
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            string value;
            if (cache.TryGetValue(key, out value))
            {
                return value;
            }

            // On a miss, LoadString fills the cache when storage holds a non-empty value; an empty
            // stored value and a missing key both give string.Empty.
            return LoadString(key) ? cache[key] : string.Empty;
        }

        /// <summary>
        /// Returns false and leaves the cache untouched when ReadString yields an empty string,
        /// which covers a missing key, missing data or a read error. On success it overwrites the
        /// cached entry, even an unsaved one from SetString. The pending set still holds that
        /// unsaved value, so Save writes it anyway.
        /// </summary>
        public static bool LoadString(string key)
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            string value = ReadString(key);
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            cache[key] = value;
            return true;
        }

        public static string GetDataPath()
        {
            return Application.persistentDataPath;
        }

        public static string GetCachePath()
        {
            return Application.temporaryCachePath;
        }

        /// <summary>
        /// Writes one value where its type says. The Cache variants only switch the folder to the
        /// temporary-cache path and then jump into the File branches, so Cache and File differ only
        /// in location. Unencrypted files are named by the key itself, and encrypted ones by the
        /// MD5 hex of the key. Any exception is logged and swallowed, so Save goes on to the next
        /// key.
        /// </summary>
        private static void SaveString(string key, string value, ContainerType type = ContainerType.Prefs)
        {
            try
            {
                var dataFolder = PrefsDataPath;
                switch (type)
                {
                    case ContainerType.Prefs:
                        PlayerPrefs.SetString(key, value);
                        break;
                    case ContainerType.PrefsEncrypted:
                        key = CalculateMD5Hash(key);
                        // Stored as Base64 of the AES bytes, since PlayerPrefs holds strings; an
                        // empty value stays empty instead of being encrypted.
                        value = EncryptStringToString(value);
                        PlayerPrefs.SetString(key, value);
                        break;
                    case ContainerType.Cache:
                        dataFolder = PrefsCachePath;
                        goto case ContainerType.File;
                    case ContainerType.CacheEncrypted:
                        dataFolder = PrefsCachePath;
                        goto case ContainerType.FileEncrypted;
                    case ContainerType.File:                        
                        File.WriteAllText(Path.Combine(dataFolder, key), value);
                        break;
                    case ContainerType.FileEncrypted:
                        key = CalculateMD5Hash(key);
                        // EncryptStringToBytes throws on an empty value. An empty FileEncrypted or
                        // CacheEncrypted value is therefore logged by the catch below, and no file
                        // is written.
                        var bytes = EncryptStringToBytes(value);
                        File.WriteAllBytes(Path.Combine(dataFolder, key), bytes);
                        break;
                    // Values outside the enum are written as plain PlayerPrefs after a warning.
                    default:
                        Debug.LogWarning("Unsuported on this platform, saving to prefs");
                        goto case ContainerType.Prefs;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Mirrors SaveString: the recorded type picks the same place and name, then the value is
        /// read back and decrypted where needed. A key with no recorded type, missing data, or any
        /// exception (bad Base64, failed decryption, IO error) gives string.Empty.
        /// </summary>
        private static string ReadString(string key)
        {
            try
            {
                if (!_container.ContainsKey(key))
                {
                    return string.Empty;
                }
                // The unbox goes through byte, the enum's underlying type, and then back to
                // ContainerType.
                var type = (ContainerType)(byte)_container[key];

                var dataFolder = PrefsDataPath;
                switch (type)
                {
                    case ContainerType.Prefs:
                        return PlayerPrefs.GetString(key, string.Empty);
                    case ContainerType.PrefsEncrypted:
                        key = CalculateMD5Hash(key);
                        if (PlayerPrefs.HasKey(key))
                        {
                            var value = PlayerPrefs.GetString(key, string.Empty);
                            return DecryptStringFromString(value);
                        }
                        break;
                    case ContainerType.Cache:
                        dataFolder = PrefsCachePath;
                        goto case ContainerType.File;
                    case ContainerType.CacheEncrypted:
                        dataFolder = PrefsCachePath;
                        goto case ContainerType.FileEncrypted;
                    case ContainerType.File:
                        if (File.Exists(Path.Combine(dataFolder, key)))
                        {
                            return File.ReadAllText(Path.Combine(dataFolder, key));
                        }
                        break;
                    case ContainerType.FileEncrypted:
                        key = CalculateMD5Hash(key);
                        if (File.Exists(Path.Combine(dataFolder, key)))
                        {
                            var bytes = File.ReadAllBytes(Path.Combine(dataFolder, key));
                            return DecryptStringFromBytes(bytes);
                        }
                        break;
                    default:
                        Debug.LogError("Unsuported on this platform");
                        goto case ContainerType.Prefs;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// True only if the key has a recorded type and, unless lookAlsoInCache finds it in memory,
        /// its stored pref or file exists; the stored content is not checked. A key set but never
        /// saved is therefore false unless lookAlsoInCache is true. Exceptions give false after a
        /// warning.
        /// </summary>
        public static bool HasKey(string key, bool lookAlsoInCache = false)
        {
            try
            {
                if (!_isInitialized)
                {
                    Initialize();
                }

                if (!_container.ContainsKey(key))
                {
                    return false;
                }

                if (lookAlsoInCache && cache.ContainsKey(key))
                {
                    return true;
                }

                var type = (ContainerType)(byte)_container[key];

                var dataFolder = PrefsDataPath;
                switch (type)
                {
                    case ContainerType.Prefs:
                        return PlayerPrefs.HasKey(key);
                    case ContainerType.PrefsEncrypted:
                        key = CalculateMD5Hash(key);
                        return PlayerPrefs.HasKey(key);
                    case ContainerType.Cache:
                        dataFolder = PrefsCachePath;
                        goto case ContainerType.File;
                    case ContainerType.CacheEncrypted:
                        dataFolder = PrefsCachePath;
                        goto case ContainerType.FileEncrypted;
                    case ContainerType.File:
                        return File.Exists(Path.Combine(dataFolder, key));
                    case ContainerType.FileEncrypted:
                        key = CalculateMD5Hash(key);
                        return File.Exists(Path.Combine(dataFolder, key));
                    default:
                        goto case ContainerType.Prefs;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns early when nothing changed, which also skips rewriting the type map. Otherwise
        /// each pending key is written under its recorded type, then the whole map is stored
        /// through the Settings setter, then the pending set is emptied.
        /// </summary>
        public static void Save()
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            if (modified.Count == 0)
            {
                return;
            }

            foreach (var item in modified)
            {
                // Every pending key has a map entry, because SetString records both together and
                // DeleteAll clears both, so this lookup cannot miss.
                SaveString(item.Key, item.Value, (ContainerType)(byte)_container[item.Key]);
            }

            Settings = _container;
            modified.Clear();
        }

        /// <summary>
        /// Clears all three in-memory maps and deletes every file directly inside both folders,
        /// including files this class did not write; subfolders are untouched. It then removes
        /// every PlayerPrefs entry, the stored type map among them.
        /// </summary>
        public static void DeleteAll()
        {
            cache.Clear();
            modified.Clear();
            _container.Clear();

            var files = Directory.GetFiles(PrefsDataPath);
            foreach (var file in files)
            {
                File.Delete(file);
            }

            files = Directory.GetFiles(PrefsCachePath);
            foreach (var file in files)
            {
                File.Delete(file);
            }

            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// The type map as kept under the "GalmetecPrefs" pref: encrypted Base64 of
        /// "key:type,key:type", with each type as its byte value. For example, TutorialShown as
        /// Prefs (0) and Inventory as FileEncrypted (5) give "TutorialShown:0,Inventory:5". Keys
        /// must therefore not contain ',' or ':'.
        /// </summary>
        private static Hashtable Settings
        {
            get
            {
                var container = new Hashtable();
                try
                {
                    if (PlayerPrefs.HasKey("GalmetecPrefs"))
                    {
                        var value = DecryptStringFromString(PlayerPrefs.GetString("GalmetecPrefs"));
                        var values = value.Split(Convert.ToChar(","));
                        foreach (var item in values)
                        {
                            var kv = item.Split(Convert.ToChar(":"));
                            container.Add(kv[0], (ContainerType)Convert.ToByte(kv[1]));
                        }
                    }
                }
                catch (Exception)
                {
                    // Any decrypt or parse failure is logged; entries added before the failure are
                    // kept and returned.
                    Debug.LogWarning("Can't read prefs..");
                }
                return container;
            }
            set
            {
                var strValue = string.Empty;
                var enumerator = value.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var kv = enumerator.Entry;
                    strValue += kv.Key + ":" + (byte)kv.Value + ",";
                }

                // The trailing comma is cut off. An empty map writes nothing, so the previously
                // stored map stays in PlayerPrefs.
                if (strValue.Length > 0)
                {
                    PlayerPrefs.SetString("GalmetecPrefs", EncryptStringToString(strValue.Substring(0, strValue.Length - 1)));
                }

                // Flushes PlayerPrefs, which also persists the values SaveString has just put
                // there during Save.
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// True only if all four keys exist in storage and GetString returns a value for which
        /// IsEmptyOrNull is false. HasKey is called without the cache lookup, so each key must have
        /// been saved. The &amp;&amp; chain stops at the first key that fails.
        /// </summary>
        public static bool CanEnterOfflineMode
        {
            get
            {
                return HasKey("UserProfile") && !GetString("UserProfile").IsEmptyOrNull()
                    && HasKey("Inventory") && !GetString("Inventory").IsEmptyOrNull()
                    && HasKey("CharacterRotation") && !GetString("CharacterRotation").IsEmptyOrNull()
                    && HasKey("init_data") && !GetString("init_data").IsEmptyOrNull();
            }
        }

        /// <summary>
        /// Diagnostic text with one line per key: its name, the HasKey result and whether its value
        /// is non-empty, e.g. "Inventory True False".
        /// </summary>
        public static string KeyInfo
        {
            get
            {
                return "UserProfile " + HasKey("UserProfile") + " " + !GetString("UserProfile").IsEmptyOrNull()
                    + "\nInventory " + HasKey("Inventory") + " " + !GetString("Inventory").IsEmptyOrNull()
                    + "\nCharacterRotation " + HasKey("CharacterRotation") + " " + !GetString("CharacterRotation").IsEmptyOrNull()
                    + "\ninit_data " + HasKey("init_data") + " " + !GetString("init_data").IsEmptyOrNull();
            }
        }

        /// <summary>
        /// Encodes the text as ASCII, where characters outside ASCII become '?', and hashes it.
        /// Each of the 16 hash bytes is then written as two lowercase hex digits, giving a
        /// 32-character name; a byte of 10 becomes "0a".
        /// </summary>
        private static string CalculateMD5Hash(string input)
        {
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pairs with DecryptStringFromString: empty text maps to empty text in both directions
        /// instead of reaching the byte-level methods, which throw on empty input.
        /// </summary>
        private static string EncryptStringToString(string plainText)
        {
            if (plainText.Length == 0)
            {
                return string.Empty;
            }

            var encrypted = EncryptStringToBytes(plainText);

            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Encrypts with AES under the fixed key and IV, with the StreamWriter writing the text as
        /// UTF-8, its default encoding. Null or empty text throws ArgumentNullException.
        /// </summary>
        private static byte[] EncryptStringToBytes(string plainText)
        {
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }

            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // Read only after the writer is disposed, which closes the CryptoStream
                        // and flushes the final padded block; reading inside the writer's using
                        // block would drop that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Base64 text that is not valid throws a FormatException here, which ReadString and the
        /// Settings getter catch.
        /// </summary>
        private static string DecryptStringFromString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            var bytes = Convert.FromBase64String(cipherText);
            return DecryptStringFromBytes(bytes);
        }

        /// <summary>
        /// Reverses EncryptStringToBytes with the same key, IV and default Aes mode and padding,
        /// reading the result back as text. Empty input throws ArgumentNullException, and other
        /// failures propagate to the caller's catch.
        /// </summary>
        private static string DecryptStringFromBytes(byte[] cipherText)
        {
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }

            string plaintext = null;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
    }
}
