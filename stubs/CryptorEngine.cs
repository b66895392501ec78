// Stand-in for Data.CryptorEngine, the product's field encryption library, which is not available
// here. Values are stored as plain text, so decrypting returns the text as stored.
namespace Data
{
    public class CryptorEngine
    {
        /// <summary>
        /// Returns the text as stored.
        /// </summary>
        public static string Decrypt(string text)
        {
            return text;
        }
    }
}
