using System.Collections;
using RenveBex;
using Xunit;

public class ModelMatchsTests
{
    // 1: square main, triangle and round mark confirm; 2: triangle main, square confirms;
    // 3: square main, triangle confirms, round mark sets the angle; 4: triangle main, square
    // confirms, round mark sets the angle.
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void ModelMatchsHandsOnEveryPartsContourAndScore(int mode)
    {
        SerialModelParamIn taught = Parts.Param(3);
        var param = new SerialMatchParam
        {
            MatchMode = mode,
            FTCount = 3,
            MatchScore = taught.MatchScore,
            MatchAngle = taught.MatchAngle,
            Greediness = taught.Greediness,
            CounterPointsX = taught.CounterPointsX,
            CounterPointsY = taught.CounterPointsY,
        };

        Assert.True(new ImageProcess().ModelMatchs(param, Parts.Teach(0, 1, 2), Parts.Search(), out int count, out ArrayList px, out ArrayList py, out ArrayList scores));

        Assert.Equal(1, count);
        Assert.Single(px);
        Assert.Single(py);
        Assert.True((int)Assert.Single(scores) >= 90);
        Parts.AssertOnCorners((double[])px[0], (double[])py[0]);
    }
}
