using System;

namespace CommonAll.CommonFun
{
    public class BizString
    {
        /// <summary>
        /// string.Format for SQL text: quotes inside string values are doubled, as the values stand inside '...'.
        /// </summary>
        public static string SQLFormat(string format, params object[] args)
        {
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                string s = args[i] as string;
                values[i] = s == null ? args[i] : s.Replace("'", "''");
            }
            return string.Format(format, values);
        }
    }

    public class BizDataConvert
    {
        /// <summary>
        /// The number the text holds, or 0 when it holds none.
        /// </summary>
        public static int ToInt(string value)
        {
            int i;
            return int.TryParse(value, out i) ? i : 0;
        }
    }
}
