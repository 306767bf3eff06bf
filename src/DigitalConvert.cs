using System;

namespace Solredex.CC.DigitalHelper
{
    /// <summary>
    /// 数字转换
    /// </summary>
    public static class DigitalConvert
    {
        /// <summary>
        /// 转为int
        /// </summary>
        public static int ToInt(long value)
        {
            return Convert.ToInt32(value);
        }
    }
}
