using System;
using System.Collections;

namespace RenveBex
{
    /// <summary>
    /// 结构体-存储单序号匹配结果
    /// </summary>
    [Serializable]
    public class SerialMatchResult
    {
        /// <summary>
        /// 总匹配数量
        /// </summary>
        public int SingleMatchNums;

        /// <summary>
        /// 中心坐标X
        /// </summary>
        public double[] MatchCounsPX;

        /// <summary>
        /// 中心坐标Y
        /// </summary>
        public double[] MatchCounsPY;

        /// <summary>
        /// 匹配分数
        /// </summary>
        public ArrayList MatchScores;
    }
}
