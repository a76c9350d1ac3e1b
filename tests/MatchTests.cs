/*
 * Drives ImageProcess's matching entry points and ShapeMatch's own search on synthetic parts.
 * Models are taught with Parts.Teach and searched in Parts.Search, and the returned contour points
 * are checked against the part's corners after mapping through Parts.Moved. Several tests turn on
 * the second-position grey check, which either moves the reported outline onto a mark in the
 * chosen grey range or drops the part. Other tests cover how each method reports a search image
 * with no part.
 */
using System;
using System.Collections;
using System.IO;
using HalconDotNet;
using RenveBex;
using ShapeMatchTool;
using Xunit;

public class MatchTests
{
    readonly ImageProcess ip = new ImageProcess();

    // The round mark's offset from the part's centre in the search image.
    static (double x, double y) RoundMarkShift()
    {
        // Both points go through Parts.Moved before subtracting, so any turn of the part in the
        // search image is included; in the teach image alone the offset would be (-10, 20).
        var (mx, my) = Parts.Moved(117.5, 147.5);
        var (cx, cy) = Parts.Moved(127.5, 127.5);
        return (mx - cx, my - cy);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void GeneralModelMatchMapsTheContourOntoThePart(int matchType)
    {
        SerialModelParamIn param = Parts.Param(1);
        param.MatchType = matchType;
        param.IsChekSecondPos = 1;   // the bright bar is the one blob of 100-255 near the outline

        // Both match types must find the single part with a score of at least 90, and the outline
        // must land on the moved corners with no second-check shift.
        Assert.True(ip.GeneralModelMatch(param, Parts.Teach(Parts.Whole), Parts.Search(), 0, out int count, out double[] px, out double[] py, out ArrayList scores));

        Assert.Equal(1, count);
        Assert.True((int)scores[0] >= 90);
        Parts.AssertOnCorners(px, py);
        // The method logs to a file named by today's date in the Log folder under the base
        // directory, and the test looks for its entry message there.
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        Assert.Contains("进入普通匹配", File.ReadAllText(log));
    }

    [Fact]
    public void GeneralModelMatchSecondCheckMovesOrDropsTheOutline()
    {
        // Grey 130-150: the round mark alone; the outline's centre moves onto it.
        SerialModelParamIn param = Parts.Param(1);
        param.IsChekSecondPos = 1;
        param.SecondPosMinGray = 130;
        param.SecondPosMaxGray = 150;
        Assert.True(ip.GeneralModelMatch(param, Parts.Teach(Parts.Whole), Parts.Search(), 0, out int count, out double[] px, out double[] py, out ArrayList scores));
        Assert.Equal(1, count);
        // The corners are expected to be shifted by exactly the mark's offset, as computed by
        // RoundMarkShift.
        var (dx, dy) = RoundMarkShift();
        Parts.AssertOnCorners(px, py, dx, dy);

        // No pixel of 240-255, or two bars of 250 that are not round: the part is dropped.
        param.SecondPosMinGray = 240;
        param.SecondPosMaxGray = 255;
        HObject bars = Parts.Search();
        foreach (int c in new[] { 10, 60 })
        {
            // GenRectangle1 takes row, column, row, column, so the bars cover rows 10 to 20 and
            // columns 10 to 40 and 60 to 90.
            HOperatorSet.GenRectangle1(out HObject bar, 10, c, 20, c + 30);
            HOperatorSet.PaintRegion(bar, bars, out bars, 250, "fill");
        }
        foreach (HObject image in new[] { Parts.Search(), bars })
        {
            // A dropped part still returns true, with count 0 and no scores; false is reserved for
            // a search that finds no part at all, below.
            Assert.True(ip.GeneralModelMatch(param, Parts.Teach(Parts.Whole), image, 0, out count, out px, out py, out scores));
            Assert.Equal(0, count);
            Assert.Empty(scores);
        }

        // No part at all.
        Assert.False(ip.GeneralModelMatch(param, Parts.Teach(Parts.Whole), Parts.Image(-200, -200, 0), 0, out count, out px, out py, out scores));
        Assert.Equal(0, count);
        Assert.Null(px);
    }

    [Fact]
    public void GeneralModelMatch2PlacesThePartOnRowCY()
    {
        ShapeMatch[] whole = Parts.Teach(Parts.Whole);
        // Only the reference point's row after Moved matters: the expected shift is 150 less that
        // row in y and nothing in x, so the 150 passed in becomes the reference point's row.
        var (_, refY) = Parts.Moved(whole[0].m_ModelX, whole[0].m_ModelY);

        Assert.True(ip.GeneralModelMatch2(Parts.Param(1), whole, Parts.Search(), 150, out int count, out double[] px, out double[] py, out ArrayList scores));

        Assert.Equal(1, count);
        Parts.AssertOnCorners(px, py, 0, 150 - refY);
    }

    [Fact]
    public void LRModelMatchRejectsTheMirroredPart()
    {
        // Param(2) with features 0 and 1 taught must find the part in the normal search image.
        Assert.True(ip.LRModelMatch(Parts.Param(2), Parts.Teach(0, 1), Parts.Search(), 0, out int count, out double[] px, out double[] py, out ArrayList scores));
        Assert.Equal(1, count);
        Parts.AssertOnCorners(px, py);

        // The triangle is found, but the square is not where the left/right check looks for it.
        Assert.True(ip.LRModelMatch(Parts.Param(2), Parts.Teach(0, 1), Parts.Search(mirror: true), 0, out count, out px, out py, out scores));
        // The mirrored part still returns true, but with count 0, so a rejected part is not
        // reported as a failure.
        Assert.Equal(0, count);
    }

    [Fact]
    public void AngleModelMatchTakesTheAngleFromFeatures0And1()
    {
        Assert.True(ip.AngleModelMatch(Parts.Param(2), Parts.Teach(0, 1), Parts.Search(), 0, out int count, out double[] px, out double[] py, out ArrayList scores));
        Assert.Equal(1, count);
        Parts.AssertOnCorners(px, py);

        // Route mode: the square is searched only near the predicted centre of feature 0's box.
        SerialModelParamIn route = Parts.Param(2);
        route.M_IsRouteMatch = true;
        // Feature 0's box spans x 62.5 to 92.5 and y 112.5 to 142.5, so its centre is (77.5,
        // 127.5); that point goes through Moved and is rounded to give the predicted position.
        route.FTPointsX = new[] { 62.5, 92.5 };
        route.FTPointsY = new[] { 112.5, 142.5 };
        var (sx, sy) = Parts.Moved(77.5, 127.5);
        Assert.True(ip.AngleModelMatch(route, Parts.Teach(0, 1), Parts.Search(), 0, (int)Math.Round(sx), (int)Math.Round(sy), out count, out px, out py, out scores));
        Assert.Equal(1, count);
        Parts.AssertOnCorners(px, py);

        // A predicted centre at (200, 40), away from the square, makes the route search fail and
        // return false.
        Assert.False(ip.AngleModelMatch(route, Parts.Teach(0, 1), Parts.Search(), 0, 200, 40, out count, out px, out py, out scores));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void LRAndAngleModelMatchMapsTheContourInBothOverloads(int checkSecondPos)
    {
        SerialModelParamIn param = Parts.Param(3);
        param.IsChekSecondPos = checkSecondPos;
        param.SecondPosMinGray = 130;   // the round mark, inside feature 0's window
        param.SecondPosMaxGray = 150;
        // Without the check the outline stays on the corners; with it, both overloads must move
        // the outline by the round mark's offset.
        var (dx, dy) = checkSecondPos == 1 ? RoundMarkShift() : (0, 0);

        Assert.True(ip.LRAndAngleModelMatch(param, Parts.Teach(0, 1, 2), Parts.Search(), 0, out int count, out double[] px, out double[] py, out ArrayList scores));
        Assert.Equal(1, count);
        Parts.AssertOnCorners(px, py, dx, dy);

        // The overload with two extra zeros must give the same result as the one without them.
        Assert.True(ip.LRAndAngleModelMatch(param, Parts.Teach(0, 1, 2), Parts.Search(), 0, 0, 0, out count, out px, out py, out scores));
        Assert.Equal(1, count);
        Parts.AssertOnCorners(px, py, dx, dy);
    }

    [Fact]
    public void LRAndAngleModelMatchDisposesTheImageWhenNoPartIsFound()
    {
        HObject image = Parts.Image(-200, -200, 0);
        Assert.False(ip.LRAndAngleModelMatch(Parts.Param(3), Parts.Teach(0, 1, 2), image, 0, out int count, out double[] px, out double[] py, out ArrayList scores));
        // A failed match disposes the caller's image, so any later use of it throws; the second
        // overload is held to the same rule.
        Assert.ThrowsAny<Exception>(() => HOperatorSet.CountObj(image, out HTuple n));

        image = Parts.Image(-200, -200, 0);
        Assert.False(ip.LRAndAngleModelMatch(Parts.Param(3), Parts.Teach(0, 1, 2), image, 0, 0, 0, out count, out px, out py, out scores));
        Assert.ThrowsAny<Exception>(() => HOperatorSet.CountObj(image, out HTuple n));
    }

    [Fact]
    public void ShapeMatchSearchesTheDomainOrTheWholeImage()
    {
        ShapeMatch square = Parts.Teach(0)[0];
        // As in ImageTests, the first array gives columns, so the domain keeps columns 150 to 250
        // over rows 0 to 250.
        new ImageProcess().CreatModelRegion(new double[] { 150, 250, 250, 150 }, new double[] { 0, 0, 250, 250 }, out HObject right);
        // The taught image is disposed before the field is replaced with the search image reduced
        // to that domain.
        square.m_Image.Dispose();
        HOperatorSet.ReduceDomain(Parts.Search(), right, out square.m_Image);

        // Searching only the domain finds nothing, while ShapeModelMatchAll, which searches the
        // whole image, finds the square.
        Assert.False(square.ShapeModelMatch(0.7, 0, Math.PI / 4, 0.5));
        Assert.True(square.ShapeModelMatchAll(0.7, 0, Math.PI / 4, 0.5));
        var (x, y) = Parts.Moved(square.m_ModelX, square.m_ModelY);
        // The position must be within 1 pixel of the moved reference point, the angle must come
        // back in radians and match Parts.Angle within 1 degree, and the score must lie on a 0 to
        // 100 scale.
        Assert.Equal(x, square.m_x[0], 1.0);
        Assert.Equal(y, square.m_y[0], 1.0);
        Assert.Equal(Parts.Angle, square.m_angle[0] * 180 / Math.PI, 1.0);
        Assert.InRange(square.m_score[0], 90, 100);
    }
}
