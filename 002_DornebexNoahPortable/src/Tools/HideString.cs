using System;
using System.Text;

namespace Dornebex.Noah.Portable.Tools
{
    /// <summary>
    /// The encoding of the strings that the update check exchanges with the server: Base64 of the
    /// UTF-8 bytes. Hide encodes what is sent, Show decodes what comes back.
    /// </summary>
    public static class HideString
    {
        public static string Hide(string value)
        {
            return value == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string Show(string value)
        {
            return value == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
