using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Keeps long texts small in the saved data: UTF-8, gzip, then base64.
/// </summary>
public class ZipHelper
{
    public static string GZipCompressString(string text)
    {
        byte[] raw = Encoding.UTF8.GetBytes(text);
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
            {
                zip.Write(raw, 0, raw.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    /// <summary>
    /// The text GZipCompressString was given.
    /// </summary>
    public static string GZipDecompressString(string compressed)
    {
        using (MemoryStream input = new MemoryStream(Convert.FromBase64String(compressed)))
        using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
        using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
