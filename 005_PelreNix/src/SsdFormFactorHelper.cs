/*
 * Turns an M.2 length code found in an SSD model name into a form-factor label.
 */
using System.Text.RegularExpressions;

namespace PelreNix
{
    internal static class SsdFormFactorHelper
    {
        /// <summary>
        /// モデル名に M.2 2280 等の4桁（または5桁）フォームファクタが含まれていれば抽出。
        /// </summary>
        internal static string TryParseM2FormFactorFromModel(string model)
        {
            if (string.IsNullOrWhiteSpace(model)) return null;
            // Word boundaries stop matches inside longer digit runs. For example, ABC 2280 X
            // yields M.2 2280.
            var m = Regex.Match(model, @"\b(2230|2242|2260|2280|22110)\b", RegexOptions.CultureInvariant);
            if (!m.Success) return null;
            return "M.2 " + m.Groups[1].Value;
        }
    }
}
