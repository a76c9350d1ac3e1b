/*
 * Converts images between HALCON objects, GDI+ bitmaps and raw byte buffers, builds filled regions
 * from polygon points, saves parameter lists, filters images, and locates parts with one or more
 * ShapeMatch feature models. All matching methods follow one path: a main feature is searched
 * first, and each of its results gives a 2D transform from the model pose to the found pose.
 * Further features are searched only in windows placed where that transform predicts them, and the
 * registered contour points are carried through a final transform into flat or per-result output
 * arrays. The methods set m_Image on the ShapeMatch instances passed in and read m_x, m_y, m_angle
 * and m_score after each search, so those instances hold per-call state and one set serves one
 * call at a time. Feature roles are fixed by array index, and some methods dispose the image they
 * were given.
 */
using HalconDotNet;
using ShapeMatchTool;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace RenveBex
{
    /// <summary>
    /// Has no instance fields, so one instance can serve many calls. Every result leaves through
    /// out or ref parameters, or through the ShapeMatch instances that the matching methods receive
    /// and change.
    /// </summary>
    public class ImageProcess
    {
        private static object logLock = new object();
        public ImageProcess() { }
        /// <summary>
        /// Wraps a single-channel 8-bit buffer as a HALCON image. IBytes must hold at least
        /// Width*Height bytes, row after row, with no padding between rows; a 640×480 image needs
        /// 307200 bytes. The method always returns true, so a failure inside GenImage1 reaches the
        /// caller as an exception, not as false.
        /// </summary>
        public bool ByteToHImage(byte[] IBytes, int Width, int Height, out HImage OutImage)
        {
            HImage img = new HImage();
            // Pinning stops the garbage collector from moving the array while HALCON reads it
            // through the raw address taken on the next line.
            GCHandle StrBytesPtr = GCHandle.Alloc(IBytes, GCHandleType.Pinned);
            IntPtr memImgHandle = StrBytesPtr.AddrOfPinnedObject();

            // The default-constructed wrapper is released first, and GenImage1 then fills the same
            // wrapper with the new image.
            img.Dispose();
            img.GenImage1("byte", Width, Height, memImgHandle);
            // The pin is released only after GenImage1 has returned, so HALCON has finished
            // reading the buffer by then.
            if (StrBytesPtr.IsAllocated == true)
                StrBytesPtr.Free();
            // The caller gets a new HImage built from img, and the local wrapper is disposed right
            // after.
            OutImage = new HImage(img);

            img.Dispose();
            return true;
        }


        /// <summary>
        /// Does the same conversion as the HImage overload but hands back a plain HObject. OutImage
        /// is first set to an empty object, so the out parameter is assigned before any HALCON
        /// call, and is then replaced by a copy of the generated image.
        /// </summary>
        public bool ByteToHImage(byte[] IBytes, int Width, int Height, out HObject OutImage)
        {
            HImage img = new HImage();
            HOperatorSet.GenEmptyObj(out OutImage);

            GCHandle StrBytesPtr = GCHandle.Alloc(IBytes, GCHandleType.Pinned);
            IntPtr memImgHandle = StrBytesPtr.AddrOfPinnedObject();

            img.Dispose();
            img.GenImage1("byte", Width, Height, memImgHandle);
            if (StrBytesPtr.IsAllocated == true)
                StrBytesPtr.Free();
            OutImage.Dispose();
            // CopyObj with start index 1 and count -1 takes every object in img, here the single
            // image, into OutImage. That lets img be disposed on the next line without touching
            // the result.
            HOperatorSet.CopyObj(img, out OutImage, 1, -1);
            img.Dispose();
            return true;
        }

        /// <summary>
        /// Converts a three-channel byte image into a 24-bit bitmap and returns null for a null
        /// input. There is no try block, so an image whose channel count GetImagePointer3 rejects
        /// makes the call throw to the caller.
        /// </summary>
        public System.Drawing.Bitmap GetBitmap(HObject H_image)
        {
            if (((H_image == null)))
                return null;
            IntPtr pRed = default(IntPtr);
            IntPtr pGre = default(IntPtr);
            IntPtr pBlue = default(IntPtr);
            string cType = "";
            int w;
            int h;
            // Get the Halcon Image parameters
            HTuple ptrR = null, ptrG = null, ptrB = null, type = null, width = null, height = null;
            // Returns the address of each colour plane together with the pixel type and the size.
            // For byte images each plane is w*h bytes, row after row, with no row padding.
            HOperatorSet.GetImagePointer3(H_image, out ptrR, out ptrG, out ptrB, out type, out width, out height);
            pRed = (IntPtr)ptrR;
            pGre = (IntPtr)ptrG;
            pBlue = (IntPtr)ptrB;
            cType = type.S;
            w = (int)width.D;
            h = (int)height.D;

            Bitmap ImageBitMap = new System.Drawing.Bitmap(w, h, PixelFormat.Format24bppRgb);
            // 重新定义图像大小新图像
            Rectangle rct = new System.Drawing.Rectangle(0, 0, w, h);
            // 锁定新建图像的内存段

            BitmapData ImageBmp = ImageBitMap.LockBits(rct, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // 算出尾部冗余字节数（计算新旧图像尾部冗余数）

            int padding = ImageBmp.Stride - w * 3;
            // 这里注意了格式化图像必须

            IntPtr Scan0 = ImageBmp.Scan0;
            // 将非托管内存的图像复制到新建的托管图像中。
            int len = ImageBmp.Stride * ImageBmp.Height;

            // rgbValues spans the whole locked buffer, stride times height, padding included,
            // while each plane array is exactly w*h. For w=10 a row holds 30 pixel bytes, but GDI+
            // rounds the stride up to a multiple of four, 32, so padding is 2.
            byte[] rgbValues = new byte[len];
            byte[] RValues = new byte[w * h];
            byte[] GValues = new byte[w * h];
            byte[] BValues = new byte[w * h];

            // Each copy reads exactly w*h bytes from a plane, so the image must be byte-typed and
            // w and h must match the plane the pointer came from.
            Marshal.Copy(pRed, RValues, 0, w * h);
            Marshal.Copy(pGre, GValues, 0, w * h);
            Marshal.Copy(pBlue, BValues, 0, w * h);
            int count = 0;
            int Index = 0;
            // count walks the stride-laid bitmap buffer while Index walks the packed planes, so
            // count moves three bytes per pixel plus the padding at each row end, and Index moves
            // one byte per pixel.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Format24bppRgb stores each pixel in memory as B, G, R.
                    rgbValues[count] = BValues[Index];
                    rgbValues[count + 1] = GValues[Index];
                    rgbValues[count + 2] = RValues[Index];
                    count += 3;
                    Index++;
                }
                // Skipping the padding keeps every row starting at a multiple of Stride. Without
                // it each row after the first would shift left by the padding amount and the
                // picture would shear.
                count += padding;
            }
            // A single copy writes the whole buffer, padding included, into the locked bitmap
            // memory, and UnlockBits then commits it.
            Marshal.Copy(rgbValues, 0, Scan0, rgbValues.Length);
            ImageBitMap.UnlockBits(ImageBmp);
            return ImageBitMap;
        }

        /// <summary>
        /// Does the same conversion as the one-argument GetBitmap and also reports the size. A null
        /// input returns null with both sizes zero.
        /// </summary>
        public System.Drawing.Bitmap GetBitmap2(HObject H_image, out int dWidth, out int dHeight)
        {
            if (((H_image == null)))
            {
                dWidth = 0;
                dHeight = 0;
                return null;

            }
            IntPtr pRed = default(IntPtr);
            IntPtr pGre = default(IntPtr);
            IntPtr pBlue = default(IntPtr);
            string cType = "";
            int w;
            int h;
            // Get the Halcon Image parameters
            HTuple ptrR = null, ptrG = null, ptrB = null, type = null, width = null, height = null;
            HOperatorSet.GetImagePointer3(H_image, out ptrR, out ptrG, out ptrB, out type, out width, out height);
            pRed = (IntPtr)ptrR;
            pGre = (IntPtr)ptrG;
            pBlue = (IntPtr)ptrB;
            cType = type.S;
            w = (int)width.D;
            h = (int)height.D;

            Bitmap ImageBitMap = new System.Drawing.Bitmap(w, h, PixelFormat.Format24bppRgb);
            // 重新定义图像大小新图像
            Rectangle rct = new System.Drawing.Rectangle(0, 0, w, h);
            // 锁定新建图像的内存段

            BitmapData ImageBmp = ImageBitMap.LockBits(rct, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // 算出尾部冗余字节数（计算新旧图像尾部冗余数）

            int padding = ImageBmp.Stride - w * 3;
            // 这里注意了格式化图像必须

            IntPtr Scan0 = ImageBmp.Scan0;
            // 将非托管内存的图像复制到新建的托管图像中。
            int len = ImageBmp.Stride * ImageBmp.Height;

            byte[] rgbValues = new byte[len];
            byte[] RValues = new byte[w * h];
            byte[] GValues = new byte[w * h];
            byte[] BValues = new byte[w * h];

            Marshal.Copy(pRed, RValues, 0, w * h);
            Marshal.Copy(pGre, GValues, 0, w * h);
            Marshal.Copy(pBlue, BValues, 0, w * h);
            int count = 0;
            int Index = 0;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    rgbValues[count] = BValues[Index];
                    rgbValues[count + 1] = GValues[Index];
                    rgbValues[count + 2] = RValues[Index];
                    count += 3;
                    Index++;
                }
                count += padding;
            }
            Marshal.Copy(rgbValues, 0, Scan0, rgbValues.Length);
            ImageBitMap.UnlockBits(ImageBmp);
            // The reported size is read from the HALCON tuples as integers.
            dWidth = width.I;
            dHeight = height.I;

            return ImageBitMap;
        }
        /// <summary>
        /// Copies straight from HALCON plane memory through pointers. Three channels give a 24-bit
        /// RGB bitmap; any other channel count takes the single-plane path and gives an 8-bit
        /// indexed grayscale bitmap. Any exception shows a message box and returns null with both
        /// sizes zero.
        /// </summary>
        public Bitmap GetBitmap(HObject H_image, out int dWidth, out int dHeight)
        {
            try
            {
                Bitmap rgbBmp;
                // The HTuple is compared directly with the integer 3, and that choice decides
                // which pointer call and bitmap format are used.
                HOperatorSet.CountChannels(H_image, out HTuple channels);
                if (channels == 3)
                {
                    HOperatorSet.GetImagePointer3(H_image, out HTuple ptrR, out HTuple ptrG, out HTuple ptrB, out HTuple cType, out HTuple w, out HTuple h);
                    // The width and height tuples convert to int where the Bitmap and Rectangle
                    // constructors need integers.
                    rgbBmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                    Rectangle rect = new Rectangle(0, 0, w, h);
                    BitmapData bmpData = rgbBmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    //设置数据块偏移量
                    int padding = bmpData.Stride - w * 3;
                    //注意此处，必须格式化图像
                    unsafe
                    {
                        //设置指针，遍历转换大图像数据
                        byte* srcScan0 = (byte*)bmpData.Scan0;
                        // The HALCON plane addresses are used as raw byte pointers. No bounds
                        // are checked, so w and h must match the image the pointers come from.
                        byte* ptrRed = (byte*)ptrR.IP;
                        byte* ptrGreen = (byte*)ptrG.IP;
                        byte* ptrBlue = (byte*)ptrB.IP;
                        int currWidth = w;
                        int currHeight = h;
                        int rgbCount = 0;
                        int hIndex = 0;
                        for (int y = 0; y < currHeight; y++)
                        {
                            for (int x = 0; x < currWidth; x++)
                            {
                                // Bytes are written blue, green, red, because that is the order
                                // Format24bppRgb keeps in memory, while the three HALCON planes
                                // are read at the same pixel index.
                                srcScan0[rgbCount] = ptrBlue[hIndex];
                                srcScan0[rgbCount + 1] = ptrGreen[hIndex];
                                srcScan0[rgbCount + 2] = ptrRed[hIndex];
                                rgbCount = rgbCount + 3;
                                hIndex = hIndex + 1;
                            }
                            // Only rgbCount jumps over the row padding; the padding bytes in the
                            // bitmap are left untouched.
                            rgbCount = rgbCount + padding;
                        }
                    }
                    rgbBmp.UnlockBits(bmpData);
                    dWidth = w;
                    dHeight = h;
                    return rgbBmp;
                }
                else
                {
                    // A single plane address is read here, and the bitmap gets exactly one byte
                    // per pixel.
                    HOperatorSet.GetImagePointer1(H_image, out HTuple ptr, out HTuple type, out HTuple w, out HTuple h);
                    rgbBmp = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
                    Rectangle rect = new Rectangle(0, 0, w, h);
                    BitmapData bmpData = rgbBmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                    // An 8-bit row holds w bytes, so the padding is Stride minus w. For w=10 the
                    // stride is 12 and 2 bytes are skipped after each row.
                    int padding = bmpData.Stride - w;
                    // Bitmap.Palette hands out a copy, so the gray entries are filled on that copy
                    // and assigned back below. Without the assignment the bitmap would keep its
                    // default palette, and byte values would show as unrelated colours.
                    ColorPalette plt = rgbBmp.Palette;
                    for (int i = 0; i < 256; i++)
                    {
                        // Entry i maps index i to gray (i, i, i) at full alpha, so each stored
                        // byte shows as that gray level.
                        plt.Entries[i] = Color.FromArgb(255, i, i, i);
                    }
                    rgbBmp.Palette = plt;
                    unsafe
                    {
                        byte* scan0 = (byte*)bmpData.Scan0;
                        byte* ptrHimg = (byte*)ptr.IP;
                        int currWidth = w;
                        int currHeight = h;
                        int rgbCount = 0;
                        int hIndex = 0;
                        for (int y = 0; y < currHeight; y++)
                        {
                            for (int x = 0; x < currWidth; x++)
                            {
                                // The reads through ptrHimg are not bounds-checked, so w and h
                                // must describe the plane that ptr points to.
                                scan0[rgbCount] = ptrHimg[hIndex];
                                rgbCount = rgbCount + 1;
                                hIndex = hIndex + 1;
                            }
                            rgbCount = rgbCount + padding;
                        }
                    }
                    rgbBmp.UnlockBits(bmpData);
                    dWidth = w;
                    dHeight = h;
                    return rgbBmp;
                }
            }
            catch (Exception e)
            {
                // Every conversion error ends here: a message box shows the error text and the
                // caller receives null with a 0×0 size.
                dWidth = 0;
                dHeight = 0;
                System.Windows.Forms.MessageBox.Show(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Does the same job as the channel-aware GetBitmap. The three-channel branch copies each
        /// plane through managed arrays with Marshal.Copy rather than reading pointers, and the
        /// single-channel branch uses the same pointer loop.
        /// </summary>
        public Bitmap GetBitmap1(HObject H_image, out int dWidth, out int dHeight)
        {
            try
            {
                Bitmap rgbBmp;
                HOperatorSet.CountChannels(H_image, out HTuple channels);
                if (channels == 3)
                {
                    string cType = "";
                    int w;
                    int h;
                    // Get the Halcon Image parameters
                    HTuple ptrR = null, ptrG = null, ptrB = null, type = null, width = null, height = null;
                    HOperatorSet.GetImagePointer3(H_image, out ptrR, out ptrG, out ptrB, out type, out width, out height);
                    cType = type.S;
                    w = (int)width.D;
                    h = (int)height.D;

                    Bitmap ImageBitMap = new System.Drawing.Bitmap(w, h, PixelFormat.Format24bppRgb);
                    // 重新定义图像大小新图像
                    Rectangle rct = new System.Drawing.Rectangle(0, 0, w, h);
                    // 锁定新建图像的内存段

                    BitmapData ImageBmp = ImageBitMap.LockBits(rct, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    // 算出尾部冗余字节数（计算新旧图像尾部冗余数）

                    int padding = ImageBmp.Stride - w * 3;
                    // 这里注意了格式化图像必须

                    IntPtr Scan0 = ImageBmp.Scan0;
                    // 将非托管内存的图像复制到新建的托管图像中。
                    int len = ImageBmp.Stride * ImageBmp.Height;

                    byte[] rgbValues = new byte[len];
                    byte[] RValues = new byte[w * h];
                    byte[] GValues = new byte[w * h];
                    byte[] BValues = new byte[w * h];

                    // The plane addresses are read from the tuples as IntPtr and w*h bytes are
                    // taken from each.
                    Marshal.Copy(ptrR.IP, RValues, 0, w * h);
                    Marshal.Copy(ptrG.IP, GValues, 0, w * h);
                    Marshal.Copy(ptrB.IP, BValues, 0, w * h);
                    int count = 0;
                    int Index = 0;
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            rgbValues[count] = BValues[Index];
                            rgbValues[count + 1] = GValues[Index];
                            rgbValues[count + 2] = RValues[Index];
                            count += 3;
                            Index++;
                        }
                        count += padding;
                    }
                    Marshal.Copy(rgbValues, 0, Scan0, rgbValues.Length);
                    ImageBitMap.UnlockBits(ImageBmp);
                    dWidth = width.I;
                    dHeight = height.I;

                    return ImageBitMap;
                }
                else
                {
                    // Get the Halcon Image parameters
                    HTuple ptr, type, width, height;
                    HOperatorSet.GetImagePointer1(H_image, out ptr, out type, out width, out height);

                    // The width and height tuples convert to int here and in the loop bounds
                    // below.
                    rgbBmp = new System.Drawing.Bitmap(width, height, PixelFormat.Format8bppIndexed);
                    // 重新定义图像大小新图像
                    Rectangle rct = new System.Drawing.Rectangle(0, 0, width, height);
                    //        ' 锁定新建图像的内存段

                    BitmapData ImageBmp = rgbBmp.LockBits(rct, ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                    //// 算出尾部冗余字节数（计算新旧图像尾部冗余数）

                    int padding = ImageBmp.Stride - width;
                    // The palette is edited on a copy and assigned back, for the same reason as in
                    // the channel-aware GetBitmap.
                    System.Drawing.Imaging.ColorPalette plt = rgbBmp.Palette;
                    for (int i = 0; i < 256; i++)
                    {
                        plt.Entries[i] = Color.FromArgb(255, i, i, i);
                    }
                    rgbBmp.Palette = plt;

                    unsafe
                    {
                        //设置指针，遍历转换大图像数据
                        byte* scan0 = (byte*)ImageBmp.Scan0;
                        byte* ptrHimg = (byte*)ptr.IP;
                        int currWidth = width;
                        int currHeight = height;
                        int rgbCount = 0;
                        int hIndex = 0;
                        for (int y = 0; y < currHeight; y++)
                        {
                            for (int x = 0; x < currWidth; x++)
                            {
                                scan0[rgbCount] = ptrHimg[hIndex];
                                rgbCount = rgbCount + 1;
                                hIndex = hIndex + 1;
                            }
                            rgbCount = rgbCount + padding;
                        }
                    }
                    rgbBmp.UnlockBits(ImageBmp);
                    dWidth = width;
                    dHeight = height;

                    return rgbBmp;
                }
            }
            catch (Exception e)
            {
                dWidth = 0;
                dHeight = 0;
                System.Windows.Forms.MessageBox.Show(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds a three-channel HALCON image from a bitmap by reading its locked memory as
        /// interleaved bytes. Locking with Format24bppRgb presents 24-bit data even when the bitmap
        /// holds another format, which GDI+ converts while locking. Any exception sets image to
        /// null.
        /// </summary>
        public void Bitmap2HObjectBpp24(Bitmap bmp, out HObject image)
        {
            try
            {
                Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                // The "bgr" order matches the GDI+ byte order, so the red byte of each pixel goes
                // to the first HALCON channel.
                HOperatorSet.GenImageInterleaved(out image, bmpData.Scan0, "bgr", bmp.Width, bmp.Height, 0, "byte",
                    0, 0, 0, 0, -1, 0);
                // The bitmap is unlocked only after GenImageInterleaved has read the pixels.
                bmp.UnlockBits(bmpData);
            }
            catch (Exception)
            {
                image = null;
            }
        }
        /// <summary>
        /// Gives the same result as Bitmap2HObjectBpp24, but splits the pixels into three packed
        /// planes in managed code and builds the image with GenImage3.
        /// </summary>
        public unsafe void Bitmap2HObjectBpp24S(System.Drawing.Bitmap bmp, out HObject image)
        {
            try
            {

                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
                System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);


                int width = bmp.Width;
                int height = bmp.Height;


                HTuple hv_Width = bmp.Width, hv_Height = bmp.Height;           // 图像宽高
                int stride = bmpData.Stride ;                // 每行字节数
                // Each stride row is rounded up to a multiple of four bytes. For width 10, 30
                // pixel bytes sit in a 32-byte row, so padding is 2.
                int padding = stride - (width * 3);
                // The raw pointer reads the locked bitmap memory and stays usable only until
                // UnlockBits at the end.
                byte* scan0 = (byte*)bmpData.Scan0;

                // 分通道数据
                byte[] rBytes = new byte[width * height];
                byte[] gBytes = new byte[width * height];
                byte[] bBytes = new byte[width * height];
                int index = 0;
                int pixelIndex = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The first byte of each pixel is blue, the second green and the third
                        // red, so each one is routed to its own plane.
                        bBytes[pixelIndex] = scan0[index];
                        gBytes[pixelIndex] = scan0[index + 1];
                        rBytes[pixelIndex] = scan0[index + 2];
                        index += 3;
                        pixelIndex++;
                    }
                    // The padding jump puts index at the start of the next stride row, while
                    // pixelIndex keeps counting without gaps.
                    index += padding;
                }

                // Each unmanaged block holds width*height bytes. GenImage3 takes plain addresses,
                // so the managed arrays are first copied into these blocks.
                IntPtr ptrR = Marshal.AllocHGlobal(rBytes.Length);
                IntPtr ptrG = Marshal.AllocHGlobal(gBytes.Length);
                IntPtr ptrB = Marshal.AllocHGlobal(bBytes.Length);
       
                Marshal.Copy(rBytes, 0, ptrR, rBytes.Length);
                Marshal.Copy(gBytes, 0, ptrG, gBytes.Length);
                Marshal.Copy(bBytes, 0, ptrB, bBytes.Length);

                // The three temporary blocks are released right after GenImage3 has returned.
                HOperatorSet.GenImage3(out image, "byte", hv_Width, hv_Height, ptrR, ptrG, ptrB);

                // 释放临时内存
                Marshal.FreeHGlobal(ptrR);
                Marshal.FreeHGlobal(ptrG);
                Marshal.FreeHGlobal(ptrB);
                // The bitmap is unlocked last, after every read through scan0 has finished.
                bmp.UnlockBits(bmpData);
            }
            catch (Exception)
            {
                image = null;
            }
        }
        /// <summary>
        /// 创建轮廓区域
        /// </summary>
        public bool CreatModelRegion(double[] X, double[] Y, out HObject ModelRegion)
        {
            // X holds column coordinates and Y row coordinates, in arrays of equal length.
            // GenContourPolygonXld takes rows first, which is why Y is passed before X.
            try
            {
                HObject tempXLD_ModelRegion, tempXLD_ModelRegions, tempXLD_ModelRegion_;
                HOperatorSet.GenEmptyObj(out tempXLD_ModelRegion);
                HOperatorSet.GenEmptyObj(out tempXLD_ModelRegions);
                HOperatorSet.GenEmptyObj(out tempXLD_ModelRegion_);

                tempXLD_ModelRegion.Dispose();
                HOperatorSet.GenContourPolygonXld(out tempXLD_ModelRegion, Y, X);

                tempXLD_ModelRegions.Dispose();
                // Closing joins the last point back to the first, so an open polyline still
                // encloses an area.
                HOperatorSet.CloseContoursXld(tempXLD_ModelRegion, out tempXLD_ModelRegions);

                tempXLD_ModelRegion_.Dispose();
                // "filled" makes the region cover the whole inside of the contour, not only its
                // outline pixels.
                HOperatorSet.GenRegionContourXld(tempXLD_ModelRegions, out tempXLD_ModelRegion_, "filled");
                // The filled region goes to the caller, and only the two intermediate contours are
                // disposed. Any HALCON error returns false with a null region.
                ModelRegion = tempXLD_ModelRegion_;
                tempXLD_ModelRegion.Dispose();
                tempXLD_ModelRegions.Dispose();
                return true;
            }
            catch
            {
                ModelRegion = null;
                return false;
            }
        }
        /// <summary>
        /// Writes the whole ArrayList with BinaryFormatter to RootPath. FileMode.Create replaces
        /// any existing file. Every element must be serializable, or Serialize throws, a message
        /// box shows the error, and the method returns false.
        /// </summary>
        public bool WriteModelParam(string RootPath, ArrayList ModelParamArray)
        {
            try
            {
                // The using block closes the stream even when serialization throws.
                using (FileStream MyFileStream = new FileStream(RootPath, FileMode.Create, FileAccess.Write))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter MyBinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    MyBinaryFormatter.Serialize(MyFileStream, ModelParamArray);
                    MyFileStream.Flush();
                    MyFileStream.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Filters Oldho_Image by mode: 1 smooths and raises contrast, 2 applies gray erosion and
        /// an optional dilation, and 3 does mode 1 then mode 2. Any other mode returns true and
        /// leaves Newho_Image as the empty object created first, not a copy of the input. On an
        /// exception a message box shows, Newho_Image becomes null, and false is returned.
        /// </summary>
        public bool ImagePreProcess(int ImageProMode, double SmoothFactor, double ContrastFactor, int FillW, int FillH, int Ambig, HObject Oldho_Image, out HObject Newho_Image)
        {
            // Created at the start so that every mode, unknown ones included, assigns the out
            // parameter before returning.
            HOperatorSet.GenEmptyObj(out Newho_Image);
            if (ImageProMode == 1)
            {
                HObject ho_ImageMean, ho_ImageEmphasize;
                HOperatorSet.GenEmptyObj(out ho_ImageMean);
                HOperatorSet.GenEmptyObj(out ho_ImageEmphasize);
                try
                {
                    // With both factors at zero the input is copied unchanged rather than passed
                    // through filters that would do nothing.
                    if ((ContrastFactor == 0) && (SmoothFactor == 0))
                    {
                        Newho_Image.Dispose();
                        Newho_Image = Oldho_Image.CopyObj(1, -1);
                    }
                    else
                    {
                        if (SmoothFactor == 0)
                        {
                            ho_ImageMean.Dispose();
                            ho_ImageMean = Oldho_Image.CopyObj(1, -1);
                        }
                        else
                        {
                            ho_ImageMean.Dispose();
                            // A mean filter with a square mask SmoothFactor pixels on a side; for
                            // 5, each output pixel is the average of its 5×5 neighbourhood.
                            HOperatorSet.MeanImage(Oldho_Image, out ho_ImageMean, SmoothFactor, SmoothFactor);
                        }

                        if (ContrastFactor == 0)
                        {
                            ho_ImageEmphasize.Dispose();
                            ho_ImageEmphasize = ho_ImageMean.CopyObj(1, -1);
                        }
                        else {
                            ho_ImageEmphasize.Dispose();
                            // Emphasize uses a fixed 7×7 mask with ContrastFactor as its strength.
                            // Each pixel's distance from its local mean is scaled by the factor
                            // and added back, so a larger factor makes edges stand out more.
                            HOperatorSet.Emphasize(ho_ImageMean, out ho_ImageEmphasize, 7, 7, ContrastFactor);
                        }
                        Newho_Image.Dispose();
                        // The result is copied out so both intermediate images can be disposed
                        // below without affecting Newho_Image.
                        Newho_Image = ho_ImageEmphasize.CopyObj(1, -1);
                    }
                    ho_ImageMean.Dispose();
                    ho_ImageEmphasize.Dispose();
                    // Forces a collection and waits for finalizers, so HALCON objects that are no
                    // longer referenced are released before the method returns.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    ho_ImageMean.Dispose();
                    ho_ImageEmphasize.Dispose();
                    Newho_Image = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    return false;
                }
            }

            else if (ImageProMode == 2)
            {
                // Local iconic variables 
                HObject ho_ImageMin, ho_ImageMax;
                HOperatorSet.GenEmptyObj(out ho_ImageMin);
                HOperatorSet.GenEmptyObj(out ho_ImageMax);
                // Initialize local and output iconic variables 
                try
                {

                    ho_ImageMin.Dispose();
                    // Gray erosion takes the minimum over a rectangle FillH high and FillW wide,
                    // which removes bright details smaller than the mask. HALCON takes the height
                    // before the width, which is why FillH is passed first.
                    HOperatorSet.GrayErosionShape(Oldho_Image, out ho_ImageMin, FillH, FillW, "rectangle");
                    // An Ambig of zero or below skips the dilation and returns the eroded image
                    // unchanged.
                    if (Ambig > 0)
                    {
                        // Ambig*9 is integer arithmetic done before the division by 100.0. Ambig
                        // 50 gives 450/100.0 + 1 = 5.5 and Ambig 100 gives 10, so the square
                        // dilation mask grows with Ambig from just over one pixel.
                        double iSim = Ambig * 9 / 100.0 + 1;
                        ho_ImageMax.Dispose();
                        // Gray dilation takes the maximum over that square and widens bright areas
                        // again. Its size depends on Ambig, not on the erosion mask, so the two
                        // steps need not cancel out.
                        HOperatorSet.GrayDilationShape(ho_ImageMin, out ho_ImageMax, iSim, iSim, "rectangle");
                        Newho_Image.Dispose();
                        Newho_Image = ho_ImageMax.CopyObj(1, -1);
                    }
                    else
                    {
                        Newho_Image.Dispose();
                        Newho_Image = ho_ImageMin.CopyObj(1, -1);
                    }
                    ho_ImageMin.Dispose();
                    ho_ImageMax.Dispose();
                    GC.Collect();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    ho_ImageMax.Dispose();
                    ho_ImageMin.Dispose();
                    Newho_Image = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    return false;
                }
            }
            else if (ImageProMode == 3)
            {
                HObject ho_ImageMean, ho_ImageEmphasize;
                HObject ho_ImageMin, ho_ImageMax;
                HOperatorSet.GenEmptyObj(out ho_ImageMean);
                HOperatorSet.GenEmptyObj(out ho_ImageEmphasize);
                HOperatorSet.GenEmptyObj(out ho_ImageMin);
                HOperatorSet.GenEmptyObj(out ho_ImageMax);
                try
                {
                    // Runs the same smoothing and contrast steps as mode 1 but leaves the result
                    // in ho_ImageEmphasize, which then feeds the mode 2 morphology below.
                    if ((ContrastFactor == 0) && (SmoothFactor == 0))
                    {
                        ho_ImageEmphasize.Dispose();
                        ho_ImageEmphasize = Oldho_Image.CopyObj(1, -1);
                    }
                    else
                    {
                        if (SmoothFactor == 0)
                        {
                            ho_ImageMean.Dispose();
                            ho_ImageMean = Oldho_Image.CopyObj(1, -1);
                        }
                        else
                        {
                            ho_ImageMean.Dispose();
                            HOperatorSet.MeanImage(Oldho_Image, out ho_ImageMean, SmoothFactor, SmoothFactor);
                        }

                        if (ContrastFactor == 0)
                        {
                            ho_ImageEmphasize.Dispose();
                            ho_ImageEmphasize = ho_ImageMean.CopyObj(1, -1);
                        }
                        else {
                            ho_ImageEmphasize.Dispose();
                            HOperatorSet.Emphasize(ho_ImageMean, out ho_ImageEmphasize, 7, 7, ContrastFactor);
                        }
                    }

                    ho_ImageMin.Dispose();
                    // In this mode the erosion reads the contrast-enhanced image, not the raw
                    // input.
                    HOperatorSet.GrayErosionShape(ho_ImageEmphasize, out ho_ImageMin, FillH, FillW, "rectangle");
                    if (Ambig > 0)
                    {
                        double iSim = Ambig * 9 / 100.0 + 1;
                        ho_ImageMax.Dispose();
                        HOperatorSet.GrayDilationShape(ho_ImageMin, out ho_ImageMax, iSim, iSim, "rectangle");
                        Newho_Image.Dispose();
                        Newho_Image = ho_ImageMax.CopyObj(1, -1);
                    }
                    else
                    {
                        Newho_Image.Dispose();
                        Newho_Image = ho_ImageMin.CopyObj(1, -1);
                    }
                    ho_ImageMin.Dispose();
                    ho_ImageMax.Dispose();
                    ho_ImageMean.Dispose();
                    ho_ImageEmphasize.Dispose();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    ho_ImageMin.Dispose();
                    ho_ImageMax.Dispose();
                    ho_ImageMean.Dispose();
                    ho_ImageEmphasize.Dispose();
                    Newho_Image = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    return false;
                }
            }
            else
                return true;
        }


        /// <summary>
        /// Measures a position and an angle from dark blobs inside a rotated rectangle centred at
        /// row OldY, column OldX, with angle OldT and half lengths Len1 and Len2. At least four
        /// blobs must pass the filters; with fewer, indexing the sorted tuples throws, and the
        /// catch returns false with every output zero.
        /// </summary>
        private bool GetModelXYT(HObject H_Image, double OldX, double OldY, double OldT, double Len1, double Len2,
            out double NewX, out double NewY, out double NewT, int cont)
        {
            // Local iconic variables 
            HObject ho_Rectangle_SB, ho_ImageReduced, ho_Region;
            HObject ho_ConnectedRegions, ho_SelectedRegions;
            // Local control variables 
            HTuple hv_Area = null, hv_Row = null, hv_Column = null;
            HTuple hv_Indices = null, hv_Column2 = null, hv_Row2 = null;
            HTuple hv_Index = null, hv_MeanRow2 = null, hv_MeanColumn2 = null;
            HTuple hv_MeanRow1 = null, hv_MeanColumn1 = null;
            HTuple hv_AngleX2X1 = null, hv_AngleY2Y1 = null;
            HTuple hv_Angle = null, hv_MeanC = null, hv_MeanR = null;
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Rectangle_SB);
            HOperatorSet.GenEmptyObj(out ho_ImageReduced);
            HOperatorSet.GenEmptyObj(out ho_Region);
            HOperatorSet.GenEmptyObj(out ho_ConnectedRegions);
            HOperatorSet.GenEmptyObj(out ho_SelectedRegions);
            try
            {
                ho_Rectangle_SB.Dispose();
                // With clip_region off, regions that reach past the image border are kept whole
                // instead of cut at it. This is a global HALCON setting and stays in effect after
                // the method returns.
                HOperatorSet.SetSystem("clip_region", "false");
                HOperatorSet.GenRectangle2(out ho_Rectangle_SB, OldY, OldX, OldT, Len1, Len2);
                ho_ImageReduced.Dispose();
                HOperatorSet.ReduceDomain(H_Image, ho_Rectangle_SB, out ho_ImageReduced);
                ho_Region.Dispose();
                // Only gray values from 0 to 100 are kept, so the candidate region is made of dark
                // pixels.
                HOperatorSet.Threshold(ho_ImageReduced, out ho_Region, 0, 100);
                ho_ConnectedRegions.Dispose();
                HOperatorSet.Connection(ho_Region, out ho_ConnectedRegions);
                ho_SelectedRegions.Dispose();
                // Blobs must have an area between 200 and 1300 pixels, then a width of 10 to 50
                // and a height of 10 to 60; "and" requires both size limits.
                HOperatorSet.SelectShape(ho_ConnectedRegions, out ho_SelectedRegions, "area",
                    "and", 200, 1300);
                HOperatorSet.SelectShape(ho_SelectedRegions, out ho_SelectedRegions, ((new HTuple("width")).TupleConcat(
                    "height")), "and", ((new HTuple(10)).TupleConcat(10)), ((new HTuple(50)).TupleConcat(
                    60)));
                HOperatorSet.AreaCenter(ho_SelectedRegions, out hv_Area, out hv_Row, out hv_Column);
                // TupleSortIndex returns the indices that order the areas from smallest to
                // largest. The loop uses them to rebuild the row and column tuples in that order.
                HOperatorSet.TupleSortIndex(hv_Area, out hv_Indices);
                hv_Column2 = new HTuple();
                hv_Row2 = new HTuple();
                for (hv_Index = 0; (int)hv_Index <= (int)((new HTuple(hv_Area.TupleLength())) - 1); hv_Index = (int)hv_Index + 1)
                {
                    if (hv_Column2 == null)
                        hv_Column2 = new HTuple();
                    hv_Column2[hv_Index] = hv_Column.TupleSelect(hv_Indices.TupleSelect(hv_Index));
                    if (hv_Row2 == null)
                        hv_Row2 = new HTuple();
                    hv_Row2[hv_Index] = hv_Row.TupleSelect(hv_Indices.TupleSelect(hv_Index));
                }
                // The two smallest blobs are averaged into one point and the third and fourth into
                // another. Blobs at columns 100 and 120 give a first point at column 110.
                hv_MeanRow2 = (hv_Row2[0] + hv_Row2[1]) / 2;
                hv_MeanColumn2 = (hv_Column2[0] + hv_Column2[1]) / 2;
                hv_MeanRow1 = (hv_Row2[2] + hv_Row2[3]) / 2;
                hv_MeanColumn1 = (hv_Column2[2] + hv_Column2[3]) / 2;
                // AngleLx gives the angle, against the horizontal axis, of the line from the
                // third/fourth midpoint to the first/second midpoint, and that angle becomes NewT.
                HOperatorSet.AngleLx(hv_MeanRow1, hv_MeanColumn1, hv_MeanRow2, hv_MeanColumn2,
                    out hv_AngleX2X1);
                HOperatorSet.AngleLx(hv_Row2.TupleSelect(2), hv_Column2.TupleSelect(2), hv_Row2.TupleSelect(
                    3), hv_Column2.TupleSelect(3), out hv_AngleY2Y1);
                hv_Angle = hv_AngleX2X1;
                // The position is the mean of all kept blob centres, not only of the four used for
                // the angle.
                HOperatorSet.TupleMean(hv_Row2, out hv_MeanR);
                HOperatorSet.TupleMean(hv_Column2, out hv_MeanC);
                ho_Rectangle_SB.Dispose();
                ho_ImageReduced.Dispose();
                ho_Region.Dispose();
                ho_ConnectedRegions.Dispose();
                ho_SelectedRegions.Dispose();
                // The HTuple results convert to double for the out parameters.
                NewX = hv_MeanC;
                NewY = hv_MeanR;
                NewT = hv_Angle;
                GC.Collect();
                return true;
            }
            catch (Exception)
            {

                ho_Rectangle_SB.Dispose();
                ho_ImageReduced.Dispose();
                ho_Region.Dispose();
                ho_ConnectedRegions.Dispose();
                ho_SelectedRegions.Dispose();
                NewX = 0;
                NewY = 0;
                NewT = 0;
                return false;
            }
        }

        /// <summary>
        /// 自动工程定位算法（序列化）
        /// </summary>
        public bool GeneralModelMatch(SerialModelParamIn MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage, int ModelIndex,
            out int MatchResNums, out double[] AllCountersPX, out double[] AllCountersPY, out System.Collections.ArrayList MatchScores)
        {
            // The 50-slot arrays are placeholders. The first accepted result resizes them to
            // exactly one contour's length, and each later one appends another contour. If every
            // result is rejected, the caller still receives the 50 zeros.
            AllCountersPX = new double[50];
            AllCountersPY = new double[50];
            // k1 is the write offset into the flat contour arrays and always equals their length
            // after an append.
            int k1 = 0;
            MatchScores = new System.Collections.ArrayList();

            bool Go = false;
            // The score arrives in percent and becomes a fraction, so 70 becomes 0.7. The angle
            // arrives in degrees and becomes radians, so 10 becomes about 0.1745.
            double MatchScore = MyModelParam.MatchScore / 100.0;
            double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
            double MatchGreediness = MyModelParam.Greediness;
            //通过定位后的坐标修正模板，将偏移信息传递给特征匹配框对应的坐标信息中
            HTuple hv_Mat2D_Tran = new HTuple();      //描述模板的中心位置
            HTuple hv_MatchCenterX = new HTuple();	//匹配中心X坐标
            HTuple hv_MatchCenterY = new HTuple();	//匹配中心Y坐标

            int MatchNum = 0;

            try
            {
                Logger.Instance.WriteLog("ImageProcess：---进入普通匹配------", Logger.LogType.Info);
                // The main feature's previous image is released before MatchImage becomes its
                // search image.
                MyShapeMatchsAll[0].m_Image.Dispose();                                //清空主特征的图像源
                MyShapeMatchsAll[0].m_Image = MatchImage;              //设置主特征的图像源
                bool MatchSuc = false;
                // The search call depends on M_IsMatchRegion, the column count, route matching
                // with ModelIndex, and MatchType. MatchType 1 runs the shape model and 2 the NCC
                // model; any other value leaves MatchSuc false, which takes the failure path.
                if (MyModelParam.M_IsMatchRegion == true)
                {
                    // Column counts 1 and 2 use the All variant of the search, and any other count
                    // uses the plain variant.
                    if (MyModelParam.M_nColumnNum == 1 || MyModelParam.M_nColumnNum == 2)            //单搜索框 or 多搜索框——搜索框排成一列
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                    else       //多搜索框——搜索框排成多行
                    {

                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                else
                {
                    //无搜索框、单搜索框
                    if (MyModelParam.M_IsRouteMatch == true && ModelIndex != 0)
                    {
                        // This branch runs only with route matching on and a nonzero ModelIndex. A
                        // ModelIndex of 0 falls through to the full-image search.
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                    else
                    {
                        Logger.Instance.WriteLog("ImageProcess：---不采用搜索方式匹配，直接全图匹配------", Logger.LogType.Info);
                        //进行全图匹配
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                // A successful search is read back from the main ShapeMatch instance; a failed one
                // returns false with null arrays.
                if (MatchSuc == true)
                {
                    Logger.Instance.WriteLog("ImageProcess：---模板匹配成功,进行仿射变换------", Logger.LogType.Info);
                    // The result count is the length of m_x. m_y, m_angle and m_score are read at
                    // the same indexes, so they must be at least as long.
                    int MatchResNum = MyShapeMatchsAll[0].m_x.GetLength(0);
                    Logger.Instance.WriteLog($"ImageProcess：---主特征匹配结果个数：{MatchResNum}------", Logger.LogType.Info);
                    double[] matchRes_X = new double[MatchResNum];
                    double[] matchRes_Y = new double[MatchResNum];
                    double[] matchRes_Theta = new double[MatchResNum];
                    for (int i = 0; i < MatchResNum; i++)
                    {
                        // Go is set just before it is tested, so every result enters the block
                        // below. Only the second-position check can drop a result.
                        Go = true;

                        matchRes_X[i] = MyShapeMatchsAll[0].m_x[i];
                        matchRes_Y[i] = MyShapeMatchsAll[0].m_y[i];
                        matchRes_Theta[i] = MyShapeMatchsAll[0].m_angle[i];
                        ArrayList arr01 = new ArrayList();
                        arr01.Add(MyShapeMatchsAll[0].m_score[i]);
                        if (Go == true)
                        {
                            MatchNum++;                      //匹配到的个数自增
                            // arr01 holds just this one score, so sorting and taking the first
                            // entry returns it as is. The score is stored truncated to an int.
                            arr01.Sort();
                            double tempScore = (double)arr01[0];
                            MatchScores.Add((int)tempScore);
                            arr01.Clear();
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                            // The transform first turns the model by the angle difference about
                            // the model centre, then moves that centre to the found position. In
                            // the other order the rotation would turn the points about the old
                            // model centre and misplace them.
                            HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                                MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2D_Tran);
                            // Example: model centre (100, 200), found at (150, 260), no change in
                            // angle. Every contour point shifts by (50, 60), so (110, 210) lands
                            // at (160, 270).
                            HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                out hv_Mat2D_Tran);

                            // CounterPointsX and CounterPointsY hold the registered contour, and
                            // they come out as found-image coordinates for this result.
                            HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyModelParam.CounterPointsX, MyModelParam.CounterPointsY, out hv_MatchCenterX, out hv_MatchCenterY);
                            // With the second-position check on, the contour is moved onto a
                            // thresholded blob near it. A result with no fitting blob is dropped:
                            // the count and the score just added are rolled back, and nothing is
                            // appended.
                            if (MyModelParam.IsChekSecondPos == 1)
                            {
                                if (SecondMatch(MyShapeMatchsAll[0].m_Image, ref hv_MatchCenterX, ref hv_MatchCenterY, MyModelParam.SecondPosMinGray, MyModelParam.SecondPosMaxGray, i) == false)
                                {
                                    MatchNum--;
                                    MatchScores.RemoveAt(MatchScores.Count - 1);
                                    continue;
                                }
                            }

                            Logger.Instance.WriteLog($"ImageProcess：---AllCountersPX.Length的长度：{AllCountersPX.Length}------", Logger.LogType.Info);
                            //将模板的中心变换来的点加到轮廓数组中
                            System.Array.Resize(ref AllCountersPX, k1 + MyModelParam.CounterPointsX.Length);
                            // Both arrays grow by one contour length starting from k1. For the
                            // first result k1 is 0, which shrinks the 50-slot placeholder to that
                            // length.
                            System.Array.Resize(ref AllCountersPY, k1 + MyModelParam.CounterPointsY.Length);
                            // The copy runs over the transformed point count, which equals the
                            // contour length used for the resize, and fills the new slots from
                            // offset k1.
                            for (int n = k1; n < k1 + hv_MatchCenterX.Length; n++)
                            {
                                AllCountersPX[n] = (hv_MatchCenterX[n - k1]).D;
                                AllCountersPY[n] = (hv_MatchCenterY[n - k1]).D;
                            }
                            k1 = AllCountersPX.Length;
                            Logger.Instance.WriteLog($"ImageProcess：---AllCountersPX.Length变化后的长度：{AllCountersPX.Length}------", Logger.LogType.Info);
                        }
                    }
                }
                else
                {
                    Logger.Instance.WriteLog("ImageProcess：---模板匹配失败，请重新注册模板或调整匹配参数------", Logger.LogType.Info);
                    // On a failed search both point arrays become null and MatchResNums 0, while
                    // MatchScores stays an empty list.
                    MyShapeMatchsAll[0].m_Image.Dispose();
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }
                // The main feature's image is disposed once matching ends, before the count is
                // reported.
                MyShapeMatchsAll[0].m_Image.Dispose();
                Logger.Instance.WriteLog($"ImageProcess：---MatchResNums个数为{MatchNum}------", Logger.LogType.Info);
                GC.Collect();
                MatchResNums = MatchNum;
                return true;
            }
            catch (Exception)
            {

                // An exception sets every array output to null, MatchScores included, and returns
                // false without showing a message.
                MyShapeMatchsAll[0].m_Image.Dispose();
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = null;
                return false;
            }
        }
        /// <summary>
        /// 自动工程定位算法（序列化）
        /// </summary>
        /// <param name="CY">固定行坐标</param>
        public bool GeneralModelMatch2(SerialModelParamIn MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage, double CY,
            out int MatchResNums, out double[] AllCountersPX, out double[] AllCountersPY, out System.Collections.ArrayList MatchScores)
        {
            // Works like GeneralModelMatch with three differences: every result's Y is replaced by
            // the fixed row CY, there is no route-matching branch, and there is no second-position
            // check.
            AllCountersPX = new double[50];
            AllCountersPY = new double[50];
            int k1 = 0;
            MatchScores = new System.Collections.ArrayList();

            bool Go = false;
            double MatchScore = MyModelParam.MatchScore / 100.0;
            double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
            double MatchGreediness = MyModelParam.Greediness;
            //通过定位后的坐标修正模板，将偏移信息传递给特征匹配框对应的坐标信息中
            HTuple hv_Mat2D_Tran = new HTuple();      //描述模板的中心位置
            HTuple hv_MatchCenterX = new HTuple();	//匹配中心X坐标
            HTuple hv_MatchCenterY = new HTuple();	//匹配中心Y坐标

            int MatchNum = 0;

            try
            {
                MyShapeMatchsAll[0].m_Image.Dispose();                                //清空主特征的图像源
                MyShapeMatchsAll[0].m_Image = MatchImage;              //设置主特征的图像源
                bool MatchSuc = false;
                if (MyModelParam.M_IsMatchRegion == true)
                {
                    if (MyModelParam.M_nColumnNum == 1 || MyModelParam.M_nColumnNum == 2)            //单搜索框 or 多搜索框——搜索框排成一列
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                    else       //多搜索框——搜索框排成多行
                    {

                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                else
                {

                    // Without search regions this method always runs the full-image search.
                    if (MyModelParam.MatchType == 1)
                    {
                        MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                    }
                    else if (MyModelParam.MatchType == 2)
                    {
                        MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                    }
                }
                if (MatchSuc == true)
                {
                    int MatchResNum = MyShapeMatchsAll[0].m_x.GetLength(0);
                    double[] matchRes_X = new double[MatchResNum];
                    double[] matchRes_Y = new double[MatchResNum];
                    double[] matchRes_Theta = new double[MatchResNum];
                    for (int i = 0; i < MatchResNum; i++)
                    {
                        Go = true;

                        matchRes_X[i] = MyShapeMatchsAll[0].m_x[i];
                        // The found Y is not used: the translation uses CY instead. With CY 300
                        // and a model Y of 280, every contour point moves down by 20 rows,
                        // whatever row the match was found at.
                        matchRes_Y[i] = CY;
                        matchRes_Theta[i] = MyShapeMatchsAll[0].m_angle[i];
                        ArrayList arr01 = new ArrayList();
                        arr01.Add(MyShapeMatchsAll[0].m_score[i]);
                        if (Go == true)
                        {
                            MatchNum++;                      //匹配到的个数自增
                            arr01.Sort();
                            double tempScore = (double)arr01[0];
                            MatchScores.Add((int)tempScore);
                            arr01.Clear();
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                                MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                out hv_Mat2D_Tran);

                            HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyModelParam.CounterPointsX, MyModelParam.CounterPointsY, out hv_MatchCenterX, out hv_MatchCenterY);

                            //将模板的中心变换来的点加到轮廓数组中
                            System.Array.Resize(ref AllCountersPX, k1 + MyModelParam.CounterPointsX.Length);//扩容
                            System.Array.Resize(ref AllCountersPY, k1 + MyModelParam.CounterPointsY.Length);

                            // The points are written at offset k1, after the contours already
                            // appended.
                            for (int n = k1; n < k1 + hv_MatchCenterX.Length; n++)
                            {
                                AllCountersPX[n] = (hv_MatchCenterX[n - k1]).D;
                                AllCountersPY[n] = (hv_MatchCenterY[n - k1]).D;
                            }
                            // k1 now points past the last contour written.
                            k1 = AllCountersPX.Length;

                        }

                    }

                }
                else
                {
                    MyShapeMatchsAll[0].m_Image.Dispose();
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }
                MyShapeMatchsAll[0].m_Image.Dispose();
                GC.Collect();
                MatchResNums = MatchNum;
                return true;
            }
            catch (Exception)
            {

                MyShapeMatchsAll[0].m_Image.Dispose();
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = null;
                return false;
            }
        }
        /// <summary>
        /// Refines one contour's position from a thresholded blob near it, and returns false when
        /// no single suitable blob is found. The point tuples are passed by reference and change
        /// only when the method returns true.
        /// </summary>
        private bool SecondMatch(HObject MatchImg, ref HTuple hv_QxXLD, ref HTuple hv_QyXLD, int MinGray, int MaxGray, int iNum)
        {

            // Local iconic variables 
            HObject ho_Rectangle, ho_Region, ho_RegionDilation, ho_Region2, ho_ImageReduced;

            // Local control variables 
            HTuple hv_Area = null, hv_Row = null, hv_Column = null;
            HTuple hv_Area2 = null, hv_Row2 = null, hv_Column2 = null;
            HTuple hv_Number = null, hv_HomMat2D = null;
            // Initialize local and output iconic variables 
            HOperatorSet.GenEmptyObj(out ho_Rectangle);
            HOperatorSet.GenEmptyObj(out ho_Region);
            HOperatorSet.GenEmptyObj(out ho_RegionDilation);
            HOperatorSet.GenEmptyObj(out ho_Region2);
            HOperatorSet.GenEmptyObj(out ho_ImageReduced);


            ho_Rectangle.Dispose();
            // Rows come from QyXLD and columns from QxXLD, so the contour is the polygon through
            // the transformed points.
            HOperatorSet.GenContourPolygonXld(out ho_Rectangle, hv_QyXLD, hv_QxXLD);
            ho_Region.Dispose();
            HOperatorSet.GenRegionContourXld(ho_Rectangle, out ho_Region, "filled");
            // The filled polygon's area centre is the reference point that the blob centre is
            // compared with.
            HOperatorSet.AreaCenter(ho_Region, out hv_Area, out hv_Row, out hv_Column);
            double Size = 170;
            ho_RegionDilation.Dispose();
            // Dilating by a 170×170 rectangle grows the search window by about 85 pixels on every
            // side of the polygon.
            HOperatorSet.DilationRectangle1(ho_Region, out ho_RegionDilation, Size, Size);
            ho_ImageReduced.Dispose();
            HOperatorSet.ReduceDomain(MatchImg, ho_RegionDilation, out ho_ImageReduced);
            ho_Region2.Dispose();
            // Only gray values from MinGray to MaxGray inside the window form blobs.
            HOperatorSet.Threshold(ho_ImageReduced, out ho_Region2, MinGray, MaxGray);
            HOperatorSet.Connection(ho_Region2, out ho_Region2);
            HOperatorSet.CountObj(ho_Region2, out hv_Number);
            // A single blob is accepted if it has any area. No blob at all counts as a miss.
            if ((int)(hv_Number).TupleEqual(1) != 0)
            {
                HOperatorSet.AreaCenter(ho_Region2, out hv_Area2, out hv_Row2, out hv_Column2);
                if (hv_Area2.D == 0)
                {
                    ho_Rectangle.Dispose();
                    ho_Region.Dispose();
                    ho_RegionDilation.Dispose();
                    ho_Region2.Dispose();
                    ho_ImageReduced.Dispose();
                    return false;
                }
            }
            else if ((int)(hv_Number).TupleGreater(1) != 0)
            {
                // With several blobs, only round ones (circularity 0.7–1) are kept, then the
                // largest by area with a 70 percent tolerance. Unless exactly one blob is left,
                // it counts as a miss.
                HOperatorSet.SelectShape(ho_Region2, out ho_Region2, "circularity",
                    "and", 0.7, 1);
                HOperatorSet.SelectShapeStd(ho_Region2, out ho_Region2, "max_area",
                    70);
                HOperatorSet.AreaCenter(ho_Region2, out hv_Area2, out hv_Row2, out hv_Column2);
                if (hv_Area2.Length != 1)
                {
                    ho_Rectangle.Dispose();
                    ho_Region.Dispose();
                    ho_RegionDilation.Dispose();
                    ho_Region2.Dispose();
                    ho_ImageReduced.Dispose();
                    return false;
                }
            }
            else
            {
                ho_Rectangle.Dispose();
                ho_Region.Dispose();
                ho_RegionDilation.Dispose();
                ho_Region2.Dispose();
                ho_ImageReduced.Dispose();
                return false;
            }
            // A zero-angle rotation leaves the identity matrix, so the transform is only the shift
            // from the polygon centre to the blob centre. A polygon centre at row 300, column 400
            // and a blob at 305, 396 move every point 4 columns left and 5 rows down.
            HOperatorSet.HomMat2dIdentity(out hv_HomMat2D);
            HOperatorSet.HomMat2dRotate(hv_HomMat2D, 0, hv_Column, hv_Row, out hv_HomMat2D);
            HOperatorSet.HomMat2dTranslate(hv_HomMat2D, hv_Column2.D - hv_Column.D, hv_Row2.D - hv_Row.D, out hv_HomMat2D);
            // The result overwrites the caller's point tuples through the ref parameters.
            HOperatorSet.AffineTransPoint2d(hv_HomMat2D, hv_QxXLD, hv_QyXLD, out hv_QxXLD, out hv_QyXLD);

            ho_Rectangle.Dispose();
            ho_Region.Dispose();
            ho_RegionDilation.Dispose();
            ho_Region2.Dispose();
            ho_ImageReduced.Dispose();
            return true;
        }
        /// <summary>
        /// 区分左右的自动工程（序列化）
        /// </summary>
        public bool LRModelMatch(SerialModelParamIn MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage, int ModelIndex,
            out int MatchResNums, out double[] AllCountersPX, out double[] AllCountersPY, out System.Collections.ArrayList MatchScores)
        {
            // Matches with two features: feature 1 is the main one, searched in the image. For
            // each of its results, feature 0 is searched only in a window around where the main
            // result predicts it, with its own score, angle and greediness. A result counts only
            // when both features are found.
            AllCountersPX = new double[50];
            AllCountersPY = new double[50];
            int k1 = 0;
            MatchScores = new System.Collections.ArrayList();

            bool Go = false;
            double MatchScore = MyModelParam.MatchScore / 100.0;
            double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
            double MatchGreediness = MyModelParam.Greediness;
            HTuple hv_Mat2D_Tran = new HTuple();      //描述模板的中心位置
            HTuple hv_Mat2d = new HTuple();	        //描述仿射变换的齐次矩阵	
            HTuple hv_MatchCenterX = new HTuple();	//匹配中心X坐标
            HTuple hv_MatchCenterY = new HTuple();	//匹配中心Y坐标
            HTuple CountersPX = new HTuple();	    //轮廓数组X坐标
            HTuple CountersPY = new HTuple();	    //轮廓数组Y坐标

            HObject matchImage1_1, Cross1;
            // Both arrays are sized by FTCount, but this method fills only slot 0.
            HObject[] regions = new HObject[MyModelParam.FTCount];
            HObject[] rectangles = new HObject[MyModelParam.FTCount];
            for (int i = 0; i < rectangles.Length; i++)
            {
                HOperatorSet.GenEmptyObj(out rectangles[i]);
                HOperatorSet.GenEmptyObj(out regions[i]);
            }
            HOperatorSet.GenEmptyObj(out Cross1);
            HOperatorSet.GenEmptyObj(out matchImage1_1);
            int MatchNum = 0;
            int FeatureCount = MyModelParam.FTCount;
            try
            {
                Logger.Instance.WriteLog("------------ImageProcess---进入左右匹配------", Logger.LogType.Info);
                // With fewer than two features a message shows and false is returned; MatchScores
                // stays an empty list here.
                if (FeatureCount < 2)
                {
                    MessageBox.Show("区分左右匹配需要至少2个特征框");
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }
                HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                // Feature 1's old image is released and replaced with MatchImage for the main
                // search.
                MyShapeMatchsAll[1].m_Image.Dispose();                                //清空主特征的图像源
                MyShapeMatchsAll[1].m_Image = MatchImage;              //设置主特征的图像源

                bool MatchSuc = false;
                if (MyModelParam.M_IsMatchRegion == true)
                {
                    if (MyModelParam.M_nColumnNum == 1 || MyModelParam.M_nColumnNum == 2)            //单搜索框 or 多搜索框——搜索框排成一列
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[1].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[1].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                    else       //多搜索框——搜索框排成多行
                    {

                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[1].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                else
                {
                    //无搜索框、单搜索框
                    if (MyModelParam.M_IsRouteMatch == true && ModelIndex != 0)
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[1].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                    else
                    {
                        Logger.Instance.WriteLog("------------ImageProcess---进行主特征匹配------", Logger.LogType.Info);
                        //进行全图匹配
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[1].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[1].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                // Each main result below starts its own feature 0 search on a freshly masked
                // image.
                if (MatchSuc == true)
                {
                    Logger.Instance.WriteLog("------------ImageProcess---主特征匹配成功，开始副特征匹配------", Logger.LogType.Info);
                    int MatchResNum = MyShapeMatchsAll[1].m_x.GetLength(0);
                    double[] matchRes_X = new double[MatchResNum];
                    double[] matchRes_Y = new double[MatchResNum];
                    double[] matchRes_Theta = new double[MatchResNum];
                    for (int i = 0; i < MatchResNum; i++)
                    {
                        Go = true;

                        matchRes_X[i] = MyShapeMatchsAll[1].m_x[i];
                        matchRes_Y[i] = MyShapeMatchsAll[1].m_y[i];
                        matchRes_Theta[i] = MyShapeMatchsAll[1].m_angle[i];
                        ArrayList arr01 = new ArrayList();
                        arr01.Add(MyShapeMatchsAll[1].m_score[i]);
                        //描述模板的中心取出来，做仿射变换
                        HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                            MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                            out hv_Mat2D_Tran);

                        double m_x = 0;
                        double m_y = 0;
                        double m_angle = 0;
                        HTuple hv_Row1 = null;
                        HTuple hv_Column1 = null;
                        HTuple hv_Row2 = null;
                        HTuple hv_Column2 = null;
                        // Feature 0's model centre, passed through the main result's transform,
                        // predicts where feature 0 should lie in this image.
                        HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_MatchCenterX, out hv_MatchCenterY); //求在相机中的坐标
                        HOperatorSet.GenCrossContourXld(out Cross1, hv_MatchCenterY, hv_MatchCenterX, 50, 0);

                        HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[0].m_ModelRegion, out hv_Row1, out hv_Column1, out hv_Row2, out hv_Column2);
                        // The window's half height is half the feature 0 model box plus a third of
                        // it. A box 60 rows high gives 30 + 20 = 50, a window 100 rows tall. Each
                        // part is integer-divided.
                        int height = (hv_Row2.I - hv_Row1.I) / 2 + (hv_Row2.I - hv_Row1.I) / 3;
                        int width = (hv_Column2.I - hv_Column1.I) / 2 + (hv_Column2.I - hv_Column1.I) / 3;
                        // The window is an axis-aligned rectangle centred on the predicted point.
                        HOperatorSet.GenRectangle1(out rectangles[0], hv_MatchCenterY - height, hv_MatchCenterX - width, hv_MatchCenterY + height, hv_MatchCenterX + width);
                        matchImage1_1.Dispose();
                        // Complement turns the window into everything outside it. Painting that
                        // area white keeps only the window's pixels of MatchImage in
                        // matchImage1_1.
                        HOperatorSet.Complement(rectangles[0], out rectangles[0]);
                        HOperatorSet.PaintRegion(rectangles[0], MatchImage, out matchImage1_1, 255, "fill");
                        HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                        MyShapeMatchsAll[0].m_Image.Dispose();
                        // Feature 0 now searches the masked image, which is also the image the
                        // second-position check uses later.
                        MyShapeMatchsAll[0].m_Image = matchImage1_1;
                        // The second feature has its own score, angle and greediness, converted
                        // from percent and degrees in the same way as the main ones.
                        double MatchScore2 = MyModelParam.MatchScore2 / 100.0;
                        double MatchAngle2 = MyModelParam.MatchAngle2 * Math.PI / 180.0;
                        double MatchGreediness2 = MyModelParam.Greediness2;
                        if (MyShapeMatchsAll[0].ShapeModelMatch(MatchScore2, 0, MatchAngle2, MatchGreediness2))
                        {
                            // Only feature 0's first result is used, whatever number of matches
                            // the window gave.
                            m_x = MyShapeMatchsAll[0].m_x[0];
                            m_y = MyShapeMatchsAll[0].m_y[0];
                            m_angle = MyShapeMatchsAll[0].m_angle[0];
                            arr01.Add(MyShapeMatchsAll[0].m_score[0]);

                            regions[0].Dispose();
                            HOperatorSet.GenCrossContourXld(out regions[0], m_y, m_x, 50, m_angle);
                        }
                        else
                        {
                            Go = false;
                        }
                        if (Go == true)
                        {
                            MatchNum++;                      //匹配到的个数自增
                            // arr01 holds the main score and feature 0's score. After an ascending
                            // sort, entry 0 is the lower one, so scores 92.6 and 85.3 store 85.
                            arr01.Sort();
                            double tempScore = (double)arr01[0];
                            MatchScores.Add((int)tempScore);
                            arr01.Clear();
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2d);
                            // The contour transform is rebuilt from the main result alone; feature
                            // 0's found position only decides whether the result is kept.
                            HOperatorSet.HomMat2dRotate(hv_Mat2d, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                                MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2d);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                                out hv_Mat2d);

                            HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX, MyModelParam.CounterPointsY, out CountersPX, out CountersPY);
                            if (MyModelParam.IsChekSecondPos == 1)
                            {
                                // The check searches feature 0's masked image, where everything
                                // outside the current window is white.
                                if (SecondMatch(MyShapeMatchsAll[0].m_Image, ref CountersPX, ref CountersPY, MyModelParam.SecondPosMinGray, MyModelParam.SecondPosMaxGray, i) == false)
                                {
                                    MatchNum--;
                                    MatchScores.RemoveAt(MatchScores.Count - 1);
                                    continue;
                                }

                            }
                            //将模板的中心变换来的点加到轮廓数组中
                            System.Array.Resize(ref AllCountersPX, k1 + MyModelParam.CounterPointsX.Length);
                            System.Array.Resize(ref AllCountersPY, k1 + MyModelParam.CounterPointsY.Length);
                            for (int n = k1; n < k1 + CountersPX.Length; n++)
                            {
                                AllCountersPX[n] = (CountersPX[n - k1]).D;
                                AllCountersPY[n] = (CountersPY[n - k1]).D;
                            }
                            k1 = AllCountersPX.Length;
                        }
                    }
                }
                else
                {
                    // On a failed main search every window, cross, feature image and masked image
                    // is released before returning false.
                    for (int i = 0; i < rectangles.Length; i++)
                    {
                        rectangles[i].Dispose();
                        regions[i].Dispose();
                    }
                    MyShapeMatchsAll[0].m_Image.Dispose();
                    MyShapeMatchsAll[1].m_Image.Dispose();
                    matchImage1_1.Dispose();
                    Cross1.Dispose();
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }

                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    regions[i].Dispose();
                }
                MyShapeMatchsAll[0].m_Image.Dispose();
                MyShapeMatchsAll[1].m_Image.Dispose();
                matchImage1_1.Dispose();
                Cross1.Dispose();
                GC.Collect();
                MatchResNums = MatchNum;
                Logger.Instance.WriteLog("------------ImageProcess---左右匹配结束------", Logger.LogType.Info);
                return true;
            }
            catch (Exception ex)
            {
                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    regions[i].Dispose();
                }
                MyShapeMatchsAll[0].m_Image.Dispose();
                MyShapeMatchsAll[1].m_Image.Dispose();
                matchImage1_1.Dispose();
                Cross1.Dispose();
                // The exception path shows the message and hands back a fresh empty MatchScores,
                // where the other matching methods set it to null.
                MessageBox.Show(ex.Message);
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = new System.Collections.ArrayList();
                return false;
            }
        }


        /// <summary>
        /// 区分角度的自动工程(序列化)
        /// </summary>
        public bool AngleModelMatch(SerialModelParamIn MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage, int ModelIndex,
            int NewFTCX, int NewFTCY, out int MatchResNums, out double[] AllCountersPX, out double[] AllCountersPY, out System.Collections.ArrayList MatchScores)
        {
            // Matches with feature 0 as main and feature 1 as the angle reference. The final
            // rotation compares the line between the two model centres with the line between the
            // two found positions, instead of using feature 0's own angle. NewFTCX and NewFTCY are
            // used only with route matching on and M_IntervalMatchNums 0, to limit the main search
            // to a window.
            AllCountersPX = new double[50];
            AllCountersPY = new double[50];
            MatchScores = new System.Collections.ArrayList();
            int k1 = 0;

            bool Go = false;
            double MatchScore = MyModelParam.MatchScore / 100.0;
            double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
            double MatchGreediness = MyModelParam.Greediness;
            HTuple hv_Mat2D_Tran = new HTuple();      //描述模板的中心位置
            HTuple hv_Mat2d = new HTuple();	        //描述仿射变换的齐次矩阵	
            HTuple hv_MatchCenterX = new HTuple();	//匹配中心X坐标
            HTuple hv_MatchCenterY = new HTuple();	//匹配中心Y坐标
            HTuple CountersPX = new HTuple();	    //轮廓数组X坐标
            HTuple CountersPY = new HTuple();	    //轮廓数组Y坐标
            HTuple moveY11 = new HTuple();
            HTuple moveX11 = new HTuple();


            HObject matchImage1_1, Cross1;
            HObject[] regions = new HObject[MyModelParam.FTCount];
            HObject[] rectangles = new HObject[MyModelParam.FTCount];
            for (int i = 0; i < rectangles.Length; i++)
            {
                HOperatorSet.GenEmptyObj(out rectangles[i]);
                HOperatorSet.GenEmptyObj(out regions[i]);
            }
            HOperatorSet.GenEmptyObj(out matchImage1_1);
            HOperatorSet.GenEmptyObj(out Cross1);
            int MatchNum = 0;
            int FeatureCount = MyModelParam.FTCount;

            // The counter points are sorted separately by X and by Y to find their extent; the
            // first and last entries are the minimum and maximum. At least one counter point is
            // needed, and the values are unboxed as double.
            ArrayList ModelPX11 = new ArrayList();
            ArrayList ModelPY11 = new ArrayList();
            for (int i = 0; i < MyModelParam.CounterPointsX.Length; i++)
            {
                ModelPX11.Add(MyModelParam.CounterPointsX[i]);
                ModelPY11.Add(MyModelParam.CounterPointsY[i]);
            }
            ModelPX11.Sort();
            ModelPY11.Sort();
            double ModelPX1 = (double)ModelPX11[0];
            double ModelPY1 = (double)ModelPY11[0];
            double ModelPX2 = (double)ModelPX11[ModelPX11.Count - 1];
            double ModelPY2 = (double)ModelPY11[ModelPY11.Count - 1];
            ModelPX11.Clear();
            ModelPY11.Clear();
            try
            {
                if (FeatureCount < 2)
                {
                    MessageBox.Show("区分角度匹配需要至少2个搜索框");
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }
                HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                // Route matching with no interval count limits feature 0's search to a window. The
                // window sits at NewFTCX, NewFTCY plus the offset between the model region's
                // centre and the centre of the FT points.
                if (MyModelParam.M_IsRouteMatch && MyModelParam.M_IntervalMatchNums == 0)
                {
                    HTuple Row1 = null, Column1 = null, Row2 = null, Column2 = null;
                    int height = 0, width = 0;

                    HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[0].m_ModelRegion, out Row1, out Column1, out Row2, out Column2);
                    height = (Row2.I - Row1.I) / 2 + (Row2.I - Row1.I) / 3;
                    width = (Column2.I - Column1.I) / 2 + (Column2.I - Column1.I) / 3;
                    // The cast applies to the sum before the division: a minimum of 100.6 and a
                    // maximum of 300.2 give (int)400.8 = 400, then 400 / 2 = 200.
                    int ModelCenterX = (int)(MyModelParam.FTPointsX.Min() + MyModelParam.FTPointsX.Max()) / 2;//获取模板xy坐标
                    int ModelCenterY = (int)(MyModelParam.FTPointsY.Min() + MyModelParam.FTPointsY.Max()) / 2;
                    int RegionCenterX = (int)(Column1 + Column2) / 2;
                    int RegionCenterY = (int)(Row1 + Row2) / 2;
                    // Example: model region columns 180 to 260 give a centre of 220. With a model
                    // centre of 200, MoveX is 20, and NewFTCX 500 puts the window centre at column
                    // 520.
                    int MoveX = RegionCenterX - ModelCenterX;
                    int MoveY = RegionCenterY - ModelCenterY;
                    int newPX = NewFTCX + MoveX;
                    int newPY = NewFTCY + MoveY;
                    // The window's half sizes are half the model box plus a third of it, as in the
                    // other windowed searches.
                    HOperatorSet.GenRectangle1(out rectangles[0], newPY - height, newPX - width, newPY + height, newPX + width);
                    MyShapeMatchsAll[0].m_Image.Dispose();
                    HOperatorSet.Complement(rectangles[0], out rectangles[0]);
                    // The area outside the window is painted white into feature 0's own image,
                    // which then serves as its search image.
                    HOperatorSet.PaintRegion(rectangles[0], MatchImage, out MyShapeMatchsAll[0].m_Image, 255, "fill");
                }
                else
                {
                    // Without that window, feature 0 searches MatchImage directly.
                    MyShapeMatchsAll[0].m_Image.Dispose();
                    MyShapeMatchsAll[0].m_Image = MatchImage;
                }
                bool MatchSuc = false;
                if (MyModelParam.M_IsMatchRegion == true)
                {
                    if (MyModelParam.M_nColumnNum == 1 || MyModelParam.M_nColumnNum == 2)            //单搜索框 or 多搜索框——搜索框排成一列
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                    else       //多搜索框——搜索框排成多行
                    {

                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                else
                {
                    //无搜索框、单搜索框
                    if (MyModelParam.M_IsRouteMatch == true && ModelIndex != 0)
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                    else
                    {
                        //进行全图匹配
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                if (MatchSuc == true)
                {
                    int MatchResNum = MyShapeMatchsAll[0].m_x.GetLength(0);
                    double[] matchRes_X = new double[MatchResNum];
                    double[] matchRes_Y = new double[MatchResNum];
                    double[] matchRes_Theta = new double[MatchResNum];
                    for (int i = 0; i < MatchResNum; i++)
                    {
                        ArrayList Matchscore1 = new ArrayList();
                        Go = true;

                        matchRes_X[i] = MyShapeMatchsAll[0].m_x[i];
                        matchRes_Y[i] = MyShapeMatchsAll[0].m_y[i];
                        matchRes_Theta[i] = MyShapeMatchsAll[0].m_angle[i];
                        Matchscore1.Add(MyShapeMatchsAll[0].m_score[i]);
                        //描述模板的中心取出来，做仿射变换
                        HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                            MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                            out hv_Mat2D_Tran);
                        double m_x = 0;
                        double m_y = 0;
                        double m_angle = 0;
                        HTuple hv_Row1 = null;
                        HTuple hv_Column1 = null;
                        HTuple hv_Row2 = null;
                        HTuple hv_Column2 = null;
                        // Feature 1's model centre through the main transform gives the spot where
                        // feature 1 is expected.
                        HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_MatchCenterX, out hv_MatchCenterY); //求在相机中的坐标
                        HOperatorSet.GenCrossContourXld(out Cross1, hv_MatchCenterY, hv_MatchCenterX, 50, 0);


                        HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[1].m_ModelRegion, out hv_Row1, out hv_Column1, out hv_Row2, out hv_Column2);
                        int height;
                        int width;
                        //第二个特征
                        if (MyModelParam.M_IsRouteMatch)
                        {
                            // Route matching uses a fixed 25-pixel margin beyond the half box.
                            // Otherwise the margin is a third of the contour's extent, so a box 40
                            // rows high and a contour 300 rows tall give 20 + 100 = 120.
                            height = (hv_Row2.I - hv_Row1.I) / 2 + 25;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + 25;
                        }
                        else
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + ((int)(ModelPY2 - ModelPY1) / 3);
                            width = (hv_Column2.I - hv_Column1.I) / 2 + ((int)(ModelPX2 - ModelPX1) / 3);
                        }


                        HOperatorSet.GenRectangle1(out rectangles[1], hv_MatchCenterY - height, hv_MatchCenterX - width, hv_MatchCenterY + height, hv_MatchCenterX + width);
                        matchImage1_1.Dispose();
                        HOperatorSet.Complement(rectangles[1], out rectangles[1]);
                        HOperatorSet.PaintRegion(rectangles[1], MatchImage, out matchImage1_1, 255, "fill");
                        HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                        MyShapeMatchsAll[1].m_Image.Dispose();
                        MyShapeMatchsAll[1].m_Image = matchImage1_1;

                        // Feature 1 uses the main score, angle and greediness, not the second set.
                        if (MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                        {
                            m_x = MyShapeMatchsAll[1].m_x[0];
                            m_y = MyShapeMatchsAll[1].m_y[0];
                            m_angle = MyShapeMatchsAll[1].m_angle[0];
                            Matchscore1.Add(MyShapeMatchsAll[1].m_score[0]);
                            regions[1].Dispose();
                            HOperatorSet.GenCrossContourXld(out regions[1], m_y, m_x, 50, m_angle);
                            // moveX11/moveY11 keep feature 1's found position.
                            moveX11 = m_x;
                            moveY11 = m_y;
                        }
                        else
                        {
                            Go = false;
                        }

                        if (Go == true)
                        {
                            MatchNum++;                      //匹配到的个数自增
                            Matchscore1.Sort();
                            double tempScore = (double)Matchscore1[0];
                            MatchScores.Add((int)tempScore);
                            Matchscore1.Clear();
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2d);
                            HTuple hv_AngleLL = null;
                            // AngleLl measures the angle from the line joining the two model
                            // centres to the line joining the two found positions. If both lines
                            // point the same way it is 0, and any tilt of the found pair shows up
                            // in this angle.
                            HOperatorSet.AngleLl(MyShapeMatchsAll[0].m_ModelY, MyShapeMatchsAll[0].m_ModelX,
                                MyShapeMatchsAll[1].m_ModelY, MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i], matchRes_X[i],
                                moveY11, moveX11, out hv_AngleLL);

                            // The points turn by the negated line angle about feature 0's model
                            // centre, then move by feature 0's found offset, the same order as in
                            // the single-feature transform.
                            HOperatorSet.HomMat2dRotate(hv_Mat2d, (-hv_AngleLL),
                                     MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                out hv_Mat2d);

                            HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX,
                                MyModelParam.CounterPointsY, out CountersPX, out CountersPY);

                            if (MyModelParam.IsChekSecondPos == 1)
                            {
                                // The second-position check searches feature 0's image, which is
                                // either the windowed copy or MatchImage itself.
                                if (SecondMatch(MyShapeMatchsAll[0].m_Image, ref CountersPX, ref CountersPY, MyModelParam.SecondPosMinGray, MyModelParam.SecondPosMaxGray, i) == false)
                                {
                                    MatchNum--;
                                    MatchScores.RemoveAt(MatchScores.Count - 1);
                                    continue;
                                }
                            }
                            //将模板的中心变换来的点加到轮廓数组中
                            System.Array.Resize(ref AllCountersPX, k1 + MyModelParam.CounterPointsX.Length);
                            System.Array.Resize(ref AllCountersPY, k1 + MyModelParam.CounterPointsY.Length);

                            for (int n = k1; n < k1 + CountersPX.Length; n++)
                            {
                                AllCountersPX[n] = (CountersPX[n - k1]).D;
                                AllCountersPY[n] = (CountersPY[n - k1]).D;
                            }
                            k1 = AllCountersPX.Length;

                        }
                    }


                }
                else
                {
                    for (int i = 0; i < rectangles.Length; i++)
                    {
                        rectangles[i].Dispose();
                        regions[i].Dispose();
                    }
                    MyShapeMatchsAll[0].m_Image.Dispose();
                    MyShapeMatchsAll[1].m_Image.Dispose();
                    matchImage1_1.Dispose();
                    Cross1.Dispose();
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }
                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    regions[i].Dispose();
                }
                MyShapeMatchsAll[0].m_Image.Dispose();
                MyShapeMatchsAll[1].m_Image.Dispose();
                matchImage1_1.Dispose();
                Cross1.Dispose();
                GC.Collect();
                MatchResNums = MatchNum;
                return true;
            }
            catch (Exception ex)
            {
                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    regions[i].Dispose();
                }
                MyShapeMatchsAll[0].m_Image.Dispose();
                MyShapeMatchsAll[1].m_Image.Dispose();
                matchImage1_1.Dispose();
                Cross1.Dispose();
                MessageBox.Show(ex.Message);
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = null;
                return false;
            }
        }



        /// <summary>
        /// 区分角度的自动工程(序列化)
        /// </summary>
        public bool AngleModelMatch(SerialModelParamIn MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage, int ModelIndex,
            out int MatchResNums, out double[] AllCountersPX, out double[] AllCountersPY, out System.Collections.ArrayList MatchScores)
        {
            // Runs the same two-feature search as the other AngleModelMatch overload, but feature
            // 0 always searches the whole image. With route matching or a nonzero interval count
            // the final angle comes from the model-line comparison; otherwise feature 0's own
            // angle is used and then corrected by feature 1's deviation.
            AllCountersPX = new double[50];
            AllCountersPY = new double[50];
            MatchScores = new System.Collections.ArrayList();
            MatchScores.Clear();
            int k1 = 0;

            bool Go = false;
            double MatchScore = MyModelParam.MatchScore / 100.0;
            double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
            double MatchGreediness = MyModelParam.Greediness;
            //通过定位后的坐标修正模板，将偏移信息传递给特征匹配框对应的坐标信息中
            HTuple hv_Mat2D_Tran = new HTuple();      //描述模板的中心位置
            HTuple hv_Mat2d = new HTuple();	        //描述仿射变换的齐次矩阵	
            HTuple hv_MatchCenterX = new HTuple();	//匹配中心X坐标
            HTuple hv_MatchCenterY = new HTuple();	//匹配中心Y坐标
            HTuple CountersPX = new HTuple();	    //轮廓数组X坐标
            HTuple CountersPY = new HTuple();	    //轮廓数组Y坐标
            HTuple ModelY11 = new HTuple();
            HTuple ModelX11 = new HTuple();
            HTuple moveY11 = new HTuple();
            HTuple moveX11 = new HTuple();
            HTuple hv_AngleLL11 = new HTuple();


            HObject matchImage1_1, Cross1;
            HObject[] regions = new HObject[MyModelParam.FTCount];
            HObject[] rectangles = new HObject[MyModelParam.FTCount];
            for (int i = 0; i < rectangles.Length; i++)
            {
                HOperatorSet.GenEmptyObj(out rectangles[i]);
                HOperatorSet.GenEmptyObj(out regions[i]);
            }
            HOperatorSet.GenEmptyObj(out matchImage1_1);
            HOperatorSet.GenEmptyObj(out Cross1);
            int MatchNum = 0;
            int FeatureCount = MyModelParam.FTCount;

            ArrayList ModelPX11 = new ArrayList();
            ArrayList ModelPY11 = new ArrayList();
            for (int i = 0; i < MyModelParam.CounterPointsX.Length; i++)
            {
                ModelPX11.Add(MyModelParam.CounterPointsX[i]);
                ModelPY11.Add(MyModelParam.CounterPointsY[i]);
            }
            ModelPX11.Sort();
            ModelPY11.Sort();
            double ModelPX1 = (double)ModelPX11[0];
            double ModelPY1 = (double)ModelPY11[0];
            double ModelPX2 = (double)ModelPX11[ModelPX11.Count - 1];
            double ModelPY2 = (double)ModelPY11[ModelPY11.Count - 1];
            ModelPX11.Clear();
            ModelPY11.Clear();
            try
            {
                if (FeatureCount < 2)
                {
                    MessageBox.Show("区分角度匹配需要至少2个搜索框");
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }
                HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                MyShapeMatchsAll[0].m_Image.Dispose();
                MyShapeMatchsAll[0].m_Image = MatchImage;

                bool MatchSuc = false;
                if (MyModelParam.M_IsMatchRegion == true)
                {
                    if (MyModelParam.M_nColumnNum == 1 || MyModelParam.M_nColumnNum == 2)            //单搜索框 or 多搜索框——搜索框排成一列
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                    else       //多搜索框——搜索框排成多行
                    {

                        if (MyModelParam.MatchType == 1)
                        {
                            MatchSuc = MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            MatchSuc = MyShapeMatchsAll[0].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                else
                {

                    // Without search regions this overload always runs the full-image search; it
                    // has no route branch here.
                    if (MyModelParam.MatchType == 1)
                    {
                        MatchSuc = MyShapeMatchsAll[0].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                    }
                    else if (MyModelParam.MatchType == 2)
                    {
                        MatchSuc = MyShapeMatchsAll[0].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                    }
                }
                if (MatchSuc == true)
                {
                    int MatchResNum = MyShapeMatchsAll[0].m_x.GetLength(0);
                    double[] matchRes_X = new double[MatchResNum];
                    double[] matchRes_Y = new double[MatchResNum];
                    double[] matchRes_Theta = new double[MatchResNum];
                    for (int i = 0; i < MatchResNum; i++)
                    {
                        ArrayList Matchscore1 = new ArrayList();
                        Go = true;

                        matchRes_X[i] = MyShapeMatchsAll[0].m_x[i];
                        matchRes_Y[i] = MyShapeMatchsAll[0].m_y[i];
                        matchRes_Theta[i] = MyShapeMatchsAll[0].m_angle[i];
                        Matchscore1.Add(MyShapeMatchsAll[0].m_score[i]);
                        //描述模板的中心取出来，做仿射变换
                        HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                            MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                            out hv_Mat2D_Tran);
                        double m_x = 0;
                        double m_y = 0;
                        double m_angle = 0;
                        HTuple hv_Row1 = null;
                        HTuple hv_Column1 = null;
                        HTuple hv_Row2 = null;
                        HTuple hv_Column2 = null;
                        HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_MatchCenterX, out hv_MatchCenterY); //求在相机中的坐标
                        HOperatorSet.GenCrossContourXld(out Cross1, hv_MatchCenterY, hv_MatchCenterX, 50, 0);


                        HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[1].m_ModelRegion, out hv_Row1, out hv_Column1, out hv_Row2, out hv_Column2);
                        int height;
                        int width;
                        //第二个特征
                        if (MyModelParam.M_IsRouteMatch)
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + 25;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + 25;
                        }
                        else
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + ((int)(ModelPY2 - ModelPY1) / 3);
                            width = (hv_Column2.I - hv_Column1.I) / 2 + ((int)(ModelPX2 - ModelPX1) / 3);
                        }


                        HOperatorSet.GenRectangle1(out rectangles[1], hv_MatchCenterY - height, hv_MatchCenterX - width, hv_MatchCenterY + height, hv_MatchCenterX + width);
                        matchImage1_1.Dispose();
                        HOperatorSet.Complement(rectangles[1], out rectangles[1]);
                        HOperatorSet.PaintRegion(rectangles[1], MatchImage, out matchImage1_1, 255, "fill");
                        HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                        MyShapeMatchsAll[1].m_Image.Dispose();
                        MyShapeMatchsAll[1].m_Image = matchImage1_1;

                        if (MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                        {
                            m_x = MyShapeMatchsAll[1].m_x[0];
                            m_y = MyShapeMatchsAll[1].m_y[0];
                            m_angle = MyShapeMatchsAll[1].m_angle[0];
                            Matchscore1.Add(MyShapeMatchsAll[1].m_score[0]);
                            regions[1].Dispose();
                            HOperatorSet.GenCrossContourXld(out regions[1], m_y, m_x, 50, m_angle);
                            // ModelX11 and ModelY11 keep the spot predicted for feature 1 from
                            // feature 0's pose, while moveX11 and moveY11 keep where feature 1 was
                            // actually found.
                            ModelX11 = hv_MatchCenterX;//求得此时特征2在相机中的坐标
                            ModelY11 = hv_MatchCenterY;
                            moveX11 = m_x;
                            moveY11 = m_y;
                        }
                        else
                        {
                            Go = false;
                        }

                        if (Go == true)
                        {
                            MatchNum++;                      //匹配到的个数自增
                            Matchscore1.Sort();
                            double tempScore = (double)Matchscore1[0];
                            MatchScores.Add((int)tempScore);
                            Matchscore1.Clear();
                            // hv_AngleLL11 is the angle between the line from feature 0 to feature
                            // 1's found position and the line to its predicted position. It is 0
                            // when feature 1 sits exactly where the main pose predicts it, and
                            // grows with the deviation.
                            HOperatorSet.AngleLl(matchRes_Y[i], matchRes_X[i],
                                  moveY11, moveX11, matchRes_Y[i], matchRes_X[i],
                                  ModelY11, ModelX11, out hv_AngleLL11);
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2d);
                            // Route matching or a nonzero interval count uses the model-line
                            // angle; otherwise the pose is built from feature 0's matched angle
                            // and then corrected.
                            if (MyModelParam.M_IsRouteMatch || MyModelParam.M_IntervalMatchNums != 0)
                            {
                                HTuple hv_angleLL = null;
                                HOperatorSet.AngleLl(MyShapeMatchsAll[0].m_ModelY, MyShapeMatchsAll[0].m_ModelX,
                                     MyShapeMatchsAll[1].m_ModelY, MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i], matchRes_X[i],
                                     moveY11, moveX11, out hv_angleLL);

                                HOperatorSet.HomMat2dRotate(hv_Mat2d, (-hv_angleLL),
                                         MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                    out hv_Mat2d);

                            }
                            else
                            {
                                // The usual pose first rotates by the matched angle change about
                                // the model centre and moves to the found position. The second
                                // rotation then turns the result by the deviation angle about that
                                // found position.
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, -((double)matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                              MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                    out hv_Mat2d);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, hv_AngleLL11,
                                         matchRes_X[i], matchRes_Y[i], out hv_Mat2d);
                            }

                            HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX,
                                MyModelParam.CounterPointsY, out CountersPX, out CountersPY);

                            if (MyModelParam.IsChekSecondPos == 1)
                            {
                                if (SecondMatch(MyShapeMatchsAll[0].m_Image, ref CountersPX, ref CountersPY, MyModelParam.SecondPosMinGray, MyModelParam.SecondPosMaxGray, i) == false)
                                {
                                    MatchNum--;
                                    MatchScores.RemoveAt(MatchScores.Count - 1);
                                    continue;
                                }
                            }
                            //将模板的中心变换来的点加到轮廓数组中
                            System.Array.Resize(ref AllCountersPX, k1 + MyModelParam.CounterPointsX.Length);
                            System.Array.Resize(ref AllCountersPY, k1 + MyModelParam.CounterPointsY.Length);

                            for (int n = k1; n < k1 + CountersPX.Length; n++)
                            {
                                AllCountersPX[n] = (CountersPX[n - k1]).D;
                                AllCountersPY[n] = (CountersPY[n - k1]).D;
                            }
                            k1 = AllCountersPX.Length;

                        }
                    }
                }
                else
                {
                    for (int i = 0; i < rectangles.Length; i++)
                    {
                        rectangles[i].Dispose();
                        regions[i].Dispose();
                    }
                    MyShapeMatchsAll[0].m_Image.Dispose();
                    MyShapeMatchsAll[1].m_Image.Dispose();
                    matchImage1_1.Dispose();
                    Cross1.Dispose();
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }

                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    regions[i].Dispose();
                }
                MyShapeMatchsAll[0].m_Image.Dispose();
                MyShapeMatchsAll[1].m_Image.Dispose();
                matchImage1_1.Dispose();
                Cross1.Dispose();
                GC.Collect();
                MatchResNums = MatchNum;
                return true;
            }
            catch (Exception ex)
            {
                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    regions[i].Dispose();
                }
                MyShapeMatchsAll[0].m_Image.Dispose();
                MyShapeMatchsAll[1].m_Image.Dispose();
                matchImage1_1.Dispose();
                Cross1.Dispose();
                MessageBox.Show(ex.Message);
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = null;
                return false;
            }
        }

        /// <summary>
        /// 区分左右角度（序列化）
        /// </summary>
        public bool LRAndAngleModelMatch(SerialModelParamIn MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage, int ModelIndex, int NewFTCX, int NewFTCY,
            out int MatchResNums, out double[] AllCountersPX, out double[] AllCountersPY, out System.Collections.ArrayList MatchScores)
        {
            // Matches with three features: feature 1 is the main search, feature 0 confirms left
            // or right with the second parameter set, and feature 2 supplies the angle. Both other
            // features are searched in windows around their predicted spots, and a result counts
            // only when both are found. Index 2 is used directly, so MyShapeMatchsAll needs at
            // least three entries, and MatchImage is disposed at the end, on the failure branch
            // and in the catch.
            AllCountersPX = new double[50];
            AllCountersPY = new double[50];
            MatchScores = new System.Collections.ArrayList();
            int k1 = 0;

            bool Go = false;
            double MatchScore = MyModelParam.MatchScore / 100.0;
            double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
            double MatchGreediness = MyModelParam.Greediness;
            HTuple hv_Mat2D_Tran = null;      //描述模板的中心位置
            HTuple hv_Mat2d = null;	        //描述仿射变换的齐次矩阵	
            HTuple hv_MatchCenterX = null;	//匹配中心X坐标
            HTuple hv_MatchCenterY = null;	//匹配中心Y坐标
            HTuple CountersPX = null;	    //轮廓数组X坐标
            HTuple CountersPY = null;	    //轮廓数组Y坐标
            HTuple moveY11 = null;
            HTuple moveX11 = null;
            HObject Cross1;
            // Three window slots, one for each feature index.
            HObject[] rectangles = new HObject[3];
            for (int i = 0; i < rectangles.Length; i++)
            {
                HOperatorSet.GenEmptyObj(out rectangles[i]);
            }
            HOperatorSet.GenEmptyObj(out Cross1);
            int MatchNum = 0;

            ArrayList ModelPX11 = new ArrayList();                  //计算主特征中心值与角度特征中心值的最长斜率
            ArrayList ModelPY11 = new ArrayList();
            for (int i = 0; i < MyModelParam.CounterPointsX.Length; i++)
            {
                ModelPX11.Add(MyModelParam.CounterPointsX[i]);
                ModelPY11.Add(MyModelParam.CounterPointsY[i]);
            }
            ModelPX11.Sort();
            ModelPY11.Sort();
            double ModelPX1 = (double)ModelPX11[0];
            double ModelPY1 = (double)ModelPY11[0];
            double ModelPX2 = (double)ModelPX11[ModelPX11.Count - 1];
            double ModelPY2 = (double)ModelPY11[ModelPY11.Count - 1];
            ModelPX11.Clear();
            ModelPY11.Clear();
            try
            {
                HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                // Places the window the same way as AngleModelMatch, but around the model region
                // of feature 1, which is the main feature here.
                if (MyModelParam.M_IsRouteMatch && MyModelParam.M_IntervalMatchNums == 0)
                {
                    HTuple Row1 = null, Column1 = null, Row2 = null, Column2 = null;
                    int height = 0, width = 0;

                    HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[1].m_ModelRegion, out Row1, out Column1, out Row2, out Column2);
                    height = (Row2.I - Row1.I) / 2 + (Row2.I - Row1.I) / 3;
                    width = (Column2.I - Column1.I) / 2 + (Column2.I - Column1.I) / 3;
                    int ModelCenterX = (int)(MyModelParam.FTPointsX.Min() + MyModelParam.FTPointsX.Max()) / 2;//获取模板x坐标
                    int ModelCenterY = (int)(MyModelParam.FTPointsY.Min() + MyModelParam.FTPointsY.Max()) / 2;
                    int RegionCenterX = (int)(Column1 + Column2) / 2;
                    int RegionCenterY = (int)(Row1 + Row2) / 2;
                    int MoveX = RegionCenterX - ModelCenterX;
                    int MoveY = RegionCenterY - ModelCenterY;
                    int newPX = NewFTCX + MoveX;
                    int newPY = NewFTCY + MoveY;
                    HOperatorSet.GenRectangle1(out rectangles[1], newPY - height, newPX - width, newPY + height, newPX + width);
                    MyShapeMatchsAll[1].m_Image.Dispose();
                    HOperatorSet.Complement(rectangles[1], out rectangles[1]);
                    HOperatorSet.PaintRegion(rectangles[1], MatchImage, out MyShapeMatchsAll[1].m_Image, 255, "fill");
                }
                else
                {
                    MyShapeMatchsAll[1].m_Image.Dispose();
                    // Otherwise feature 1 searches its own copy of MatchImage, so disposing that
                    // copy leaves MatchImage for the masked searches that follow.
                    HOperatorSet.CopyImage(MatchImage, out MyShapeMatchsAll[1].m_Image);
                }
                bool SearchFirst = false;
                if (MyModelParam.M_IsMatchRegion == true)
                {
                    if (MyModelParam.M_nColumnNum == 1 || MyModelParam.M_nColumnNum == 2)            //单搜索框 or 多搜索框——搜索框排成一列
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            SearchFirst = MyShapeMatchsAll[1].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            SearchFirst = MyShapeMatchsAll[1].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                    else       //多搜索框——搜索框排成多行
                    {

                        if (MyModelParam.MatchType == 1)
                        {
                            SearchFirst = MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            SearchFirst = MyShapeMatchsAll[1].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                else if (MyModelParam.M_IsRouteMatch == true && ModelIndex != 0)
                {
                    if (MyModelParam.MatchType == 1)
                    {
                        SearchFirst = MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                    }
                    else if (MyModelParam.MatchType == 2)
                    {
                        SearchFirst = MyShapeMatchsAll[1].NCCModelMatch(MatchScore, 0, MatchAngle);
                    }
                }
                else
                {
                    if (MyModelParam.MatchType == 1)
                    {
                        SearchFirst = MyShapeMatchsAll[1].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                    }
                    else if (MyModelParam.MatchType == 2)
                    {
                        SearchFirst = MyShapeMatchsAll[1].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                    }
                }
                if (SearchFirst == true)
                {
                    // The main search image is released once the results have been read; the later
                    // searches use masked copies of MatchImage.
                    MyShapeMatchsAll[1].m_Image.Dispose();
                    int MatchResNum = MyShapeMatchsAll[1].m_x.GetLength(0);
                    double[] matchRes_X = new double[MatchResNum];
                    double[] matchRes_Y = new double[MatchResNum];
                    double[] matchRes_Theta = new double[MatchResNum];
                    for (int i = 0; i < MatchResNum; i++)
                    {
                        ArrayList Matchscore1 = new ArrayList();
                        Go = true;

                        matchRes_X[i] = MyShapeMatchsAll[1].m_x[i];
                        matchRes_Y[i] = MyShapeMatchsAll[1].m_y[i];
                        matchRes_Theta[i] = MyShapeMatchsAll[1].m_angle[i];
                        Matchscore1.Add(MyShapeMatchsAll[1].m_score[i]);
                        //描述模板的中心取出来，做仿射变换
                        HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                            MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                            out hv_Mat2D_Tran);
                        double m_x = 0;
                        double m_y = 0;
                        double m_angle = 0;
                        HTuple hv_Row1 = null;
                        HTuple hv_Column1 = null;
                        HTuple hv_Row2 = null;
                        HTuple hv_Column2 = null;
                        // Feature 0's model centre, passed through the main transform, predicts
                        // its position, and the window is built around that point.
                        HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_MatchCenterX, out hv_MatchCenterY);           //求在相机中的坐标
                        HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[0].m_ModelRegion, out hv_Row1, out hv_Column1, out hv_Row2, out hv_Column2);
                        int height;
                        int width;
                        if (MyModelParam.M_IsRouteMatch)
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + 25;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + 25;
                        }
                        else
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + (int)(ModelPY2 - ModelPY1) / 3;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + (int)(ModelPX2 - ModelPX1) / 3;
                        }


                        HOperatorSet.GenRectangle1(out rectangles[0], hv_MatchCenterY - height, hv_MatchCenterX - width, hv_MatchCenterY + height, hv_MatchCenterX + width);
                        Cross1.Dispose();
                        HOperatorSet.Complement(rectangles[0], out rectangles[0]);
                        // Cross1 receives MatchImage with everything outside the window painted
                        // white, and becomes feature 0's search image.
                        HOperatorSet.PaintRegion(rectangles[0], MatchImage, out Cross1, 255, "fill");
                        // The masked image is written as a JPEG file named from "bbb" and 1, so
                        // each result overwrites the same file.
                        HOperatorSet.WriteImage(Cross1, "jpeg", 0, "bbb" + 1);
                        HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                        rectangles[0].Dispose();
                        MyShapeMatchsAll[0].m_Image.Dispose();
                        MyShapeMatchsAll[0].m_Image = Cross1;

                        double MatchScore2 = MyModelParam.MatchScore2 / 100.0;
                        double MatchAngle2 = MyModelParam.MatchAngle2 * Math.PI / 180.0;
                        double MatchGreediness2 = MyModelParam.Greediness2;


                        // Feature 0 uses the second score, angle and greediness. A failure clears
                        // Go, but the feature 2 search still runs.
                        if (MyShapeMatchsAll[0].ShapeModelMatch(MatchScore2, 0, MatchAngle2, MatchGreediness2) == true)
                        {
                            m_x = MyShapeMatchsAll[0].m_x[0];
                            m_y = MyShapeMatchsAll[0].m_y[0];
                            m_angle = MyShapeMatchsAll[0].m_angle[0];
                            Matchscore1.Add(MyShapeMatchsAll[0].m_score[0]);
                        }
                        else
                        {
                            Go = false;
                        }

                        // Feature 2's expected position comes from the same main transform.
                        HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[2].m_ModelX, MyShapeMatchsAll[2].m_ModelY, out hv_MatchCenterX, out hv_MatchCenterY);           //求在相机中的坐标
                        HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[2].m_ModelRegion, out hv_Row1, out hv_Column1, out hv_Row2, out hv_Column2);
                        if (MyModelParam.M_IsRouteMatch)
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + 25;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + 25;
                        }
                        else
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + (int)(ModelPY2 - ModelPY1) / 3;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + (int)(ModelPX2 - ModelPX1) / 3;
                        }

                        HOperatorSet.GenRectangle1(out rectangles[2], hv_MatchCenterY - height, hv_MatchCenterX - width, hv_MatchCenterY + height, hv_MatchCenterX + width);
                        MyShapeMatchsAll[2].m_Image.Dispose();
                        HOperatorSet.Complement(rectangles[2], out rectangles[2]);
                        // Feature 2 searches its own masked copy, which is disposed right after
                        // the search.
                        HOperatorSet.PaintRegion(rectangles[2], MatchImage, out MyShapeMatchsAll[2].m_Image, 255, "fill");

                        HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                        rectangles[2].Dispose();
                        if (MyShapeMatchsAll[2].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                        {
                            int MatchResNum3 = MyShapeMatchsAll[2].m_x.GetLength(0);
                            m_x = MyShapeMatchsAll[2].m_x[0];
                            m_y = MyShapeMatchsAll[2].m_y[0];
                            m_angle = MyShapeMatchsAll[2].m_angle[0];
                            Matchscore1.Add(MyShapeMatchsAll[2].m_score[0]);
                            // moveX11/moveY11 hold feature 2's found position.
                            moveX11 = m_x;
                            moveY11 = m_y;
                        }
                        else
                        {
                            Go = false;
                        }
                        MyShapeMatchsAll[2].m_Image.Dispose();

                        if (Go == true)
                        {
                            MatchNum++;                      //匹配到的个数自增
                            Matchscore1.Sort();
                            double tempScore = (double)Matchscore1[0];
                            MatchScores.Add((int)tempScore);
                            Matchscore1.Clear();
                            //以第二个特征为基准  计算
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2d);

                            HTuple hv_angleLL1 = null;
                            // The angle compares the line between the model centres of features 1
                            // and 2 with the line from feature 1's found position to feature 2's
                            // found position.
                            HOperatorSet.AngleLl(MyShapeMatchsAll[1].m_ModelY, MyShapeMatchsAll[1].m_ModelX,
                                MyShapeMatchsAll[2].m_ModelY, MyShapeMatchsAll[2].m_ModelX, matchRes_Y[i], matchRes_X[i],
                                moveY11, moveX11, out hv_angleLL1);

                            // The contour turns by that angle about feature 0's model centre and
                            // then moves by feature 0's own found offset, so the position comes
                            // from feature 0 and the angle from features 1 and 2.
                            HOperatorSet.HomMat2dRotate(hv_Mat2d, -(double)hv_angleLL1,
                                 MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2d, MyShapeMatchsAll[0].m_x[0] - MyShapeMatchsAll[0].m_ModelX,
                                MyShapeMatchsAll[0].m_y[0] - MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);

                            HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX,
                                MyModelParam.CounterPointsY, out CountersPX, out CountersPY);

                            if (MyModelParam.IsChekSecondPos == 1)
                            {
                                // The check searches feature 0's masked image from this result.
                                if (SecondMatch(MyShapeMatchsAll[0].m_Image, ref CountersPX, ref CountersPY, MyModelParam.SecondPosMinGray, MyModelParam.SecondPosMaxGray, i) == false)
                                {
                                    MatchNum--;
                                    MatchScores.RemoveAt(MatchScores.Count - 1);
                                    continue;
                                }
                            }
                            //将模板的中心变换来的点加到轮廓数组中
                            System.Array.Resize(ref AllCountersPX, k1 + MyModelParam.CounterPointsX.Length);
                            System.Array.Resize(ref AllCountersPY, k1 + MyModelParam.CounterPointsY.Length);

                            for (int n = k1; n < k1 + CountersPX.Length; n++)
                            {
                                AllCountersPX[n] = (CountersPX[n - k1]).D;
                                AllCountersPY[n] = (CountersPY[n - k1]).D;
                            }
                            k1 = AllCountersPX.Length;

                        }
                        GC.Collect();
                    }


                }
                else
                {
                    for (int i = 0; i < rectangles.Length; i++)
                    {
                        rectangles[i].Dispose();
                    }
                    MatchImage.Dispose();
                    Cross1.Dispose();
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }


                // Each of the first three features' images is disposed, then MatchImage itself, so
                // the caller must not use MatchImage after the call.
                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    MyShapeMatchsAll[i].m_Image.Dispose();
                }
                MatchImage.Dispose();
                Cross1.Dispose();
                GC.Collect();
                MatchResNums = MatchNum;
                return true;
            }
            catch (Exception ex)
            {
                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    MyShapeMatchsAll[i].m_Image.Dispose();
                }
                MatchImage.Dispose();
                Cross1.Dispose();

                MessageBox.Show(ex.Message);
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = null;
                return false;
            }
        }
        public bool LRAndAngleModelMatch(SerialModelParamIn MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage, int ModelIndex,
          out int MatchResNums, out double[] AllCountersPX, out double[] AllCountersPY, out System.Collections.ArrayList MatchScores)
        {
            // Runs the same three-feature flow as the overload that takes NewFTCX and NewFTCY,
            // without the initial window, so feature 1 always searches a copy of the full image.
            // The final transform is chosen the same way as in the second AngleModelMatch
            // overload.
            AllCountersPX = new double[50];
            AllCountersPY = new double[50];
            MatchScores = new System.Collections.ArrayList();
            int k1 = 0;

            bool Go = false;
            double MatchScore = MyModelParam.MatchScore / 100.0;
            double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
            double MatchGreediness = MyModelParam.Greediness;
            HTuple hv_Mat2D_Tran = null;      //描述模板的中心位置
            HTuple hv_Mat2d = null;	        //描述仿射变换的齐次矩阵	
            HTuple hv_MatchCenterX = null;	//匹配中心X坐标
            HTuple hv_MatchCenterY = null;	//匹配中心Y坐标
            HTuple CountersPX = null;	    //轮廓数组X坐标
            HTuple CountersPY = null;	    //轮廓数组Y坐标
            HTuple ModelY11 = null;
            HTuple ModelX11 = null;
            HTuple moveY11 = null;
            HTuple moveX11 = null;
            HTuple hv_AngleLL11 = null;
            HObject Cross1;
            HObject[] rectangles = new HObject[3];
            for (int i = 0; i < rectangles.Length; i++)
            {
                HOperatorSet.GenEmptyObj(out rectangles[i]);
            }
            HOperatorSet.GenEmptyObj(out Cross1);
            int MatchNum = 0;
            int FeatureCount = MyModelParam.FTCount;

            ArrayList ModelPX11 = new ArrayList();                  //计算主特征中心值与角度特征中心值的最长斜率
            ArrayList ModelPY11 = new ArrayList();
            for (int i = 0; i < MyModelParam.CounterPointsX.Length; i++)
            {
                ModelPX11.Add(MyModelParam.CounterPointsX[i]);
                ModelPY11.Add(MyModelParam.CounterPointsY[i]);
            }
            ModelPX11.Sort();
            ModelPY11.Sort();
            double ModelPX1 = (double)ModelPX11[0];
            double ModelPY1 = (double)ModelPY11[0];
            double ModelPX2 = (double)ModelPX11[ModelPX11.Count - 1];
            double ModelPY2 = (double)ModelPY11[ModelPY11.Count - 1];
            ModelPX11.Clear();
            ModelPY11.Clear();
            try
            {
                // With fewer than three features a message box using ServiceNotification shows the
                // notice and false is returned.
                if (FeatureCount < 3)
                {
                    MessageBox.Show("区分左右角度匹配需要至少3个搜索框", "提示", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }
                HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                MyShapeMatchsAll[1].m_Image.Dispose();
                // CopyImage gives feature 1 its own copy, so disposing it right after the main
                // search leaves MatchImage for the masked copies.
                HOperatorSet.CopyImage(MatchImage, out MyShapeMatchsAll[1].m_Image);

                bool SearchFirst = false;
                if (MyModelParam.M_IsMatchRegion == true)
                {
                    if (MyModelParam.M_nColumnNum == 1 || MyModelParam.M_nColumnNum == 2)            //单搜索框 or 多搜索框——搜索框排成一列
                    {
                        if (MyModelParam.MatchType == 1)
                        {
                            SearchFirst = MyShapeMatchsAll[1].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            SearchFirst = MyShapeMatchsAll[1].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                        }
                    }
                    else       //多搜索框——搜索框排成多行
                    {

                        if (MyModelParam.MatchType == 1)
                        {
                            SearchFirst = MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness);
                        }
                        else if (MyModelParam.MatchType == 2)
                        {
                            SearchFirst = MyShapeMatchsAll[1].NCCModelMatch(MatchScore, 0, MatchAngle);
                        }
                    }
                }
                else
                {
                    if (MyModelParam.MatchType == 1)
                    {
                        SearchFirst = MyShapeMatchsAll[1].ShapeModelMatchAll(MatchScore, 0, MatchAngle, MatchGreediness);
                    }
                    else if (MyModelParam.MatchType == 2)
                    {
                        SearchFirst = MyShapeMatchsAll[1].NCCModelMatchAll(MatchScore, 0, MatchAngle);
                    }
                }
                if (SearchFirst == true)
                {
                    MyShapeMatchsAll[1].m_Image.Dispose();
                    int MatchResNum = MyShapeMatchsAll[1].m_x.GetLength(0);
                    double[] matchRes_X = new double[MatchResNum];
                    double[] matchRes_Y = new double[MatchResNum];
                    double[] matchRes_Theta = new double[MatchResNum];
                    for (int i = 0; i < MatchResNum; i++)
                    {
                        ArrayList Matchscore1 = new ArrayList();
                        Go = true;

                        matchRes_X[i] = MyShapeMatchsAll[1].m_x[i];
                        matchRes_Y[i] = MyShapeMatchsAll[1].m_y[i];
                        matchRes_Theta[i] = MyShapeMatchsAll[1].m_angle[i];
                        Matchscore1.Add(MyShapeMatchsAll[1].m_score[i]);
                        //描述模板的中心取出来，做仿射变换
                        HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                            MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2D_Tran);
                        HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                            out hv_Mat2D_Tran);
                        double m_x = 0;
                        double m_y = 0;
                        double m_angle = 0;
                        HTuple hv_Row1 = null;
                        HTuple hv_Column1 = null;
                        HTuple hv_Row2 = null;
                        HTuple hv_Column2 = null;
                        HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_MatchCenterX, out hv_MatchCenterY);           //求在相机中的坐标
                        HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[0].m_ModelRegion, out hv_Row1, out hv_Column1, out hv_Row2, out hv_Column2);
                        int height;
                        int width;
                        if (MyModelParam.M_IsRouteMatch)
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + 25;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + 25;
                        }
                        else
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + (int)(ModelPY2 - ModelPY1) / 3;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + (int)(ModelPX2 - ModelPX1) / 3;
                        }


                        HOperatorSet.GenRectangle1(out rectangles[0], hv_MatchCenterY - height, hv_MatchCenterX - width, hv_MatchCenterY + height, hv_MatchCenterX + width);
                        Cross1.Dispose();
                        HOperatorSet.Complement(rectangles[0], out rectangles[0]);
                        HOperatorSet.PaintRegion(rectangles[0], MatchImage, out Cross1, 255, "fill");
                        HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                        rectangles[0].Dispose();
                        MyShapeMatchsAll[0].m_Image.Dispose();
                        MyShapeMatchsAll[0].m_Image = Cross1;

                        double MatchScore2 = MyModelParam.MatchScore2 / 100.0;
                        double MatchAngle2 = MyModelParam.MatchAngle2 * Math.PI / 180.0;
                        double MatchGreediness2 = MyModelParam.Greediness2;

                        if (MyShapeMatchsAll[0].ShapeModelMatch(MatchScore2, 0, MatchAngle2, MatchGreediness2) == true)
                        {
                            m_x = MyShapeMatchsAll[0].m_x[0];
                            m_y = MyShapeMatchsAll[0].m_y[0];
                            m_angle = MyShapeMatchsAll[0].m_angle[0];
                            Matchscore1.Add(MyShapeMatchsAll[0].m_score[0]);
                        }
                        else
                        {
                            Go = false;
                        }
                        HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[2].m_ModelX, MyShapeMatchsAll[2].m_ModelY, out hv_MatchCenterX, out hv_MatchCenterY);           //求在相机中的坐标
                        HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[2].m_ModelRegion, out hv_Row1, out hv_Column1, out hv_Row2, out hv_Column2);
                        if (MyModelParam.M_IsRouteMatch)
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + 25;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + 25;
                        }
                        else
                        {
                            height = (hv_Row2.I - hv_Row1.I) / 2 + (int)(ModelPY2 - ModelPY1) / 3;
                            width = (hv_Column2.I - hv_Column1.I) / 2 + (int)(ModelPX2 - ModelPX1) / 3;
                        }

                        HOperatorSet.GenRectangle1(out rectangles[2], hv_MatchCenterY - height, hv_MatchCenterX - width, hv_MatchCenterY + height, hv_MatchCenterX + width);
                        MyShapeMatchsAll[2].m_Image.Dispose();
                        HOperatorSet.Complement(rectangles[2], out rectangles[2]);
                        HOperatorSet.PaintRegion(rectangles[2], MatchImage, out MyShapeMatchsAll[2].m_Image, 255, "fill");
                        HOperatorSet.SetSystem("border_shape_models", "false");//在搜索图像域的搜索时不会返回部分出现在搜索区域边界上的目标，此处设置为false
                        rectangles[2].Dispose();
                        if (MyShapeMatchsAll[2].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                        {
                            int MatchResNum3 = MyShapeMatchsAll[2].m_x.GetLength(0);
                            m_x = MyShapeMatchsAll[2].m_x[0];
                            m_y = MyShapeMatchsAll[2].m_y[0];
                            m_angle = MyShapeMatchsAll[2].m_angle[0];
                            Matchscore1.Add(MyShapeMatchsAll[2].m_score[0]);
                            // ModelX11 and ModelY11 keep feature 2's predicted position, and
                            // moveX11 and moveY11 its found position.
                            ModelX11 = hv_MatchCenterX;//求得此时特征3在相机中的坐标
                            ModelY11 = hv_MatchCenterY;
                            moveX11 = m_x;
                            moveY11 = m_y;
                        }
                        else
                        {
                            Go = false;
                        }
                        MyShapeMatchsAll[2].m_Image.Dispose();

                        if (Go == true)
                        {
                            MatchNum++;                      //匹配到的个数自增
                            Matchscore1.Sort();
                            double tempScore = (double)Matchscore1[0];
                            MatchScores.Add((int)tempScore);
                            Matchscore1.Clear();
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2d);

                            // Route matching or a nonzero interval count takes the model-line
                            // angle path; otherwise the main pose is corrected by the deviation of
                            // feature 2.
                            if (MyModelParam.M_IsRouteMatch || MyModelParam.M_IntervalMatchNums != 0)
                            {
                                //第二---第三
                                HTuple hv_angleLL = null;
                                HOperatorSet.AngleLl(MyShapeMatchsAll[1].m_ModelY, MyShapeMatchsAll[1].m_ModelX,
                                    MyShapeMatchsAll[2].m_ModelY, MyShapeMatchsAll[2].m_ModelX, matchRes_Y[i], matchRes_X[i],
                                    moveY11, moveX11, out hv_angleLL);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, -(double)hv_angleLL,
                                     MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, MyShapeMatchsAll[0].m_x[0] - MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_y[0] - MyShapeMatchsAll[0].m_ModelY,
                                    out hv_Mat2d);
                            }
                            else	                                     //搜索图的时候使用此方法可能不精准
                            {

                                //主特征与副特征的夹角坐标
                                HOperatorSet.AngleLl(matchRes_Y[i], matchRes_X[i], moveY11, moveX11, matchRes_Y[i], matchRes_X[i],
                                    ModelY11, ModelX11, out hv_AngleLL11);

                                // This path rotates about feature 1's model centre by its matched
                                // angle change, moves to feature 1's found position, then turns by
                                // feature 2's deviation angle about that found position.
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, -((double)matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                                   MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2d);
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                                    out hv_Mat2d);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, (hv_AngleLL11),
                                       matchRes_X[i], matchRes_Y[i], out hv_Mat2d);
                            }

                            HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX,
                                MyModelParam.CounterPointsY, out CountersPX, out CountersPY);

                            if (MyModelParam.IsChekSecondPos == 1)
                            {
                                if (SecondMatch(MyShapeMatchsAll[0].m_Image, ref CountersPX, ref CountersPY, MyModelParam.SecondPosMinGray, MyModelParam.SecondPosMaxGray, i) == false)
                                {
                                    MatchNum--;
                                    MatchScores.RemoveAt(MatchScores.Count - 1);
                                    continue;
                                }
                            }
                            //将模板的中心变换来的点加到轮廓数组中
                            System.Array.Resize(ref AllCountersPX, k1 + MyModelParam.CounterPointsX.Length);
                            System.Array.Resize(ref AllCountersPY, k1 + MyModelParam.CounterPointsY.Length);

                            for (int n = k1; n < k1 + CountersPX.Length; n++)
                            {
                                AllCountersPX[n] = (CountersPX[n - k1]).D;
                                AllCountersPY[n] = (CountersPY[n - k1]).D;
                            }
                            k1 = AllCountersPX.Length;

                        }
                        GC.Collect();
                    }


                }
                else
                {
                    for (int i = 0; i < rectangles.Length; i++)
                    {
                        rectangles[i].Dispose();
                    }
                    MatchImage.Dispose();
                    Cross1.Dispose();
                    MatchResNums = 0;
                    AllCountersPX = null;
                    AllCountersPY = null;
                    return false;
                }


                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    MyShapeMatchsAll[i].m_Image.Dispose();
                }
                MatchImage.Dispose();
                Cross1.Dispose();
                GC.Collect();
                MatchResNums = MatchNum;
                return true;
            }
            catch (Exception ex)
            {
                for (int i = 0; i < rectangles.Length; i++)
                {
                    rectangles[i].Dispose();
                    MyShapeMatchsAll[i].m_Image.Dispose();
                }
                MatchImage.Dispose();
                Cross1.Dispose();

                MessageBox.Show(ex.Message);
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = null;
                return false;
            }
        }
        /// <summary>
        /// 多个模板执行自动工程
        /// </summary>
        public bool ModelMatchs(SerialMatchParam MyModelParam, ShapeMatchTool.ShapeMatch[] MyShapeMatchsAll, HalconDotNet.HObject MatchImage
            , out int MatchResNums, out System.Collections.ArrayList AllCountersPX, out System.Collections.ArrayList AllCountersPY,
            out System.Collections.ArrayList MatchScores)
        {
            // Runs one of four multi-feature modes chosen by MatchMode and returns each accepted
            // result's contour as its own double array in AllCountersPX and AllCountersPY. Every
            // search uses ShapeModelMatch with the main parameters, and windows are made with
            // ReduceDomain instead of painting. Any other MatchMode returns true with zero
            // results.
            try
            {
                AllCountersPX = new System.Collections.ArrayList();
                AllCountersPY = new System.Collections.ArrayList();
                MatchScores = new System.Collections.ArrayList();
                bool Go = false;
                double MatchScore = MyModelParam.MatchScore / 100.0;
                double MatchAngle = MyModelParam.MatchAngle * Math.PI / 180.0;
                double MatchGreediness = MyModelParam.Greediness;

                HTuple hv_Mat2D_Tran = new HTuple();      //描述模板的中心位置
                HTuple hv_Mat2d = new HTuple();	        //描述仿射变换的齐次矩阵	
                HTuple TuColumn = new HTuple();
                HTuple TuRow = new HTuple();
                HTuple CountersPX = new HTuple();	    //轮廓数组X坐标
                HTuple CountersPY = new HTuple();	    //轮廓数组Y坐标
                HTuple ModelX11 = new HTuple();
                HTuple ModelY11 = new HTuple();
                HTuple moveX11 = new HTuple();
                HTuple moveY11 = new HTuple();
                HTuple hv_AngleLL11 = new HTuple();

                HObject Cross1 = new HObject();
                HObject MatchImg1 = new HObject();
                // There are ten window and cross slots. A FeatureCount above 10 makes indexing
                // throw, which the catch turns into false.
                HObject[] RectangleTemples = new HObject[10];
                HObject[] regions = new HObject[10];
                for (int i = 0; i < regions.Length; i++)
                {
                    HOperatorSet.GenEmptyObj(out RectangleTemples[i]);
                    HOperatorSet.GenEmptyObj(out regions[i]);
                }

                int matchNum = 0;
                int FeatureCount = MyModelParam.FTCount;                                //判断特征个数

                // Mode 1: feature 0 is the main feature, and every other feature must also be
                // found near its predicted spot for a result to count.
                if (MyModelParam.MatchMode == 1)
                {                                 //只匹配一个特征，用于多组特征时
                    MyShapeMatchsAll[0].m_Image = MatchImage;                                 //设置主特征的图像源
                    if (MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                    {
                        int MatchResNum = MyShapeMatchsAll[0].m_x.GetLength(0);
                        double[] matchRes_X = new double[MatchResNum];
                        double[] matchRes_Y = new double[MatchResNum];
                        double[] matchRes_Theta = new double[MatchResNum];
                        for (int i = 0; i < MatchResNum; i++)
                        {
                            Go = true;

                            matchRes_X[i] = MyShapeMatchsAll[0].m_x[i];
                            matchRes_Y[i] = MyShapeMatchsAll[0].m_y[i];
                            matchRes_Theta[i] = MyShapeMatchsAll[0].m_angle[i];
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                                MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                out hv_Mat2D_Tran);

                            double m_x = 0;
                            double m_y = 0;
                            double m_angle = 0;
                            HTuple row1 = null;
                            HTuple col1 = null;
                            HTuple row2 = null;
                            HTuple col2 = null;
                            // With one feature the loop is skipped, and each main result is
                            // accepted as it is.
                            if (FeatureCount > 1)      //大于一个的时候才用，如果小于等于一个的时候就等于全图搜索了
                            {
                                for (int j = 1; j < FeatureCount; j++)
                                {
                                    HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[j].m_ModelX, MyShapeMatchsAll[j].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                                    HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                                    HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[j].m_ModelRegion, out row1, out col1, out row2, out col2);
                                    // The window half size is (model box + 50) / 2. A box 60 rows
                                    // high gives (60 + 50) / 2 = 55, a window 110 rows tall.
                                    int height = (row2.I - row1.I + 50) / 2;
                                    int width = (col2.I - col1.I + 50) / 2;
                                    HOperatorSet.GenRectangle1(out RectangleTemples[j], TuRow - height, TuColumn - width, TuRow + height, TuColumn + width);
                                    MatchImg1.Dispose();
                                    // ReduceDomain limits the search to the window without
                                    // changing pixel values, unlike the white painting in the
                                    // other methods.
                                    HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[j], out MatchImg1);
                                    MyShapeMatchsAll[j].m_Image = MatchImg1;                                 //设置主特征的图像源
                                    if (MyShapeMatchsAll[j].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                                    {
                                        int MatchResNum1 = MyShapeMatchsAll[j].m_x.GetLength(0);
                                        double[] matchRes_X1 = new double[MatchResNum1];
                                        double[] matchRes_Y1 = new double[MatchResNum1];
                                        double[] matchRes_Theta1 = new double[MatchResNum1];
                                        for (int k = 0; k < MatchResNum1; k++)
                                        {
                                            matchRes_X1[k] = MyShapeMatchsAll[j].m_x[k];
                                            matchRes_Y1[k] = MyShapeMatchsAll[j].m_y[k];
                                            matchRes_Theta1[k] = MyShapeMatchsAll[j].m_angle[k];
                                        }
                                        m_x = matchRes_X1[0];
                                        m_y = matchRes_Y1[0];
                                        m_angle = matchRes_Theta1[0];
                                        regions[j].Dispose();
                                        HOperatorSet.GenCrossContourXld(out regions[j], m_y, m_x, 50, m_angle);
                                    }
                                    else
                                    {
                                        // One missing feature clears Go for this result; the
                                        // remaining features are still searched.
                                        Go = false;
                                    }
                                }
                            }

                            if (Go == true)
                            {
                                matchNum++;                      //匹配到的个数自增
                                // The stored score is feature 0's alone, truncated to an int.
                                MatchScores.Add((int)MyShapeMatchsAll[0].m_score[i]);

                                //描述模板的中心取出来，做仿射变换
                                HOperatorSet.HomMat2dIdentity(out hv_Mat2d);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                                   MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                    out hv_Mat2d);
                                //将模板的中心变换来的点加到轮廓数组中
                                HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX,
                                    MyModelParam.CounterPointsY, out CountersPX, out CountersPY);
                                // ToDArr turns each transformed contour into a double array, and
                                // each result adds its own entry to the lists.
                                AllCountersPX.Add(CountersPX.ToDArr());
                                AllCountersPY.Add(CountersPY.ToDArr());
                            }
                        }

                        System.GC.Collect();
                    }
                    else
                    {
                        MessageBox.Show("匹配失败，请重新注册模板或调整匹配参数");
                        MatchResNums = 0;
                        AllCountersPX = null;
                        AllCountersPY = null;
                        return false;
                    }
                }

                else if (MyModelParam.MatchMode == 2)
                {
                    // Mode 2: feature 1 is the main feature and feature 0 the left/right check; at
                    // least two features.
                    if (FeatureCount < 2)
                    {
                        MessageBox.Show("区分左右匹配需要至少2个搜索框");
                        MatchResNums = 0;
                        AllCountersPX = null;
                        AllCountersPY = null;
                        return false;
                    }
                    MyShapeMatchsAll[1].m_Image = MatchImage;
                    if (MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)       //进行左右匹配
                    {
                        int MatchResNum = MyShapeMatchsAll[1].m_x.GetLength(0);
                        double[] matchRes_X = new double[MatchResNum];
                        double[] matchRes_Y = new double[MatchResNum];
                        double[] matchRes_Theta = new double[MatchResNum];
                        for (int i = 0; i < MatchResNum; i++)
                        {
                            Go = true;
                            matchRes_X[i] = MyShapeMatchsAll[1].m_x[i];
                            matchRes_Y[i] = MyShapeMatchsAll[1].m_y[i];
                            matchRes_Theta[i] = MyShapeMatchsAll[1].m_angle[i];
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                                MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                                out hv_Mat2D_Tran);

                            double m_x = 0;
                            double m_y = 0;
                            double m_angle = 0;
                            HTuple row1 = null;
                            HTuple col1 = null;
                            HTuple row2 = null;
                            HTuple col2 = null;
                            HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                            HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                            HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[0].m_ModelRegion, out row1, out col1, out row2, out col2);
                            int height = (row2.I - row1.I + 50) / 2;
                            int width = (col2.I - col1.I + 50) / 2;
                            HOperatorSet.GenRectangle1(out RectangleTemples[0], TuRow - height, TuColumn - width, TuRow + height, TuColumn + width);
                            MatchImg1.Dispose();
                            HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[0], out MatchImg1);
                            MyShapeMatchsAll[0].m_Image = MatchImg1;

                            if (MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                            {
                                int MatchResNum1 = MyShapeMatchsAll[0].m_x.GetLength(0);
                                double[] matchRes_X1 = new double[MatchResNum1];
                                double[] matchRes_Y1 = new double[MatchResNum1];
                                double[] matchRes_Theta1 = new double[MatchResNum1];

                                for (int j = 0; j < MatchResNum1; j++)
                                {
                                    matchRes_X1[j] = MyShapeMatchsAll[0].m_x[j];
                                    matchRes_Y1[j] = MyShapeMatchsAll[0].m_y[j];
                                    matchRes_Theta1[j] = MyShapeMatchsAll[0].m_angle[j];
                                }
                                m_x = matchRes_X1[0];
                                m_y = matchRes_Y1[0];
                                m_angle = matchRes_Theta1[0];
                                regions[0].Dispose();
                                HOperatorSet.GenCrossContourXld(out regions[0], m_y, m_x, 50, m_angle);
                            }
                            else
                            {
                                Go = false;
                            }

                            if (FeatureCount > 2)      //大于2个的时候才用，先左右后角度定位
                            {

                                // This loop covers features 2 through FeatureCount-2, so mode 2
                                // does not search the last feature.
                                for (int j = 2; j < FeatureCount - 1; j++)                //每个特征都作为参考模板
                                {
                                    HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[j].m_ModelX, MyShapeMatchsAll[j].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                                    HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                                    HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[j].m_ModelRegion, out row1, out col1, out row2, out col2);
                                    height = (row2.I - row1.I + 50) / 2;
                                    width = (col2.I - col1.I + 50) / 2;
                                    HOperatorSet.GenRectangle1(out RectangleTemples[j], TuRow - height, TuColumn - width, TuRow + height, TuColumn + width);
                                    MatchImg1.Dispose();
                                    HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[j], out MatchImg1);
                                    MyShapeMatchsAll[j].m_Image = MatchImg1;                                 //设置主特征的图像源
                                    if (MyShapeMatchsAll[j].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                                    {
                                        int MatchResNum1 = MyShapeMatchsAll[j].m_x.GetLength(0);
                                        double[] matchRes_X1 = new double[MatchResNum1];
                                        double[] matchRes_Y1 = new double[MatchResNum1];
                                        double[] matchRes_Theta1 = new double[MatchResNum1];
                                        for (int k = 0; k < MatchResNum1; k++)
                                        {
                                            matchRes_X1[k] = MyShapeMatchsAll[j].m_x[k];
                                            matchRes_Y1[k] = MyShapeMatchsAll[j].m_y[k];
                                            matchRes_Theta1[k] = MyShapeMatchsAll[j].m_angle[k];
                                        }
                                        m_x = matchRes_X1[0];
                                        m_y = matchRes_Y1[0];
                                        m_angle = matchRes_Theta1[0];
                                        regions[j].Dispose();
                                        HOperatorSet.GenCrossContourXld(out regions[j], m_y, m_x, 50, m_angle);
                                    }
                                    else
                                    {
                                        Go = false;
                                    }
                                }
                            }

                            if (Go == true)
                            {
                                matchNum++;                      //匹配到的个数自增
                                MatchScores.Add((int)MyShapeMatchsAll[1].m_score[i]);
                                //描述模板的中心取出来，做仿射变换
                                HOperatorSet.HomMat2dIdentity(out hv_Mat2d);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                                   MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2d);
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                                    out hv_Mat2d);
                                //将模板的中心变换来的点加到轮廓数组中
                                HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX,
                                    MyModelParam.CounterPointsY, out CountersPX, out CountersPY);
                                AllCountersPX.Add(CountersPX.ToDArr());
                                AllCountersPY.Add(CountersPY.ToDArr());
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("匹配失败，请重新注册模板或调整匹配参数");
                        MatchResNums = 0;
                        AllCountersPX = null;
                        AllCountersPY = null;
                        return false;
                    }

                }
                else if (MyModelParam.MatchMode == 3)
                {
                    // Mode 3: feature 0 is the main feature and the last feature supplies the
                    // angle; at least two features.
                    if (FeatureCount < 2)
                    {
                        MessageBox.Show("区分角度匹配需要至少2个搜索框");
                        MatchResNums = 0;
                        AllCountersPX = null;
                        AllCountersPY = null;
                        return false;
                    }
                    MyShapeMatchsAll[0].m_Image = MatchImage;
                    if (MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                    {
                        int MatchResNum = MyShapeMatchsAll[0].m_x.GetLength(0);
                        double[] matchRes_X = new double[MatchResNum];
                        double[] matchRes_Y = new double[MatchResNum];
                        double[] matchRes_Theta = new double[MatchResNum];
                        for (int i = 0; i < MatchResNum; i++)
                        {
                            Go = true;

                            matchRes_X[i] = MyShapeMatchsAll[0].m_x[i];
                            matchRes_Y[i] = MyShapeMatchsAll[0].m_y[i];
                            matchRes_Theta[i] = MyShapeMatchsAll[0].m_angle[i];
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                                MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                out hv_Mat2D_Tran);

                            double m_x = 0;
                            double m_y = 0;
                            double m_angle = 0;
                            HTuple row1 = null;
                            HTuple col1 = null;
                            HTuple row2 = null;
                            HTuple col2 = null;
                            HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[FeatureCount - 1].m_ModelX, MyShapeMatchsAll[FeatureCount - 1].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                            HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                            HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[FeatureCount - 1].m_ModelRegion, out row1, out col1, out row2, out col2);
                            // The angle feature gets a wider window: (box + 300) / 2, so a box 60
                            // rows high gives a half height of 180 and a window 360 rows tall.
                            int height = (row2.I - row1.I + 300) / 2;
                            int width = (col2.I - col1.I + 300) / 2;

                            HOperatorSet.GenRectangle1(out RectangleTemples[FeatureCount - 1], TuRow - height
                                , TuColumn - width, TuRow + height, TuColumn + width);
                            MatchImg1.Dispose();
                            HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[FeatureCount - 1], out MatchImg1);
                            MyShapeMatchsAll[FeatureCount - 1].m_Image = MatchImg1;

                            if (MyShapeMatchsAll[FeatureCount - 1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                            {
                                int MatchResNum1 = MyShapeMatchsAll[FeatureCount - 1].m_x.GetLength(0);
                                double[] matchRes_X1 = new double[MatchResNum1];
                                double[] matchRes_Y1 = new double[MatchResNum1];
                                double[] matchRes_Theta1 = new double[MatchResNum1];
                                for (int j = 0; j < MatchResNum1; j++)
                                {
                                    matchRes_X1[j] = MyShapeMatchsAll[FeatureCount - 1].m_x[j];
                                    matchRes_Y1[j] = MyShapeMatchsAll[FeatureCount - 1].m_y[j];
                                    matchRes_Theta1[j] = MyShapeMatchsAll[FeatureCount - 1].m_angle[j];
                                }
                                m_x = matchRes_X1[0];
                                m_y = matchRes_Y1[0];
                                m_angle = matchRes_Theta1[0];
                                regions[FeatureCount - 1].Dispose();
                                HOperatorSet.GenCrossContourXld(out regions[FeatureCount - 1], m_y, m_x, 50, m_angle);
                                // The predicted and found positions of the angle feature, used for
                                // the deviation angle below.
                                ModelX11 = TuColumn;    //求得此时特征2在相机中的坐标
                                ModelY11 = TuRow;
                                moveX11 = matchRes_X1[0];
                                moveY11 = matchRes_Y1[0];
                            }
                            else
                            {
                                Go = false;
                            }

                            if (FeatureCount > 2)      //大于2个的时候才用，先左右后角度定位
                            {
                                // The middle features 1 to FeatureCount-2 must each be found as
                                // well.
                                for (int j = 1; j < FeatureCount - 1; j++)                //第一个跳过，最后一个是低于的
                                {
                                    HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[j].m_ModelX, MyShapeMatchsAll[j].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                                    HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                                    HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[j].m_ModelRegion, out row1, out col1, out row2, out col2);
                                    height = (row2.I - row1.I + 50) / 2;
                                    width = (col2.I - col1.I + 50) / 2;
                                    HOperatorSet.GenRectangle1(out RectangleTemples[j], TuRow - height, TuColumn - width, TuRow + height, TuColumn + width);

                                    MatchImg1.Dispose();
                                    HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[j], out MatchImg1);
                                    MyShapeMatchsAll[j].m_Image = MatchImg1;                                 //设置主特征的图像源
                                    if (MyShapeMatchsAll[j].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                                    {
                                        int MatchResNum1 = MyShapeMatchsAll[j].m_x.GetLength(0);
                                        double[] matchRes_X1 = new double[MatchResNum1];
                                        double[] matchRes_Y1 = new double[MatchResNum1];
                                        double[] matchRes_Theta1 = new double[MatchResNum1];
                                        for (int k = 0; k < MatchResNum1; k++)
                                        {
                                            matchRes_X1[k] = MyShapeMatchsAll[j].m_x[k];
                                            matchRes_Y1[k] = MyShapeMatchsAll[j].m_y[k];
                                            matchRes_Theta1[k] = MyShapeMatchsAll[j].m_angle[k];
                                        }
                                        m_x = matchRes_X1[0];
                                        m_y = matchRes_Y1[0];
                                        m_angle = matchRes_Theta1[0];
                                        regions[j].Dispose();
                                        HOperatorSet.GenCrossContourXld(out regions[j], m_y, m_x, 50, m_angle);
                                    }
                                    else
                                    {
                                        Go = false;
                                    }
                                }
                            }

                            if (Go == true)
                            {
                                matchNum++;                      //匹配到的个数自增
                                MatchScores.Add((int)MyShapeMatchsAll[0].m_score[i]);
                                // The deviation angle is measured from the main result between the
                                // found and the predicted directions of the last feature.
                                HOperatorSet.AngleLl(matchRes_Y[i], matchRes_X[i],
                                            moveY11, moveX11, matchRes_Y[i], matchRes_X[i],
                                            ModelY11, ModelX11, out hv_AngleLL11);
                                //描述模板的中心取出来，做仿射变换
                                HOperatorSet.HomMat2dIdentity(out hv_Mat2d);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, -(matchRes_Theta[i] - MyShapeMatchsAll[0].m_ModelAngle),
                                    MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out hv_Mat2d);
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[0].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[0].m_ModelY,
                                    out hv_Mat2d);
                                // The extra rotation about the main result's found position
                                // applies that deviation after the usual pose transform.
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, hv_AngleLL11,
                                         matchRes_X[i], matchRes_Y[i], out hv_Mat2d);
                                //将模板的中心变换来的点加到轮廓数组中
                                HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX,
                                    MyModelParam.CounterPointsY, out CountersPX, out CountersPY);
                                AllCountersPX.Add(CountersPX.ToDArr());
                                AllCountersPY.Add(CountersPY.ToDArr());

                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("匹配失败，请重新注册模板或调整匹配参数");
                        MatchResNums = 0;
                        AllCountersPX = null;
                        AllCountersPY = null;
                        return false;
                    }
                }
                else if (MyModelParam.MatchMode == 4)
                {
                    // Mode 4: feature 1 is the main feature, feature 0 the left/right check and
                    // the last feature the angle; at least three features.
                    if (FeatureCount < 3)
                    {
                        MessageBox.Show("区分左右角度匹配需要至少3个搜索框");
                        MatchResNums = 0;
                        AllCountersPX = null;
                        AllCountersPY = null;
                        return false;
                    }
                    MyShapeMatchsAll[1].m_Image = MatchImage;
                    if (MyShapeMatchsAll[1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                    {
                        int MatchResNum = MyShapeMatchsAll[1].m_x.GetLength(0);
                        double[] matchRes_X = new double[MatchResNum];
                        double[] matchRes_Y = new double[MatchResNum];
                        double[] matchRes_Theta = new double[MatchResNum];
                        HObject hoRegion = new HObject();
                        for (int i = 0; i < MatchResNum; i++)
                        {
                            Go = true;

                            matchRes_X[i] = MyShapeMatchsAll[1].m_x[i];
                            matchRes_Y[i] = MyShapeMatchsAll[1].m_y[i];
                            matchRes_Theta[i] = MyShapeMatchsAll[1].m_angle[i];
                            //描述模板的中心取出来，做仿射变换
                            HOperatorSet.HomMat2dIdentity(out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dRotate(hv_Mat2D_Tran, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                                MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2D_Tran);
                            HOperatorSet.HomMat2dTranslate(hv_Mat2D_Tran, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                                out hv_Mat2D_Tran);

                            double m_x = 0;
                            double m_y = 0;
                            double m_angle = 0;
                            HTuple row1 = null;
                            HTuple col1 = null;
                            HTuple row2 = null;
                            HTuple col2 = null;
                            HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[0].m_ModelX, MyShapeMatchsAll[0].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                            HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                            HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[0].m_ModelRegion, out row1, out col1, out row2, out col2);
                            int height = (row2.I - row1.I + 50) / 2;
                            int width = (col2.I - col1.I + 50) / 2;
                            HOperatorSet.GenRectangle1(out RectangleTemples[0], TuRow - height, TuColumn - width, TuRow + height, TuColumn + width);


                            MatchImg1.Dispose();
                            HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[0], out MatchImg1);
                            MyShapeMatchsAll[0].m_Image = MatchImg1;

                            if (MyShapeMatchsAll[0].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                            {
                                int MatchResNum1 = MyShapeMatchsAll[0].m_x.GetLength(0);
                                double[] matchRes_X1 = new double[MatchResNum1];
                                double[] matchRes_Y1 = new double[MatchResNum1];
                                double[] matchRes_Theta1 = new double[MatchResNum1];
                                for (int j = 0; j < MatchResNum1; j++)
                                {
                                    matchRes_X1[j] = MyShapeMatchsAll[0].m_x[j];
                                    matchRes_Y1[j] = MyShapeMatchsAll[0].m_y[j];
                                    matchRes_Theta1[j] = MyShapeMatchsAll[0].m_angle[j];
                                }
                                m_x = matchRes_X1[0];
                                m_y = matchRes_Y1[0];
                                m_angle = matchRes_Theta1[0];
                                regions[0].Dispose();
                                HOperatorSet.GenCrossContourXld(out regions[0], m_y, m_x, 50, m_angle);
                            }
                            else
                            {
                                Go = false;
                            }


                            HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[FeatureCount - 1].m_ModelX, MyShapeMatchsAll[FeatureCount - 1].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                            HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                            HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[FeatureCount - 1].m_ModelRegion, out row1, out col1, out row2, out col2);
                            // The angle feature gets the same wider window as in mode 3.
                            height = (row2.I - row1.I + 300) / 2;
                            width = (col2.I - col1.I + 300) / 2;
                            HOperatorSet.GenRectangle1(out RectangleTemples[FeatureCount - 1], TuRow - height, TuColumn - width, TuRow + height, TuColumn + width);

                            MatchImg1.Dispose();
                            HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[FeatureCount - 1], out MatchImg1);
                            MyShapeMatchsAll[FeatureCount - 1].m_Image = MatchImg1;

                            if (MyShapeMatchsAll[FeatureCount - 1].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                            {
                                int MatchResNum1 = MyShapeMatchsAll[FeatureCount - 1].m_x.GetLength(0);
                                double[] matchRes_X1 = new double[MatchResNum1];
                                double[] matchRes_Y1 = new double[MatchResNum1];
                                double[] matchRes_Theta1 = new double[MatchResNum1];
                                for (int j = 0; j < MatchResNum1; j++)
                                {
                                    matchRes_X1[j] = MyShapeMatchsAll[FeatureCount - 1].m_x[j];
                                    matchRes_Y1[j] = MyShapeMatchsAll[FeatureCount - 1].m_y[j];
                                    matchRes_Theta1[j] = MyShapeMatchsAll[FeatureCount - 1].m_angle[j];
                                }
                                m_x = matchRes_X1[0];
                                m_y = matchRes_Y1[0];
                                m_angle = matchRes_Theta1[0];
                                regions[FeatureCount - 1].Dispose();
                                HOperatorSet.GenCrossContourXld(out regions[FeatureCount - 1], m_y, m_x, 50, m_angle);
                                ModelX11 = TuColumn;    //求得此时特征2在相机中的坐标
                                ModelY11 = TuRow;
                                moveX11 = matchRes_X1[0];
                                moveY11 = matchRes_Y1[0];
                            }
                            else
                            {
                                Go = false;
                            }

                            // Middle features exist only with more than three features; j starts
                            // at 2 because features 0 and 1 were handled above.
                            if (FeatureCount > 3)      //大于3个的时候才用，先左右后角度定位
                            {
                                for (int j = 2; j < FeatureCount - 1; j++)                //第1个右箭头和第FeatureCount - 1个往下小箭头，这两个不要
                                {
                                    HOperatorSet.AffineTransPoint2d(hv_Mat2D_Tran, MyShapeMatchsAll[j].m_ModelX, MyShapeMatchsAll[j].m_ModelY, out TuColumn, out TuRow); //求在相机中的坐标
                                    HOperatorSet.GenCrossContourXld(out Cross1, TuRow, TuColumn, 50, 0);
                                    HOperatorSet.SmallestRectangle1(MyShapeMatchsAll[j].m_ModelRegion, out row1, out col1, out row2, out col2);
                                    height = (row2.I - row1.I + 50) / 2;
                                    width = (col2.I - col1.I + 50) / 2;
                                    HOperatorSet.GenRectangle1(out RectangleTemples[j], TuRow - height, TuColumn - width, TuRow + height, TuColumn + width);

                                    MatchImg1.Dispose();
                                    HOperatorSet.ReduceDomain(MatchImage, RectangleTemples[j], out MatchImg1);
                                    MyShapeMatchsAll[j].m_Image = MatchImg1;                                 //设置主特征的图像源
                                    if (MyShapeMatchsAll[j].ShapeModelMatch(MatchScore, 0, MatchAngle, MatchGreediness) == true)
                                    {
                                        int MatchResNum1 = MyShapeMatchsAll[j].m_x.GetLength(0);
                                        double[] matchRes_X1 = new double[MatchResNum1];
                                        double[] matchRes_Y1 = new double[MatchResNum1];
                                        double[] matchRes_Theta1 = new double[MatchResNum1];
                                        for (int k = 0; k < MatchResNum1; k++)
                                        {
                                            matchRes_X1[k] = MyShapeMatchsAll[j].m_x[k];
                                            matchRes_Y1[k] = MyShapeMatchsAll[j].m_y[k];
                                            matchRes_Theta1[k] = MyShapeMatchsAll[j].m_angle[k];
                                        }
                                        m_x = matchRes_X1[0];
                                        m_y = matchRes_Y1[0];
                                        m_angle = matchRes_Theta1[0];
                                        regions[j].Dispose();
                                        HOperatorSet.GenCrossContourXld(out regions[j], m_y, m_x, 50, m_angle);
                                    }
                                    else
                                    {
                                        Go = false;
                                    }
                                }
                            }

                            if (Go == true)
                            {
                                matchNum++;                                                                  //匹配到的个数自增
                                MatchScores.Add((int)MyShapeMatchsAll[1].m_score[i]);        //保存分数
                                HOperatorSet.GenRectangle2ContourXld(out hoRegion, matchRes_Y[i], matchRes_X[i], new HTuple(matchRes_Theta[i]), 100, 100);

                                HOperatorSet.AngleLl(matchRes_Y[i], matchRes_X[i],
                                     moveY11, moveX11, matchRes_Y[i], matchRes_X[i],
                                     ModelY11, ModelX11, out hv_AngleLL11);

                                //描述模板的中心取出来，做仿射变换
                                HOperatorSet.HomMat2dIdentity(out hv_Mat2d);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, -(matchRes_Theta[i] - MyShapeMatchsAll[1].m_ModelAngle),
                                    MyShapeMatchsAll[1].m_ModelX, MyShapeMatchsAll[1].m_ModelY, out hv_Mat2d);   //修正模板位置
                                HOperatorSet.HomMat2dTranslate(hv_Mat2d, matchRes_X[i] - MyShapeMatchsAll[1].m_ModelX, matchRes_Y[i] - MyShapeMatchsAll[1].m_ModelY,
                                    out hv_Mat2d);
                                HOperatorSet.HomMat2dRotate(hv_Mat2d, hv_AngleLL11,
                                         matchRes_X[i], matchRes_Y[i], out hv_Mat2d);
                                HOperatorSet.AffineTransPoint2d(hv_Mat2d, MyModelParam.CounterPointsX, MyModelParam.CounterPointsY, out CountersPX, out CountersPY);

                                //将模板的中心变换来的点加到轮廓数组中
                                double[] PointsX = new double[MyModelParam.CounterPointsX.Length];
                                double[] PointsY = new double[MyModelParam.CounterPointsX.Length];
                                // Mode 4 copies the points one by one into arrays sized by the
                                // contour length, where the other modes use ToDArr.
                                for (int n = 0; n < PointsX.Length; n++)
                                {
                                    PointsX[n] = CountersPX[n].D;
                                    PointsY[n] = CountersPY[n].D;
                                }
                                AllCountersPX.Add(PointsX);
                                AllCountersPY.Add(PointsY);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("匹配失败，请重新注册模板或调整匹配参数");
                        MatchResNums = 0;
                        AllCountersPX = null;
                        AllCountersPY = null;
                        return false;
                    }
                }

                // Reached by every mode that did not return early, unknown MatchMode values
                // included.
                System.GC.Collect();
                MatchResNums = matchNum;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception shows its message and returns false with every output null.
                MessageBox.Show(ex.Message);
                MatchResNums = 0;
                AllCountersPX = null;
                AllCountersPY = null;
                MatchScores = null;
                return false;
            }
        }
    }
}
