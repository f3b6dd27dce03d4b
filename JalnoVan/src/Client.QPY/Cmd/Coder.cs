using System;
using System.Text;

namespace Client.QPY.Cmd
{
    /// <summary>
    /// Undoes the encoding the web page puts on ids: Base64 of the UTF-8 text.
    /// </summary>
    public static class Coder
    {
        /// <returns>The text, or "" when the input does not decode.</returns>
        public static string Decrypt(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? ""));
            }
            catch (FormatException)
            {
                return "";
            }
        }
    }
}
