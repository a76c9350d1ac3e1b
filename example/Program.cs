// The host program's part, in short: teach a part on one image and find it, moved and turned,
// on another.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using HalconDotNet;
using RenveBex;
using ShapeMatchTool;

static class Program
{
    // A white bar of 120 x 50 with a grey square at its left end, centred at (x, y) and turned
    // counterclockwise by angle degrees.
    static Bitmap Draw(float x, float y, float angle)
    {
        var bmp = new Bitmap(256, 256);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.Black);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TranslateTransform(x, y);
            g.RotateTransform(-angle);
            g.FillRectangle(Brushes.White, -60, -25, 120, 50);
            g.FillRectangle(Brushes.Gray, -50, -10, 20, 20);
        }
        return bmp;
    }

    static void Main()
    {
        var process = new ImageProcess();
        process.Bitmap2HObjectBpp24(Draw(128, 128, 0), out HObject teachImage);
        process.Bitmap2HObjectBpp24(Draw(140, 120, 25), out HObject searchImage);

        var part = new ShapeMatch();
        part.m_Image.Dispose();
        part.m_Image = teachImage;
        part.m_ModelRegion.Dispose();
        process.CreatModelRegion(new double[] { 58, 198, 198, 58 }, new double[] { 93, 93, 163, 163 }, out part.m_ModelRegion);
        part.CreateModel();

        var param = new SerialModelParamIn
        {
            CounterPointsX = new[] { 67.5, 187.5, 187.5, 67.5 },   // the bar's corners in the teach image
            CounterPointsY = new[] { 102.5, 102.5, 152.5, 152.5 },
            FTCount = 1,
            MatchType = 1,
            MatchScore = 70,
            MatchAngle = 90,
            IsChekSecondPos = 0,
        };
        process.GeneralModelMatch(param, new[] { part }, searchImage, 0, out int count, out double[] x, out double[] y, out ArrayList scores);

        Console.WriteLine($"parts found: {count}");
        for (int p = 0; p < count; p++)
        {
            Console.WriteLine($"part {p + 1}: score {scores[p]}");
            for (int i = 0; i < 4; i++)
                Console.WriteLine($"  corner ({x[4 * p + i]:F1}, {y[4 * p + i]:F1})");
        }
    }
}
