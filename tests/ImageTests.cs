/*
 * Checks ImageProcess's conversions between byte buffers, bitmaps and HALCON images, its polygon
 * model regions, the serialization of model parameters and its preprocessing modes. Images are
 * built from bytes through Grey and read back as raw byte planes through Plane, and every test
 * uses images small enough that the expected bytes can be worked out by hand.
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using HalconDotNet;
using RenveBex;
using Xunit;

public class ImageTests
{
    readonly ImageProcess ip = new ImageProcess();

    /// <summary>
    /// Reads one channel by copying width × height bytes from the image pointer, so it assumes byte
    /// images whose rows are packed without padding. channel must be 0 for a one-channel image and
    /// picks one of the three pointers of a colour image.
    /// </summary>
    internal static byte[] Plane(HObject image, int channel = 0)
    {
        HTuple type, w, h;
        var p = new HTuple[3];
        HOperatorSet.CountChannels(image, out HTuple n);
        if (n.I == 1) HOperatorSet.GetImagePointer1(image, out p[0], out type, out w, out h);
        else HOperatorSet.GetImagePointer3(image, out p[0], out p[1], out p[2], out type, out w, out h);
        var b = new byte[w * h];
        Marshal.Copy(p[channel].IP, b, 0, b.Length);
        return b;
    }

    static HObject Grey(byte[] pixels, int width)
    {
        // The height comes from the buffer length, so pixels.Length must be a multiple of width;
        // 81 bytes at width 9 give a 9 × 9 image.
        new ImageProcess().ByteToHImage(pixels, width, pixels.Length / width, out HObject image);
        return image;
    }

    [Fact]
    public void ByteToHImageHoldsTheBuffer()
    {
        byte[] buffer = { 1, 2, 3, 4, 5, 6 };
        // The HImage and the HObject overloads must both hold the same six bytes, row by row, 3
        // wide and 2 high.
        Assert.True(ip.ByteToHImage(buffer, 3, 2, out HImage image));
        Assert.Equal(buffer, Plane(image));
        Assert.True(ip.ByteToHImage(buffer, 3, 2, out HObject obj));
        Assert.Equal(buffer, Plane(obj));
    }

    [Fact]
    public void GetBitmapsGiveTheColoursAndSize()
    {
        const int w = 4, h = 2;   // rows of 12 bytes: no padding, so the very last byte counts
        var bmp = new Bitmap(w, h);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                bmp.SetPixel(x, y, Color.FromArgb(10 + x + 4 * y, 100 + x, 200 + y));
        ip.Bitmap2HObjectBpp24S(bmp, out HObject colour);
        int w2, h2, w3, h3, w4, h4;
        // All four colour getters must report the size through their out arguments and reproduce
        // every pixel's ARGB exactly.
        Bitmap[] colours = { ip.GetBitmap(colour), ip.GetBitmap2(colour, out w2, out h2), ip.GetBitmap(colour, out w3, out h3), ip.GetBitmap1(colour, out w4, out h4) };
        Assert.Equal(new[] { w, h, w, h, w, h }, new[] { w2, h2, w3, h3, w4, h4 });
        foreach (Bitmap b in colours)
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    Assert.Equal(bmp.GetPixel(x, y).ToArgb(), b.GetPixel(x, y).ToArgb());

        byte[] grey = { 0, 50, 100, 150, 200, 250, 7, 255 };
        // A one-channel image must become a bitmap whose red, green and blue all equal the grey
        // value; for example, byte 6 (value 7) lands at x 2, y 1.
        foreach (Bitmap b in new[] { ip.GetBitmap(Grey(grey, w), out w3, out h3), ip.GetBitmap1(Grey(grey, w), out w4, out h4) })
            for (int i = 0; i < grey.Length; i++)
                Assert.Equal(Color.FromArgb(grey[i], grey[i], grey[i]).ToArgb(), b.GetPixel(i % w, i / w).ToArgb());
        Assert.Equal(new[] { w, h, w, h }, new[] { w3, h3, w4, h4 });
    }

    [Fact]
    public void BothBitmapConversionsGiveTheSamePlanes()
    {
        var bmp = new Bitmap(5, 3);   // rows of 15 bytes, padded to 16
        var red = new byte[15];
        for (int i = 0; i < 15; i++)
        {
            red[i] = (byte)(i * 17);
            bmp.SetPixel(i % 5, i / 5, Color.FromArgb(red[i], 255 - i, i));
        }
        ip.Bitmap2HObjectBpp24(bmp, out HObject image);
        ip.Bitmap2HObjectBpp24S(bmp, out HObject split);
        // Plane 0 must hold the red values 0, 17, 34 and so on, and the split conversion must give
        // the same three planes in the same order, despite each row's padding byte.
        Assert.Equal(red, Plane(image, 0));
        for (int c = 0; c < 3; c++)
            Assert.Equal(Plane(split, c), Plane(image, c));
    }

    [Fact]
    public void CreatModelRegionFillsThePolygon()
    {
        // The first array gives columns 10 to 50 and the second gives rows 10 to 30, as the centre
        // shows: 41 × 21 = 861 pixels counting both edges, centre row 20, column 30.
        Assert.True(ip.CreatModelRegion(new double[] { 10, 50, 50, 10 }, new double[] { 10, 10, 30, 30 }, out HObject region));
        HOperatorSet.AreaCenter(region, out HTuple area, out HTuple row, out HTuple column);
        Assert.Equal(41 * 21, area.I);
        Assert.Equal(20, row.D, 6);
        Assert.Equal(30, column.D, 6);

        // Three x values against four y values make the method fail and leave region null.
        Assert.False(ip.CreatModelRegion(new double[] { 10, 50, 50 }, new double[] { 10, 10, 30, 30 }, out region));
        Assert.Null(region);
    }

    [Fact]
    public void WriteModelParamReadsBackWithItsRegion()
    {
        ip.CreatModelRegion(new double[] { 10, 50, 50, 10 }, new double[] { 10, 10, 30, 30 }, out HObject region);
        var param = new SerialModelParamOut { ModelName = "part", MatchScore = 70, CounterPointsX = new[] { 1.5, 2.5 } };
        param.ho_ModelRegions[0] = region;
        string path = Path.GetTempFileName();

        // The file is read back with BinaryFormatter as an ArrayList, and its element 0 must be
        // the parameter object.
        Assert.True(ip.WriteModelParam(path, new ArrayList { param }));

        SerialModelParamOut read;
        using (FileStream f = File.OpenRead(path))
            read = (SerialModelParamOut)((ArrayList)new BinaryFormatter().Deserialize(f))[0];
        File.Delete(path);
        Assert.Equal("part", read.ModelName);
        Assert.Equal(70, read.MatchScore);
        Assert.Equal(new[] { 1.5, 2.5 }, read.CounterPointsX);
        HOperatorSet.AreaCenter(read.ho_ModelRegions[0], out HTuple area, out HTuple row, out HTuple column);
        // The region survives the round trip: 861 pixels centred at row 20, column 30, as in the
        // test above.
        Assert.Equal(new[] { 861, 20, 30 }, new[] { area.I, row.I, column.I });
    }

    [Fact]
    public void ImagePreProcessFiltersByMode()
    {
        var dot = new byte[81];
        dot[40] = 90;   // one bright pixel in the middle of 9 x 9
        var block = new byte[81];
        foreach (int i in new[] { 30, 31, 32, 39, 40, 41, 48, 49, 50 }) block[i] = 90;   // 3 x 3 around it

        // Mode 1: a 3 x 3 mean spreads the dot over its neighbours; contrast alone emphasizes it.
        Assert.True(ip.ImagePreProcess(1, 3, 0, 0, 0, 0, Grey(dot, 9), out HObject mean));
        // The 3 × 3 mean divides the dot's 90 among nine pixels, giving 10 at each of the block's
        // positions and 0 elsewhere.
        Assert.Equal(block.Select(v => (byte)(v / 9)), Plane(mean));
        Assert.True(ip.ImagePreProcess(1, 0, 1, 0, 0, 0, Grey(dot, 9), out HObject emphasized));
        Assert.Equal(178, Plane(emphasized)[40]);   // round((90 - 90 / 49) * 1 + 90)
        // The neighbour gets 0 less a share of the dot's local mean, a negative value, which clips
        // to 0.
        Assert.Equal(0, Plane(emphasized)[41]);

        // Mode 2: erosion FillW 3 x FillH 1 keeps the block's middle column; Ambig 23 dilates 3 x 3 back.
        Assert.True(ip.ImagePreProcess(2, 0, 0, 3, 1, 0, Grey(block, 9), out HObject eroded));
        Assert.Equal(new byte[] { 0, 90, 0, 0, 90, 0, 0, 90, 0 }, new[] { 30, 31, 32, 39, 40, 41, 48, 49, 50 }.Select(i => Plane(eroded)[i]));
        Assert.True(ip.ImagePreProcess(2, 0, 0, 3, 3, 23, Grey(block, 9), out HObject opened));
        Assert.Equal(block, Plane(opened));

        // Mode 3: the mean, then the erosion.
        Assert.True(ip.ImagePreProcess(3, 3, 0, 3, 3, 0, Grey(dot, 9), out HObject both));
        // The mean gives 10 over the 3 × 3 block, and a 3 × 3 erosion keeps only the centre, whose
        // whole neighbourhood is 10, so its neighbour at 41 drops to 0.
        Assert.Equal(10, Plane(both)[40]);
        Assert.Equal(0, Plane(both)[41]);

        // Mode 0 still returns true but yields an empty object instead of an image.
        Assert.True(ip.ImagePreProcess(0, 3, 1, 3, 3, 0, Grey(dot, 9), out HObject none));
        HOperatorSet.CountObj(none, out HTuple count);
        Assert.Equal(0, count.I);
    }
}
