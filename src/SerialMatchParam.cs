using System;

namespace RenveBex
{
    /// <summary>
    /// 结构体-匹配所需的相关参数
    /// </summary>
    [Serializable]
    public class SerialMatchParam
    {
        /// <summary>
        /// 图像宽度
        /// </summary>
        public int ImageWidth = 0;

        /// <summary>
        /// 图像高度
        /// </summary>
        public int ImageHeight = 0;

        /// <summary>
        /// 找边缘的低同济
        /// </summary>
        public int LowCon = 0;

        /// <summary>
        /// 找边缘的高同济
        /// </summary>
        public int HighCon = 0;

        /// <summary>
        /// 边缘最小长度
        /// </summary>
        public int MinL = 0;

        /// <summary>
        /// 边缘最小对比度
        /// </summary>
        public int MinCon = 0;

        /// <summary>
        /// 匹配模式 匹配中心或者尺寸
        /// </summary>
        public int MatchMode = 0;

        /// <summary>
        /// 映像处理模式
        /// </summary>
        public int ImageProcessMode = 0;

        /// <summary>
        /// 平滑度
        /// </summary>
        public int Smooth = 0;

        /// <summary>
        /// 图像对比度
        /// </summary>
        public int Contrast = 0;

        /// <summary>
        /// 重叠宽度
        /// </summary>
        public int OverlapWidth = 0;

        /// <summary>
        /// 重叠高度
        /// </summary>
        public int OverlapHeight = 0;

        /// <summary>
        /// 相同物体判定距离
        /// </summary>
        public int OverlapAmbiguity = 0;

        /// <summary>
        /// 匹配.最小匹配度
        /// </summary>
        public int MatchScore = 0;

        /// <summary>
        /// 匹配角度
        /// </summary>
        public int MatchAngle = 0;

        /// <summary>
        /// 模板ID
        /// </summary>
        public int[] hv_ModelId;
        
        /// <summary>
        /// 单模板各轮廓X
        /// </summary>
        public double[]  CounterPointsX;

        /// <summary>
        /// 单模板各轮廓Y
        /// </summary>
        public double[] CounterPointsY;

        /// <summary>
        /// 单模板不同区域的坐标个数
        /// </summary>
        public int FTCount = 0;

        /// <summary>
        /// 单模板不同区域的坐标个数
        /// </summary>
        public int[] FTPLength;

        /// <summary>
        /// 单模板各区域的X坐标集合
        /// </summary>
        public double[] FTPointsX;

        /// <summary>
        /// 单模板各区域的Y坐标集合
        /// </summary>
        public double[] FTPointsY;

        /// <summary>
        /// 匹配中心X
        /// </summary>
        public double[] m_ModelX;

        /// <summary>
        /// 匹配中心Y
        /// </summary>
        public double[] m_ModelY;

        /// <summary>
        /// 匹配角度
        /// </summary>
        public double[] m_ModelAngle;

        /// <summary>
        /// 贪心率
        /// </summary>
        public double Greediness = 0d;

    }
}
