using System;
using System.Collections;

namespace RenveBex
{
    /// <summary>
    /// 结构体-存储每个模板匹配个数
    /// </summary>
    [Serializable]
    public class SerialMatchCounts
    {
        /// <summary>
        /// 每个模板匹配个数
        /// </summary>
        public ArrayList ModelMatchCounts;
    }
}
