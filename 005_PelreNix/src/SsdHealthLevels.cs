/*
 * Defines four lowercase string constants for SSD health levels, with no enum behind them.
 */
namespace PelreNix
{
    public static class SsdHealthLevels
    {
        public const string Good = "good";
        public const string Watch = "watch";
        public const string Consider = "consider";
        public const string Unknown = "unknown";
    }
}
