/*
 * Extension methods that test whether a whole request string has one expected shape and answer
 * true or false. The regex checks are anchored at both ends, so partial matches fail. The date
 * checks parse with an exact pattern and the invariant culture, so the machine's locale never
 * changes the outcome.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DrugSuperviseAPI
{
    /// <summary>
    /// 入参字符串格式校验
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// 数字（可带负号与小数）
        /// </summary>
        public static bool IsDecimal(this string str)
        {
            // A null string makes Regex.IsMatch throw ArgumentNullException, here and in every
            // regex check below. "-1.5" and "12" pass; "1.", ".5" and "+3" fail.
            return Regex.IsMatch(str, @"^-?\d+(\.\d+)?$");
        }

        /// <summary>
        /// 时间格式：yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static bool IsFormatDateTime(this string str)
        {
            DateTime dt;
            // The parse is exact, so a one-digit month, day or hour fails, as does a day the month
            // lacks. A null string gives false rather than throwing.
            return DateTime.TryParseExact(str, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        /// <summary>
        /// 日期格式：yyyy-MM-dd
        /// </summary>
        public static bool IsFormatDateTimeNoHms(this string str)
        {
            DateTime dt;
            // A string that carries any time part fails here.
            return DateTime.TryParseExact(str, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        /// <summary>
        /// 字母或数字
        /// </summary>
        public static bool IsLetterNumber(this string str)
        {
            return Regex.IsMatch(str, @"^[A-Za-z0-9]+$");
        }

        /// <summary>
        /// 纯数字
        /// </summary>
        public static bool IsNumber(this string str)
        {
            return Regex.IsMatch(str, @"^\d+$");
        }

        /// <summary>
        /// 固定电话或传真：区号-号码-分机，区号与分机可省
        /// </summary>
        public static bool IsPhone(this string str)
        {
            // "010-12345678-123" passes: a zero and two digits as area code, eight digits, then a
            // three-digit extension. The hyphen after the area code is optional, so "01012345678"
            // also passes.
            return Regex.IsMatch(str, @"^(0\d{2,3}-?)?\d{7,8}(-\d{1,6})?$");
        }

        /// <summary>
        /// 手机号码：1开头11位
        /// </summary>
        public static bool IsMobilePhone(this string str)
        {
            return Regex.IsMatch(str, @"^1\d{10}$");
        }
    }
}
