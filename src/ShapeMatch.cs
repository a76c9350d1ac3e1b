using HalconDotNet;
using System;
using System.Linq;

namespace ShapeMatchTool
{
    /// <summary>
    /// One taught feature: a shape model and an NCC model made from m_Image inside m_ModelRegion,
    /// with the region's centre as reference point, and the results of the last search: columns,
    /// rows, angles in radians and scores in percent, best first.
    /// </summary>
    public class ShapeMatch
    {
        public HObject m_Image;
        public HObject m_ModelRegion;
        public double m_ModelX;
        public double m_ModelY;
        public double m_ModelAngle;
        public double[] m_x;
        public double[] m_y;
        public double[] m_angle;
        public double[] m_score;

        private HTuple m_ShapeModelID;
        private HTuple m_NCCModelID;

        public ShapeMatch()
        {
            HOperatorSet.GenEmptyObj(out m_Image);
            HOperatorSet.GenEmptyObj(out m_ModelRegion);
        }

        /// <summary>
        /// Teaches the feature from m_Image inside m_ModelRegion: both models, for a full turn of
        /// angles, and the reference point at the region's centre with angle 0.
        /// </summary>
        public void CreateModel()
        {
            HOperatorSet.ReduceDomain(m_Image, m_ModelRegion, out HObject template);
            HOperatorSet.CreateShapeModel(template, "auto", 0, 2 * Math.PI, "auto", "auto", "use_polarity", "auto", "auto", out m_ShapeModelID);
            HOperatorSet.CreateNccModel(template, "auto", 0, 2 * Math.PI, "auto", "use_polarity", out m_NCCModelID);
            template.Dispose();
            HOperatorSet.AreaCenter(m_ModelRegion, out HTuple area, out HTuple row, out HTuple column);
            m_ModelX = column.D;
            m_ModelY = row.D;
            m_ModelAngle = 0;
        }

        /// <summary>Shape matching within the domain of m_Image.</summary>
        public bool ShapeModelMatch(double minScore, double angleStart, double angleExtent, double greediness)
        {
            return Match(m_Image, true, minScore, angleStart, angleExtent, greediness);
        }

        /// <summary>NCC matching within the domain of m_Image.</summary>
        public bool NCCModelMatch(double minScore, double angleStart, double angleExtent)
        {
            return Match(m_Image, false, minScore, angleStart, angleExtent, 0);
        }

        /// <summary>Shape matching over the whole image.</summary>
        public bool ShapeModelMatchAll(double minScore, double angleStart, double angleExtent, double greediness)
        {
            return MatchAll(true, minScore, angleStart, angleExtent, greediness);
        }

        /// <summary>NCC matching over the whole image.</summary>
        public bool NCCModelMatchAll(double minScore, double angleStart, double angleExtent)
        {
            return MatchAll(false, minScore, angleStart, angleExtent, 0);
        }

        private bool MatchAll(bool shape, double minScore, double angleStart, double angleExtent, double greediness)
        {
            HOperatorSet.FullDomain(m_Image, out HObject image);
            bool found = Match(image, shape, minScore, angleStart, angleExtent, greediness);
            image.Dispose();
            return found;
        }

        private bool Match(HObject image, bool shape, double minScore, double angleStart, double angleExtent, double greediness)
        {
            HTuple row, column, angle, score;
            if (shape)
                HOperatorSet.FindShapeModel(image, m_ShapeModelID, angleStart, angleExtent, minScore, 0, 0.5, "least_squares", 0, greediness,
                    out row, out column, out angle, out score);
            else
                HOperatorSet.FindNccModel(image, m_NCCModelID, angleStart, angleExtent, minScore, 0, 0.5, "true", 0,
                    out row, out column, out angle, out score);
            m_x = column.ToDArr();
            m_y = row.ToDArr();
            m_angle = angle.ToDArr();
            m_score = score.ToDArr().Select(s => s * 100).ToArray();
            return m_x.Length > 0;
        }
    }
}
