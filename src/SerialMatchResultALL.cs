using System;
using System.Collections;

namespace RenveBex
{
    /// <summary>
    /// 结构体-存储多序号匹配结果
    /// </summary>
    [Serializable]
    public class SerialMatchResultALL
    {
        /// <summary>
        /// 总匹配数量
        /// </summary>
        public int AllMatchNums;

        /// <summary>
        /// 中心坐标X
        /// </summary>
        public double[] AllMatchCounsPX;

        /// <summary>
        /// 中心坐标Y
        /// </summary>
        public double[] AllMatchCounsPY;

        /// <summary>
        /// 匹配分数
        /// </summary>
        public ArrayList AllMatchScores;

        /// <summary>
        /// 匹配目标序号
        /// </summary>
        public ArrayList AllMatchSerNums;

        /// <summary>
        ///  各匹配物体个数
        /// </summary>
        public ArrayList EachCountLenth;

        /// <summary>
        /// 每个目标找到了几个
        /// </summary>
        public ArrayList EachModelMatchNum;

        /// <summary>
        /// X 左右边界差值
        ///  Y 上下边界差值
        ///  Theta 起始角度差值
        /// </summary>
        public double[] LRLenth=new double[4];

        /// <summary>
        /// 当前列数
        /// </summary>
        public int CurWideNum = 1;
    }
}
