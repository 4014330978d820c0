using System.Security.Cryptography;
using System.Text;

public static class MD5Encoder
{
    /// <summary>
    /// MD5 of the UTF-8 bytes of text, as 32 lowercase hex digits.
    /// </summary>
    public static string Md5Sum(string text)
    {
        byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
        var sb = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash)
            sb.Append(b.ToString("x2"));
        return sb.ToString();
    }
}
