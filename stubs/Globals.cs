// Stand-in for time.track.utils.Globals of the product's utility library, which is not available
// here. The product hides its settings file; this stand-in writes no decoder and reads the
// settings as stored.
namespace time.track.utils
{
    public static class Globals
    {
        /// <summary>
        /// Returns the settings text as stored. path is the executable's path, which the product
        /// uses as key material; it is not needed here.
        /// </summary>
        public static string Decode(string text, string path)
        {
            return text;
        }
    }
}
