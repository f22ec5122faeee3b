/*
 * Static helpers shared by both apps. They hold process-wide settings: the response timeout in
 * seconds, a simulation flag and the work folder. They also provide substring and rounding
 * helpers, TextBox input filters for TextChanged or LostFocus handlers, and conversion between
 * four octet strings and a packed uint address. The format filters cut characters off the end
 * until the text matches a regex. The range filters parse, clamp and rewrite the text. The
 * settings are public mutable statics, so a change made by any caller is seen everywhere.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Windows.UI.Xaml.Controls;

namespace ECToolLibrary
{
    /// <summary>
    /// 共通ユーティリティ（文字列・入力チェック・IP アドレス変換・共通設定値）
    /// </summary>
    public static class CommonUtil
    {
        #region 共通設定値
        /// <summary>
        /// 応答待ちのタイムアウト（秒）
        /// </summary>
        public static int g_iTimeoutCount = 10;
        /// <summary>
        /// true の場合、機器との通信を行わない
        /// </summary>
        public static bool g_bSimulation = false;
        /// <summary>
        /// 作業フォルダ（アプリのローカルフォルダ）
        /// </summary>
        public static string g_szWorkPath
        {
            // Read on every access rather than cached, so it always reflects the current app's
            // LocalFolder.
            get { return Windows.Storage.ApplicationData.Current.LocalFolder.Path; }
        }
        #endregion

        #region 文字列
        /// <summary>
        /// 先頭から IN_iLength 文字
        /// </summary>
        public static string Left(string IN_str, int IN_iLength)
        {
            // Math.Min keeps the length within the string, so asking for more characters than
            // exist returns the whole text. A negative length throws from Substring.
            return IN_str.Substring(0, Math.Min(IN_iLength, IN_str.Length));
        }

        /// <summary>
        /// 末尾から IN_iLength 文字
        /// </summary>
        public static string Right(string IN_str, int IN_iLength)
        {
            // Example: Right("ABCDE", 2) gives iLength 2 and start index 3, so the result is "DE".
            // A length of 10 is clipped to 5 and returns the whole string.
            int iLength = Math.Min(IN_iLength, IN_str.Length);
            return IN_str.Substring(IN_str.Length - iLength, iLength);
        }

        /// <summary>
        /// 四捨五入して uint にする（例：2.5×10 → 25、12.34×100 → 1234）
        /// </summary>
        public static uint RoundingOff_Double2Uint(double IN_dValue)
        {
            // AwayFromZero rounds halves up in magnitude, so 2.5 gives 3 rather than the even 2.
            // The rounded double is then cast to uint, so the method is meant for non-negative
            // values.
            return (uint)Math.Round(IN_dValue, MidpointRounding.AwayFromZero);
        }
        #endregion

        #region 入力チェック（TextBox の TextChanged / LostFocus）
        /// <summary>
        /// 整数部 IN_iIntDigits 桁、小数部 IN_iFracDigits 桁までの数字だけを残す
        /// </summary>
        public static void CheckInputFormatOfDouble(object sender, int IN_iIntDigits, int IN_iFracDigits)
        {
            // Doubled braces escape string.Format. With 3 integer and 2 fraction digits the
            // pattern is ^\d{0,3}(\.\d{0,2})?$, so "123.456" is trimmed to "123.45".
            TrimToPattern(sender as TextBox, string.Format(@"^\d{{0,{0}}}(\.\d{{0,{1}}})?$", IN_iIntDigits, IN_iFracDigits));
        }

        /// <summary>
        /// 数字だけを残す
        /// </summary>
        public static void CheckInputFormatOfInt(object sender)
        {
            // Any non-digit makes TrimToPattern cut from the end until only a leading run of
            // digits is left; e.g. "12a3" becomes "12".
            TrimToPattern(sender as TextBox, @"^\d*$");
        }

        /// <summary>
        /// 範囲外または数値でない入力を範囲内の値に戻す（数値でなければ IN_dDefault）
        /// </summary>
        public static void CheckInputRangeOfDouble(object sender, double IN_dMin, double IN_dMax, double IN_dDefault)
        {
            TextBox textBox = sender as TextBox;
            double dValue;
            // The invariant culture makes the dot the decimal separator, the same one the format
            // check allows. Empty or non-numeric text takes the default before clamping, so the
            // default is clamped too.
            if (!double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
            {
                dValue = IN_dDefault;
            }
            // Example: with min 0 and max 10, the text "15" is rewritten as "10" and "abc" with
            // default 5 as "5".
            textBox.Text = Math.Min(Math.Max(dValue, IN_dMin), IN_dMax).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parsing into long lets digit strings beyond int range still parse and be clamped instead
        /// of falling back to the default; e.g. "99999999999" with max 100 becomes "100".
        /// </summary>
        public static void CheckInputRangeOfInt(object sender, int IN_iMin, int IN_iMax, int IN_iDefault)
        {
            TextBox textBox = sender as TextBox;
            long lValue;
            if (!long.TryParse(textBox.Text, out lValue))
            {
                lValue = IN_iDefault;
            }
            textBox.Text = Math.Min(Math.Max(lValue, IN_iMin), IN_iMax).ToString();
        }

        /// <summary>
        /// Removes one character at a time from the end until the text matches or is empty. A bad
        /// character typed in the middle therefore also removes everything after it. The empty
        /// string is kept without testing the pattern.
        /// </summary>
        private static void TrimToPattern(TextBox IN_TextBox, string IN_strPattern)
        {
            string strText = IN_TextBox.Text;
            while (strText.Length > 0 && !Regex.IsMatch(strText, IN_strPattern))
            {
                strText = strText.Substring(0, strText.Length - 1);
            }
            // Text and caret are written only when something was removed, so valid input and its
            // caret position are left untouched. After a cut, the caret goes to the end.
            if (strText != IN_TextBox.Text)
            {
                IN_TextBox.Text = strText;
                IN_TextBox.SelectionStart = strText.Length;
            }
        }
        #endregion

        #region IP アドレス
        /// <summary>
        /// 4 つのオクテット文字列をビッグエンディアンの uint にする（受信側の IP アドレスと同じ形）
        /// </summary>
        public static uint GetIpAsUInt32(string IN_str1, string IN_str2, string IN_str3, string IN_str4)
        {
            // Example: "192", "168", "0", "10" gives 0xC0A8000A. Each part is parsed as uint and
            // shifted into place with no mask. Non-numeric text throws from uint.Parse.
            return (uint.Parse(IN_str1) << 24) | (uint.Parse(IN_str2) << 16) | (uint.Parse(IN_str3) << 8) | uint.Parse(IN_str4);
        }

        /// <summary>
        /// uint を 4 つのオクテット文字列にする（[0] が先頭のオクテット）
        /// </summary>
        public static string[] GetIpAsString_Array(uint IN_uIP)
        {
            // The reverse of GetIpAsUInt32: 0xC0A8000A gives {"192", "168", "0", "10"}. The top
            // octet needs no mask because the shift by 24 leaves only eight bits.
            return new string[] { (IN_uIP >> 24).ToString(), ((IN_uIP >> 16) & 0xFF).ToString(), ((IN_uIP >> 8) & 0xFF).ToString(), (IN_uIP & 0xFF).ToString() };
        }
        #endregion
    }
}
