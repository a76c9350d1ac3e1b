// Stand-in for HALCON's HOperatorSet (HalconDotNet), which no registry here serves: the operators
// the library calls, each computing its result from its input. Coordinates: row is y (down),
// column is x; angles are radians, counterclockwise on screen. Operators that read grey values
// use an image's first channel. Regions are never clipped to the image (clip_region "false").
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        static readonly Dictionary<string, string> system = new Dictionary<string, string>();

        public static void SetSystem(HTuple name, HTuple value) { lock (system) system[name.S] = value.S; }

        internal static string GetSystem(string name, string standard)
        {
            lock (system) return system.TryGetValue(name, out string v) ? v : standard;
        }

        static HObject Each(HObject o, Func<object, object> f) => new HObject(o.Elements.Select(f).ToList());
        static ImageData Img(HObject o) => (ImageData)o.Elements[0];
        static RegionData RegionOf(object e) => e is ImageData i ? i.Domain : (RegionData)e;
        static IEnumerable<RegionData> Regions(HObject o) => o.Elements.Select(RegionOf);
        static HObject One(object e) => new HObject(new List<object> { e });

        public static void GenEmptyObj(out HObject emptyObject) { emptyObject = new HObject(new List<object>()); }
        public static void CopyObj(HObject objects, out HObject objectsSelected, HTuple index, HTuple number) { objectsSelected = objects.CopyObj(index, number); }
        public static void CountObj(HObject objects, out HTuple number) { number = objects.Elements.Count; }

        // ---- images ----

        static byte[] Read(IntPtr p, int n)
        {
            var b = new byte[n];
            Marshal.Copy(p, b, 0, n);
            return b;
        }

        /// <summary>
        /// The type argument is ignored and width*height bytes are always read as a
        /// one-byte-per-pixel image, whereas HALCON builds an image of the pixel type named, such
        /// as uint2 or real.
        /// </summary>
        public static void GenImage1(out HObject image, HTuple type, HTuple width, HTuple height, HTuple pixelPointer)
        {
            image = One(new ImageData(width, height, new[] { Read(pixelPointer, width * height) }));
        }

        /// <summary>
        /// As in GenImage1, type is ignored and each of the three channels is read as width*height
        /// bytes.
        /// </summary>
        public static void GenImage3(out HObject image3, HTuple type, HTuple width, HTuple height, HTuple pixelPointerRed, HTuple pixelPointerGreen, HTuple pixelPointerBlue)
        {
            int n = width * height;
            image3 = One(new ImageData(width, height, new[] { Read(pixelPointerRed, n), Read(pixelPointerGreen, n), Read(pixelPointerBlue, n) }));
        }

        // Reads interleaved pixels in the channel order colorFormat names ("bgr", "rgb"). Rows are
        // padded to a multiple of alignment bytes; 0 stands for 4, the padding of a bitmap.
        public static void GenImageInterleaved(out HObject imageRGB, HTuple pixelPointer, HTuple colorFormat, HTuple originalWidth, HTuple originalHeight,
            HTuple alignment, HTuple type, HTuple imageWidth, HTuple imageHeight, HTuple startRow, HTuple startColumn, HTuple bitsPerChannel, HTuple bitShift)
        {
            // Three bytes per pixel are assumed whatever colorFormat names, and type,
            // bitsPerChannel and bitShift are ignored; HALCON also reads four-byte formats such as
            // bgrx or rgbx.
            int ow = originalWidth, oh = originalHeight, a = alignment.I > 0 ? alignment.I : 4;
            int stride = (ow * 3 + a - 1) / a * a;
            int w = imageWidth.I > 0 ? imageWidth.I : ow, h = imageHeight.I > 0 ? imageHeight.I : oh;
            byte[] src = Read(pixelPointer, stride * oh);
            byte[][] planes = "rgb".Select(ch =>
            {
                int k = colorFormat.S.IndexOf(ch);
                var p = new byte[w * h];
                for (int r = 0; r < h; r++)
                    for (int c = 0; c < w; c++)
                        p[r * w + c] = src[(r + startRow.I) * stride + (c + startColumn.I) * 3 + k];
                return p;
            }).ToArray();
            imageRGB = One(new ImageData(w, h, planes));
        }

        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
        {
            ImageData im = Img(image);
            pointer = image.Pin(im.Planes[0]);
            // The type is always reported as byte here, while HALCON reports the image's actual
            // pixel type; GetImagePointer3 below does the same.
            type = "byte"; width = im.Width; height = im.Height;
        }

        public static void GetImagePointer3(HObject imageRGB, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height)
        {
            ImageData im = Img(imageRGB);
            if (im.Planes.Length != 3) throw new InvalidOperationException("GetImagePointer3 needs a three-channel image");
            pointerRed = imageRGB.Pin(im.Planes[0]);
            pointerGreen = imageRGB.Pin(im.Planes[1]);
            pointerBlue = imageRGB.Pin(im.Planes[2]);
            type = "byte"; width = im.Width; height = im.Height;
        }

        public static void CountChannels(HObject multiChannelImage, out HTuple channels) { channels = Img(multiChannelImage).Planes.Length; }

        public static void CopyImage(HObject image, out HObject dupImage)
        {
            dupImage = Each(image, e => { var im = (ImageData)e; return new ImageData(im.Width, im.Height, im.Planes.Select(p => (byte[])p.Clone()).ToArray(), im.Domain); });
        }

        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            RegionData reg = Regions(region).First();
            imageReduced = Each(image, e =>
            {
                var im = (ImageData)e;
                return new ImageData(im.Width, im.Height, im.Planes, new RegionData(0, 0, im.Height - 1, im.Width - 1, reg.Contains));
            });
        }

        public static void FullDomain(HObject image, out HObject imageFull)
        {
            imageFull = Each(image, e => { var im = (ImageData)e; return new ImageData(im.Width, im.Height, im.Planes); });
        }

        public static void PaintRegion(HObject region, HObject image, out HObject imageResult, HTuple grayval, HTuple type)
        {
            // The type argument is ignored, so the whole region is always filled; in HALCON the
            // margin type paints only the region's outline.
            RegionData reg = Regions(region).First();
            imageResult = Each(image, e =>
            {
                var im = (ImageData)e;
                byte[][] planes = im.Planes.Select(p => (byte[])p.Clone()).ToArray();
                for (int r = 0; r < im.Height; r++)
                    for (int c = 0; c < im.Width; c++)
                        if (reg.Contains(r, c))
                            foreach (byte[] p in planes) p[r * im.Width + c] = (byte)grayval.I;
                return new ImageData(im.Width, im.Height, planes, im.Domain);
            });
        }

        static int Mirror(int i, int n) => i < 0 ? Math.Min(-i - 1, n - 1) : i >= n ? Math.Max(2 * n - i - 1, 0) : i;

        // Gives f each pixel with the sum, minimum and maximum of its maskHeight x maskWidth
        // neighbourhood (mirrored at the border) and the mask's size.
        static HObject Mask(HObject image, HTuple maskHeight, HTuple maskWidth, Func<int, int, int, int, int, byte> f)
        {
            int mh = (int)Math.Round(maskHeight.D), mw = (int)Math.Round(maskWidth.D);
            return Each(image, e =>
            {
                var im = (ImageData)e;
                byte[][] planes = im.Planes.Select(p =>
                {
                    var o = new byte[p.Length];
                    for (int r = 0; r < im.Height; r++)
                        for (int c = 0; c < im.Width; c++)
                        {
                            int sum = 0, min = 255, max = 0;
                            for (int dr = -(mh - 1) / 2; dr <= mh / 2; dr++)
                                for (int dc = -(mw - 1) / 2; dc <= mw / 2; dc++)
                                {
                                    int v = p[Mirror(r + dr, im.Height) * im.Width + Mirror(c + dc, im.Width)];
                                    sum += v; min = Math.Min(min, v); max = Math.Max(max, v);
                                }
                            o[r * im.Width + c] = f(p[r * im.Width + c], sum, min, max, mh * mw);
                        }
                    return o;
                }).ToArray();
                return new ImageData(im.Width, im.Height, planes, im.Domain);
            });
        }

        public static void MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight)
        {
            imageMean = Mask(image, maskHeight, maskWidth, (v, sum, min, max, n) => (byte)((sum + n / 2) / n));
        }

        public static void Emphasize(HObject image, out HObject imageEmphasize, HTuple maskWidth, HTuple maskHeight, HTuple factor)
        {
            double k = factor.D;
            imageEmphasize = Mask(image, maskHeight, maskWidth,
                (v, sum, min, max, n) => (byte)Math.Max(0, Math.Min(255, Math.Round((v - (double)sum / n) * k + v))));
        }

        public static void GrayErosionShape(HObject image, out HObject imageMin, HTuple maskHeight, HTuple maskWidth, HTuple maskShape)
        {
            // maskShape is ignored, so the neighbourhood is always the full rectangle; HALCON also
            // offers octagon and rhombus masks.
            imageMin = Mask(image, maskHeight, maskWidth, (v, sum, min, max, n) => (byte)min);
        }

        public static void GrayDilationShape(HObject image, out HObject imageMax, HTuple maskHeight, HTuple maskWidth, HTuple maskShape)
        {
            // As in GrayErosionShape, maskShape is ignored and a full rectangle is used.
            imageMax = Mask(image, maskHeight, maskWidth, (v, sum, min, max, n) => (byte)max);
        }

        // Writes image.<format> with System.Drawing; only "jpeg" is read by the library.
        public static void WriteImage(HObject image, HTuple format, HTuple fillColor, HTuple fileName)
        {
            // Only jpeg is written, fillColor is ignored and .jpg is always appended to fileName;
            // HALCON's write_image handles many more formats, such as png, tiff and bmp.
            if (format.S != "jpeg") throw new NotSupportedException("format " + format.S);
            ImageData im = Img(image);
            using (var bmp = new Bitmap(im.Width, im.Height, PixelFormat.Format24bppRgb))
            {
                for (int r = 0; r < im.Height; r++)
                    for (int c = 0; c < im.Width; c++)
                    {
                        int i = r * im.Width + c;
                        bmp.SetPixel(c, r, Color.FromArgb(im.Planes[0][i], im.Planes[im.Planes.Length / 2][i], im.Planes[im.Planes.Length - 1][i]));
                    }
                bmp.Save(fileName.S + ".jpg", ImageFormat.Jpeg);
            }
        }

        // ---- regions ----

        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            region = Each(image, e =>
            {
                var im = (ImageData)e;
                RegionData d = im.Domain;
                return new RegionData(d.R0, d.C0, d.R0 + d.H - 1, d.C0 + d.W - 1,
                    (r, c) => d.Contains(r, c) && im[r, c] >= minGray.D && im[r, c] <= maxGray.D);
            });
        }

        // Components in the 8-neighbourhood, one region each.
        public static void Connection(HObject region, out HObject connectedRegions)
        {
            var parts = new List<object>();
            foreach (RegionData reg in Regions(region))
            {
                var label = new int[reg.M.Length];
                for (int start = 0; start < label.Length; start++)
                {
                    if (!reg.M[start] || label[start] != 0) continue;
                    int id = parts.Count + 1, r0 = int.MaxValue, c0 = int.MaxValue, r1 = int.MinValue, c1 = int.MinValue;
                    var stack = new Stack<int>();
                    stack.Push(start);
                    label[start] = id;
                    while (stack.Count > 0)
                    {
                        int i = stack.Pop(), r = i / reg.W, c = i % reg.W;
                        r0 = Math.Min(r0, r); r1 = Math.Max(r1, r); c0 = Math.Min(c0, c); c1 = Math.Max(c1, c);
                        for (int dr = -1; dr <= 1; dr++)
                            for (int dc = -1; dc <= 1; dc++)
                            {
                                int rr = r + dr, cc = c + dc, j = rr * reg.W + cc;
                                if (rr < 0 || rr >= reg.H || cc < 0 || cc >= reg.W || !reg.M[j] || label[j] != 0) continue;
                                label[j] = id;
                                stack.Push(j);
                            }
                    }
                    parts.Add(new RegionData(r0 + reg.R0, c0 + reg.C0, r1 + reg.R0, c1 + reg.C0, (r, c) => label[(r - reg.R0) * reg.W + c - reg.C0] == id));
                }
            }
            connectedRegions = new HObject(parts);
        }

        // Area, centre of gravity and enclosing box of a region; all 0 when it is empty.
        static (long area, double row, double col, int r1, int c1, int r2, int c2) Shape(RegionData reg)
        {
            long n = 0; double sr = 0, sc = 0;
            int r1 = int.MaxValue, c1 = int.MaxValue, r2 = int.MinValue, c2 = int.MinValue;
            foreach (var (r, c) in reg.Pixels())
            {
                n++; sr += r; sc += c;
                r1 = Math.Min(r1, r); r2 = Math.Max(r2, r); c1 = Math.Min(c1, c); c2 = Math.Max(c2, c);
            }
            return n == 0 ? (0, 0, 0, 0, 0, 0, 0) : (n, sr / n, sc / n, r1, c1, r2, c2);
        }

        static double Feature(RegionData reg, string feature)
        {
            var s = Shape(reg);
            switch (feature)
            {
                case "area": return s.area;
                case "width": return s.area == 0 ? 0 : s.c2 - s.c1 + 1;
                case "height": return s.area == 0 ? 0 : s.r2 - s.r1 + 1;
                case "circularity":
                    double max = reg.Pixels().Select(p => (p.r - s.row) * (p.r - s.row) + (p.c - s.col) * (p.c - s.col)).DefaultIfEmpty(0).Max();
                    return s.area == 0 ? 0 : Math.Min(1, s.area / (Math.PI * max));
                // Only these four features are known here and any other name throws, while
                // HALCON's select_shape accepts many more, such as row, column or compactness.
                default: throw new NotSupportedException("feature " + feature);
            }
        }

        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max)
        {
            selectedRegions = new HObject(regions.Elements.Where(e =>
            {
                IEnumerable<bool> inRange = Enumerable.Range(0, features.Length).Select(k =>
                {
                    double v = Feature(RegionOf(e), features[k].S);
                    return v >= min[k].D && v <= max[k].D;
                });
                return operation.S == "or" ? inRange.Any(b => b) : inRange.All(b => b);
            }).ToList());
        }

        // "max_area": the largest region.
        public static void SelectShapeStd(HObject regions, out HObject selectedRegions, HTuple shape, HTuple percent)
        {
            // Only max_area is handled and percent is ignored; HALCON also selects by rectangle1
            // and rectangle2, where percent is used.
            if (shape.S != "max_area") throw new NotSupportedException("shape " + shape.S);
            selectedRegions = new HObject(regions.Elements.OrderByDescending(e => Shape(RegionOf(e)).area).Take(1).ToList());
        }

        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            var s = Regions(regions).Select(Shape).ToList();
            area = new HTuple(s.Select(x => (object)x.area));
            row = new HTuple(s.Select(x => x.row));
            column = new HTuple(s.Select(x => x.col));
        }

        public static void SmallestRectangle1(HObject regions, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            var s = Regions(regions).Select(Shape).ToList();
            row1 = new HTuple(s.Select(x => x.r1)); column1 = new HTuple(s.Select(x => x.c1));
            row2 = new HTuple(s.Select(x => x.r2)); column2 = new HTuple(s.Select(x => x.c2));
        }

        public static void DilationRectangle1(HObject region, out HObject regionDilation, HTuple width, HTuple height)
        {
            int w = width, h = height, top = (h - 1) / 2, left = (w - 1) / 2;
            regionDilation = Each(region, e =>
            {
                var reg = (RegionData)e;
                var sum = new int[(reg.H + 1) * (reg.W + 1)];   // counts of set pixels above and left
                for (int r = 0; r < reg.H; r++)
                    for (int c = 0; c < reg.W; c++)
                        sum[(r + 1) * (reg.W + 1) + c + 1] = (reg.M[r * reg.W + c] ? 1 : 0) + sum[r * (reg.W + 1) + c + 1]
                            + sum[(r + 1) * (reg.W + 1) + c] - sum[r * (reg.W + 1) + c];
                int Count(int r1, int c1, int r2, int c2)
                {
                    r1 = Math.Max(r1, 0); c1 = Math.Max(c1, 0); r2 = Math.Min(r2, reg.H - 1); c2 = Math.Min(c2, reg.W - 1);
                    return r1 > r2 || c1 > c2 ? 0 : sum[(r2 + 1) * (reg.W + 1) + c2 + 1] - sum[r1 * (reg.W + 1) + c2 + 1] - sum[(r2 + 1) * (reg.W + 1) + c1] + sum[r1 * (reg.W + 1) + c1];
                }
                return new RegionData(reg.R0 - (h - 1 - top), reg.C0 - (w - 1 - left), reg.R0 + reg.H - 1 + top, reg.C0 + reg.W - 1 + left,
                    (r, c) => Count(r - reg.R0 - top, c - reg.C0 - left, r - reg.R0 + h - 1 - top, c - reg.C0 + w - 1 - left) > 0);
            });
        }

        static int Rnd(double v) => (int)Math.Round(v, MidpointRounding.AwayFromZero);

        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            rectangle = One(new RegionData(Rnd(row1.D), Rnd(column1.D), Rnd(row2.D), Rnd(column2.D), (r, c) => true));
        }

        // Half lengths len1 along the angle phi and len2 across it.
        public static void GenRectangle2(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D), l1 = length1.D, l2 = length2.D, ext = l1 + l2;
            rectangle = One(new RegionData((int)Math.Floor(row.D - ext), (int)Math.Floor(column.D - ext), (int)Math.Ceiling(row.D + ext), (int)Math.Ceiling(column.D + ext),
                (r, c) => Math.Abs((c - column.D) * cos - (r - row.D) * sin) <= l1 && Math.Abs((c - column.D) * sin + (r - row.D) * cos) <= l2));
        }

        public static void Complement(HObject region, out HObject regionComplement)
        {
            regionComplement = Each(region, e =>
            {
                var reg = (RegionData)e;
                return new RegionData(reg.R0, reg.C0, reg.R0 + reg.H - 1, reg.C0 + reg.W - 1, (r, c) => reg.Contains(r, c) != reg.Inverted) { Inverted = !reg.Inverted };
            });
        }

        // ---- XLD contours ----

        public static void GenContourPolygonXld(out HObject contour, HTuple row, HTuple col)
        {
            if (row.Length != col.Length) throw new ArgumentException("rows and columns differ in number");
            contour = One(new ContourData(row.ToDArr(), col.ToDArr()));
        }

        public static void CloseContoursXld(HObject contours, out HObject closedContours)
        {
            closedContours = Each(contours, e =>
            {
                var x = (ContourData)e;
                int n = x.Rows.Length;
                bool closed = n == 0 || (x.Rows[0] == x.Rows[n - 1] && x.Cols[0] == x.Cols[n - 1]);
                return closed ? x : new ContourData(x.Rows.Concat(x.Rows.Take(1)).ToArray(), x.Cols.Concat(x.Cols.Take(1)).ToArray());
            });
        }

        // "filled": the pixels whose centres lie inside the polygon, with its outline;
        // "margin": the outline alone.
        public static void GenRegionContourXld(HObject contour, out HObject region, HTuple mode)
        {
            region = Each(contour, e =>
            {
                var x = (ContourData)e;
                int n = x.Rows.Length;
                var outline = new HashSet<(int, int)>();
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n, steps = (int)Math.Ceiling(2 * Math.Max(Math.Abs(x.Rows[j] - x.Rows[i]), Math.Abs(x.Cols[j] - x.Cols[i]))) + 1;
                    for (int s = 0; s <= steps; s++)
                        outline.Add((Rnd(x.Rows[i] + (x.Rows[j] - x.Rows[i]) * s / steps), Rnd(x.Cols[i] + (x.Cols[j] - x.Cols[i]) * s / steps)));
                }
                bool Inside(int r, int c)
                {
                    bool inside = false;
                    for (int i = 0, j = n - 1; i < n; j = i++)
                        if ((x.Rows[i] > r) != (x.Rows[j] > r) && c < x.Cols[j] + (x.Cols[i] - x.Cols[j]) * (r - x.Rows[j]) / (x.Rows[i] - x.Rows[j]))
                            inside = !inside;
                    return inside;
                }
                if (n == 0) return new RegionData(0, 0, -1, -1, (r, c) => false);
                bool filled = mode.S != "margin";
                return new RegionData(outline.Min(p => p.Item1), outline.Min(p => p.Item2), outline.Max(p => p.Item1), outline.Max(p => p.Item2),
                    (r, c) => outline.Contains((r, c)) || (filled && Inside(r, c)));
            });
        }

        // One contour per cross: the two arms of the given size, turned by angle.
        public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple column, HTuple size, HTuple angle)
        {
            double a = size.D / 2, cos = Math.Cos(angle.D) * a, sin = Math.Sin(angle.D) * a;
            cross = new HObject(Enumerable.Range(0, row.Length).Select(i =>
            {
                double r = row[i].D, c = column[i].D;
                return (object)new ContourData(new[] { r + sin, r - sin, r, r - cos, r + cos }, new[] { c - cos, c + cos, c, c - sin, c + sin });
            }).ToList());
        }

        public static void GenRectangle2ContourXld(out HObject contour, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D);
            var corners = new[] { (1, 1), (-1, 1), (-1, -1), (1, -1), (1, 1) };
            contour = One(new ContourData(
                corners.Select(k => row.D - k.Item1 * length1.D * sin - k.Item2 * length2.D * cos).ToArray(),
                corners.Select(k => column.D + k.Item1 * length1.D * cos - k.Item2 * length2.D * sin).ToArray()));
        }

        // ---- 2D transforms and angles ----

        public static void HomMat2dIdentity(out HTuple homMat2DIdentity) { homMat2DIdentity = new HTuple(new double[] { 1, 0, 0, 0, 1, 0 }); }

        // The product a * b of two 2x3 matrices (b applied first).
        static HTuple Compose(double[] a, double[] b) => new HTuple(new[]
        {
            a[0] * b[0] + a[1] * b[3], a[0] * b[1] + a[1] * b[4], a[0] * b[2] + a[1] * b[5] + a[2],
            a[3] * b[0] + a[4] * b[3], a[3] * b[1] + a[4] * b[4], a[3] * b[2] + a[4] * b[5] + a[5],
        });

        // Rotation by phi about (px, py), applied after homMat2D; the coordinates are taken in
        // the order the caller passes them.
        public static void HomMat2dRotate(HTuple homMat2D, HTuple phi, HTuple px, HTuple py, out HTuple homMat2DRotate)
        {
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D), x = px.D, y = py.D;
            homMat2DRotate = Compose(new[] { cos, -sin, x - cos * x + sin * y, sin, cos, y - sin * x - cos * y }, homMat2D.ToDArr());
        }

        public static void HomMat2dTranslate(HTuple homMat2D, HTuple tx, HTuple ty, out HTuple homMat2DTranslate)
        {
            homMat2DTranslate = Compose(new[] { 1, 0, tx.D, 0, 1, ty.D }, homMat2D.ToDArr());
        }

        public static void AffineTransPoint2d(HTuple homMat2D, HTuple px, HTuple py, out HTuple qx, out HTuple qy)
        {
            double[] m = homMat2D.ToDArr(), x = px.ToDArr(), y = py.ToDArr();
            qx = new HTuple(x.Select((v, i) => m[0] * v + m[1] * y[i] + m[2]));
            qy = new HTuple(x.Select((v, i) => m[3] * v + m[4] * y[i] + m[5]));
        }

        static double LineAngle(HTuple row1, HTuple column1, HTuple row2, HTuple column2) => Math.Atan2(row1.D - row2.D, column2.D - column1.D);

        // The angle from line A to line B, in [-pi, pi].
        public static void AngleLl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2, out HTuple angle)
        {
            double d = LineAngle(rowB1, columnB1, rowB2, columnB2) - LineAngle(rowA1, columnA1, rowA2, columnA2);
            angle = Math.Atan2(Math.Sin(d), Math.Cos(d));
        }

        public static void AngleLx(HTuple row1, HTuple column1, HTuple row2, HTuple column2, out HTuple angle) { angle = LineAngle(row1, column1, row2, column2); }

        // ---- tuples ----

        public static void TupleSortIndex(HTuple tuple, out HTuple indices)
        {
            double[] v = tuple.ToDArr();
            indices = new HTuple(Enumerable.Range(0, v.Length).OrderBy(i => v[i]));
        }

        public static void TupleMean(HTuple tuple, out HTuple mean) { mean = tuple.ToDArr().Average(); }
    }
}
