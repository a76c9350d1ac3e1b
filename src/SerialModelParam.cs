/*
 * Two serializable classes hold one shared set of public fields for a model: point arrays, numeric
 * settings, camera values, raw byte blocks and HALCON objects. Neither class has methods, so
 * callers do any filling, checking or copying between them. The only difference is that
 * SerialModelParamOut adds ImageBytes. Every other field, type and initial value is repeated in
 * SerialModelParamIn, so a field added to one must be added to the other to keep them in step.
 */
using System;
using System.Collections;

namespace RenveBex
{
    /// <summary>
    /// Marked Serializable so the runtime's formatter-based serializers can write the whole object
    /// graph. Any field whose type is not serializable makes that write fail.
    /// </summary>
    [Serializable]
    public class SerialModelParamOut
    {
        /// <summary>
        /// This is a non-generic ArrayList, so its element type is not fixed here. It starts empty
        /// rather than null, so callers can add to it or count it without a null check.
        /// </summary>
        public ArrayList DeleteContourIndex = new ArrayList();
        /// <summary>
        /// Only the Out class has this byte array. It stays null until a caller assigns it.
        /// </summary>
        public byte[] ImageBytes;
        /// <summary>
        /// CounterPointsX, CounterPointsY and CounterPointsP are separate arrays with no length
        /// field of their own. Nothing here keeps the three the same length, and all start null.
        /// </summary>
        public double[] CounterPointsX;
        public double[] CounterPointsY;
        public int[] CounterPointsP;

        /// <summary>
        /// FTPLength, FTPointsX and FTPointsY also start null, and nothing here checks their
        /// lengths against each other.
        /// </summary>
        public int[] FTPLength;
        public double[] FTPointsX;
        public double[] FTPointsY;

        /// <summary>
        /// Has three slots, all false at the start, the same size as the three-slot HObject and
        /// ShapeModel arrays below.
        /// </summary>
        public bool[] EditModelContours = new bool[3];

        #region
        public int MatchType = 0;
        public int MatchMode = 0;
        public int MatchAllNums = 0;

        public int ImageProcessMode = 0;
        

        public int Smooth = 0;
        public int Contrast = 0;
        public int OverlapWidth = 0;
        public int OverlapHeight = 0;
        public int OverlapAmbiguity = 0;
        public int ModelNums = 0;

        public int IsChekSecondPos = 1;
        public int SecondPosMinGray = 100;
        public int SecondPosMaxGray = 255;

        public int M_IntervalMatchNums = 0;

        public int LowCon = 0;
        public int HighCon = 0;
        public int MinL = 0;
        public int MatchScore = 0;
        public int MatchAngle = 0;
        public double Greediness = 0;

        /// <summary>
        /// The suffixed settings start from non-zero defaults, for example LowCon2 4, HighCon2 8,
        /// MatchScore2 50, MatchAngle2 180 and Greediness2 0.5. The matching unsuffixed fields
        /// start at 0.
        /// </summary>
        public int ImageProcessMode2 = 0;
        public int Smooth2 = 1;
        public int Contrast2 = 1;
        public int OverlapWidth2 = 1;
        public int OverlapHeight2 = 1;
        public int OverlapAmbiguity2 = 1;

        public int LowCon2 = 4;
        public int HighCon2 = 8;
        public int MinL2 = 3;
        public int MatchScore2 = 50;
        public int MatchAngle2 = 180;
        public double Greediness2 = 0.5;

        public bool M_IsMatchRegion = false;
        public bool M_IsYCenter = false;
        public int M_nOffsetX = 0;
        public int M_nOffsetY = 0;
        public int M_nIntervalX = 0;
        public int M_nIntervalY = 0;
        /// <summary>
        /// With these defaults an untouched instance describes a grid of one row and one column,
        /// with width and height 30 and zero offsets and intervals.
        /// </summary>
        public int M_nRegWidth = 30;
        public int M_nRegHeight = 30;
        public int M_nRowNum = 1;
        public int M_nColumnNum = 1;


        public bool M_IsRouteMatch = false;
        public bool M_IsAutoResult = false;
        public string M_ModelPos = "L";

        public int M_RouteCutLineCX = 0;
        public int M_RouteCutLineCY = 0;
        public int M_RouteFCX = 0;
        public int M_RouteFCY = 0;

        #endregion

        public string ModelName = "";
        public int ImageWidth = 0;
        public int ImageHeight = 0;
        public int MaxCarveNums = 0;
        public double Thickness = 0;
        public string CamLight = "";
        public int CamExposure = 1000;

        /// <summary>
        /// These four counts start at 0 and are stored apart from the byte arrays below, which
        /// start null. Nothing here ties each count to its array's length.
        /// </summary>
        public int FTCount = 0;
        public int tplExcLen = 0;
        public int TattrLen = 0;
        public int GroupLen = 0;
        public byte[] InOuttplExcbyte;
        public byte[] InOut_Tattrbyte;
        public byte[] InOut_Groupbyte;

        /// <summary>
        /// Each array has three slots, but every HObject slot starts null, so callers must assign
        /// or check a slot before using it.
        /// </summary>
        public HalconDotNet.HObject[] ho_ContoursAffinTrans = new HalconDotNet.HObject[3];
        public HalconDotNet.HObject[] ho_ModelRegions = new HalconDotNet.HObject[3];

        /// <summary>
        /// Each of these arrays has three zero-filled values, the same size as the HObject arrays
        /// above.
        /// </summary>
        public double[] ShapeModelX = new double[3];
        public double[] ShapeModelY = new double[3];
        public double[] ShapeModelAngle = new double[3];
    }



    /// <summary>
    /// Holds the same fields as SerialModelParamOut except ImageBytes, with identical initial
    /// values.
    /// </summary>
    [Serializable]
    public class SerialModelParamIn
    {
        public ArrayList DeleteContourIndex = new ArrayList();
        public double[] CounterPointsX;
        public double[] CounterPointsY;
        public int[] CounterPointsP;

        public int[] FTPLength;
        public double[] FTPointsX;
        public double[] FTPointsY;

        public bool[] EditModelContours = new bool[3];

        #region
        public int MatchType = 0;
        public int MatchMode = 0;
        public int MatchAllNums = 0;

        public int ImageProcessMode = 0;


        public int Smooth = 0;
        public int Contrast = 0;
        public int OverlapWidth = 0;
        public int OverlapHeight = 0;
        public int OverlapAmbiguity = 0;
        public int ModelNums = 0;

        public int IsChekSecondPos = 1;
        public int SecondPosMinGray = 100;
        public int SecondPosMaxGray = 255;

        public int M_IntervalMatchNums = 0;

        public int LowCon = 0;
        public int HighCon = 0;
        public int MinL = 0;
        public int MatchScore = 0;
        public int MatchAngle = 0;
        public double Greediness = 0;

        public int ImageProcessMode2 = 0;
        public int Smooth2 = 1;
        public int Contrast2 = 1;
        public int OverlapWidth2 = 1;
        public int OverlapHeight2 = 1;
        public int OverlapAmbiguity2 = 1;

        public int LowCon2 = 4;
        public int HighCon2 = 8;
        public int MinL2 = 3;
        public int MatchScore2 = 50;
        public int MatchAngle2 = 180;
        public double Greediness2 = 0.5;

        public bool M_IsMatchRegion = false;
        public bool M_IsYCenter = false;
        public int M_nOffsetX = 0;
        public int M_nOffsetY = 0;
        public int M_nIntervalX = 0;
        public int M_nIntervalY = 0;
        public int M_nRegWidth = 30;
        public int M_nRegHeight = 30;
        public int M_nRowNum = 1;
        public int M_nColumnNum = 1;


        public bool M_IsRouteMatch = false;
        public bool M_IsAutoResult = false;
        public string M_ModelPos = "L";

        public int M_RouteCutLineCX = 0;
        public int M_RouteCutLineCY = 0;
        public int M_RouteFCX = 0;
        public int M_RouteFCY = 0;

        #endregion

        public string ModelName = "";
        public int ImageWidth = 0;
        public int ImageHeight = 0;
        public int MaxCarveNums = 0;
        public double Thickness = 0;
        public string CamLight = "";
        public int CamExposure = 1000;

        public int FTCount = 0;
        public int tplExcLen = 0;
        public int TattrLen = 0;
        public int GroupLen = 0;
        public byte[] InOuttplExcbyte;
        public byte[] InOut_Tattrbyte;
        public byte[] InOut_Groupbyte;

        public HalconDotNet.HObject[] ho_ContoursAffinTrans = new HalconDotNet.HObject[3];
        public HalconDotNet.HObject[] ho_ModelRegions = new HalconDotNet.HObject[3];

        public double[] ShapeModelX = new double[3];
        public double[] ShapeModelY = new double[3];
        public double[] ShapeModelAngle = new double[3];
    }
}
