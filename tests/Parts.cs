using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using HalconDotNet;
using RenveBex;
using ShapeMatchTool;
using Xunit;

// A part to teach and find: a bar of grey 220 on black, 150 x 70, with three marks: a square of
// grey 120 (feature 0) at the left, a triangle of grey 120 (feature 1) at the right and a round
// mark of grey 140 (feature 2) below the middle. The teach image holds it at (128, 128); the search
// image at (X, Y), turned counterclockwise by Angle degrees.
static class Parts
{
    internal const double X = 120, Y = 135, Angle = 20;
    static readonly ImageProcess ip = new ImageProcess();

    // Feature boxes in part coordinates (centre x, y, half width, half height); the last is the whole part.
    static readonly double[][] boxes = { new double[] { -50, 0, 15, 15 }, new double[] { 45, -5, 19, 17 }, new double[] { -10, 20, 12, 12 }, new double[] { 0, 0, 83, 43 } };
    internal const int Whole = 3;
    static readonly double[] cornerX = { -75, 75, 75, -75 }, cornerY = { -35, -35, 35, 35 };

    internal static HObject Image(double cx, double cy, double deg, bool mirror = false)
    {
        var bmp = new Bitmap(256, 256);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.Black);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TranslateTransform((float)cx, (float)cy);
            g.RotateTransform((float)-deg);
            if (mirror) g.ScaleTransform(-1, 1);
            g.FillRectangle(new SolidBrush(Color.FromArgb(220, 220, 220)), -75, -35, 150, 70);
            var mark = new SolidBrush(Color.FromArgb(120, 120, 120));
            g.FillRectangle(mark, -60, -10, 20, 20);
            g.FillPolygon(mark, new[] { new PointF(45, -17), new PointF(31, 7), new PointF(59, 7) });
            g.FillEllipse(new SolidBrush(Color.FromArgb(140, 140, 140)), -17, 13, 14, 14);
        }
        ip.Bitmap2HObjectBpp24(bmp, out HObject image);
        return image;
    }

    internal static HObject Search(bool mirror = false) => Image(X, Y, Angle, mirror);

    // One ShapeMatch per feature, taught on the box around it.
    internal static ShapeMatch[] Teach(params int[] features) => features.Select(f =>
    {
        double[] b = boxes[f];
        double x = 128 + b[0] - 0.5, y = 128 + b[1] - 0.5;
        var sm = new ShapeMatch();
        sm.m_ModelRegion.Dispose();
        ip.CreatModelRegion(new[] { x - b[2], x + b[2], x + b[2], x - b[2] }, new[] { y - b[3], y - b[3], y + b[3], y + b[3] }, out sm.m_ModelRegion);
        sm.m_Image.Dispose();
        sm.m_Image = Image(128, 128, 0);
        sm.CreateModel();
        return sm;
    }).ToArray();

    // The part's corners as contour, whole-image shape matching of 70 % over 0 to 45 degrees.
    internal static SerialModelParamIn Param(int ftCount) => new SerialModelParamIn
    {
        CounterPointsX = cornerX.Select(v => 128 + v - 0.5).ToArray(),
        CounterPointsY = cornerY.Select(v => 128 + v - 0.5).ToArray(),
        FTCount = ftCount,
        MatchType = 1,
        MatchScore = 70,
        MatchAngle = 45,
        Greediness = 0.5,
        IsChekSecondPos = 0,
    };

    // Where the search image holds a point of the teach image (pixel coordinates).
    internal static (double x, double y) Moved(double x, double y)
    {
        double a = Angle * Math.PI / 180, u = x + 0.5 - 128, v = y + 0.5 - 128;
        return (X + u * Math.Cos(a) + v * Math.Sin(a) - 0.5, Y - u * Math.Sin(a) + v * Math.Cos(a) - 0.5);
    }

    // The contour lies on the moved part's corners, shifted by (dx, dy), within 1.5 px.
    internal static void AssertOnCorners(double[] px, double[] py, double dx = 0, double dy = 0)
    {
        Assert.Equal(4, px.Length);
        for (int i = 0; i < 4; i++)
        {
            var (x, y) = Moved(128 + cornerX[i] - 0.5, 128 + cornerY[i] - 0.5);
            double error = Math.Sqrt(Math.Pow(px[i] - x - dx, 2) + Math.Pow(py[i] - y - dy, 2));
            Assert.True(error < 1.5, $"corner {i} at ({px[i]:F2}, {py[i]:F2}), expected ({x + dx:F2}, {y + dy:F2})");
        }
    }
}
