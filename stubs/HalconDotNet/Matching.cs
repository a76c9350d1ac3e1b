// Stand-in for HALCON's shape-based and NCC matching (HalconDotNet), which no registry here
// serves. A model is taken from a template image whose domain is the model region, with the
// region's centre of gravity as reference point. The shape model scores how well the edge
// directions agree (so it holds when the contrast changes), the NCC model the normalized grey
// correlation. The search runs coarse to fine on an image pyramid. Numbers of levels, angle
// steps, contrast and greediness are chosen here, whatever the caller passes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        static readonly List<MatchModel> models = new List<MatchModel>();

        static HTuple AddModel(MatchModel model)
        {
            lock (models) { models.Add(model); return models.Count - 1; }
        }

        static MatchModel Model(HTuple id) { lock (models) return models[id.I]; }

        /// <summary>
        /// The metric, optimization and minContrast arguments are ignored. The score below is the
        /// signed mean of direction agreement, so it always acts like HALCON's use_polarity and
        /// never like ignore_global_polarity or ignore_local_polarity.
        /// </summary>
        public static void CreateShapeModel(HObject template, HTuple numLevels, HTuple angleStart, HTuple angleExtent, HTuple angleStep,
            HTuple optimization, HTuple metric, HTuple contrast, HTuple minContrast, out HTuple modelID)
        {
            modelID = AddModel(new MatchModel(Img(template), true));
        }

        /// <summary>
        /// The metric is ignored here as well, so a negative correlation stays negative, whereas
        /// HALCON's ignore_polarity would also accept an inverted template.
        /// </summary>
        public static void CreateNccModel(HObject template, HTuple numLevels, HTuple angleStart, HTuple angleExtent, HTuple angleStep,
            HTuple metric, out HTuple modelID)
        {
            modelID = AddModel(new MatchModel(Img(template), false));
        }

        /// <summary>
        /// subPixel is ignored: every match goes through the subpixel and subangle climb in Find,
        /// whereas HALCON's 'none' returns pixel-accurate positions.
        /// </summary>
        public static void FindShapeModel(HObject image, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches,
            HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            Model(modelID).Find(Img(image), angleStart, angleExtent, minScore, numMatches, maxOverlap, out row, out column, out angle, out score);
        }

        public static void FindNccModel(HObject image, HTuple modelID, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches,
            HTuple maxOverlap, HTuple subPixel, HTuple numLevels, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            Model(modelID).Find(Img(image), angleStart, angleExtent, minScore, numMatches, maxOverlap, out row, out column, out angle, out score);
        }
    }

    // One level of an image pyramid: grey values and, for shape matching, the Sobel gradient.
    sealed class Layer
    {
        internal readonly int W, H;
        internal readonly float[] G;
        internal float[] Gx, Gy;

        internal Layer(int w, int h, float[] g) { W = w; H = h; G = g; }

        internal Layer Down()
        {
            int w = W / 2, h = H / 2;
            var g = new float[w * h];
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                    g[r * w + c] = (G[2 * r * W + 2 * c] + G[2 * r * W + 2 * c + 1] + G[(2 * r + 1) * W + 2 * c] + G[(2 * r + 1) * W + 2 * c + 1]) / 4;
            return new Layer(w, h, g);
        }

        internal Layer WithGradient()
        {
            Gx = new float[W * H]; Gy = new float[W * H];
            for (int r = 1; r < H - 1; r++)
                for (int c = 1; c < W - 1; c++)
                {
                    float P(int dr, int dc) => G[(r + dr) * W + c + dc];
                    Gx[r * W + c] = P(-1, 1) + 2 * P(0, 1) + P(1, 1) - P(-1, -1) - 2 * P(0, -1) - P(1, -1);
                    Gy[r * W + c] = P(1, -1) + 2 * P(1, 0) + P(1, 1) - P(-1, -1) - 2 * P(-1, 0) - P(-1, 1);
                }
            return this;
        }

        internal double Mag(int i) => Math.Sqrt(Gx[i] * Gx[i] + Gy[i] * Gy[i]);

        // Bilinear value at a subpixel point; false outside the layer.
        internal static bool Sample(float[] f, int w, int h, double x, double y, out double v)
        {
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            v = 0;
            if (x0 < 0 || y0 < 0 || x0 + 1 >= w || y0 + 1 >= h) return false;
            double fx = x - x0, fy = y - y0;
            int i = y0 * w + x0;
            v = (f[i] * (1 - fx) + f[i + 1] * fx) * (1 - fy) + (f[i + w] * (1 - fx) + f[i + w + 1] * fx) * fy;
            return true;
        }

        internal static List<Layer> Pyramid(ImageData im, int levels, bool gradient)
        {
            var layers = new List<Layer> { new Layer(im.Width, im.Height, im.Planes[0].Select(b => (float)b).ToArray()) };
            while (layers.Count < levels) layers.Add(layers[layers.Count - 1].Down());
            return gradient ? layers.Select(l => l.WithGradient()).ToList() : layers;
        }
    }

    sealed class MatchModel
    {
        const int MaxLevels = 4, MinPoints = 12;
        const double MinMagnitude = 10;   // weaker image gradients count as no edge

        // A level's model points: offsets X, Y from the reference point and, for the shape model,
        // the unit edge direction A, B; for NCC, A is the grey value less the mean.
        sealed class Level
        {
            internal double[] X, Y, A, B;
            internal double Step, Norm;
        }

        readonly bool shape;
        readonly double radius;   // of the circle with the region's area, for overlaps
        readonly List<Level> levels = new List<Level>();

        internal MatchModel(ImageData template, bool shape)
        {
            this.shape = shape;
            RegionData region = template.Domain;
            var px = region.Pixels().ToList();
            if (px.Count == 0) throw new InvalidOperationException("empty model region");
            double refR = px.Average(p => p.r), refC = px.Average(p => p.c);
            radius = Math.Sqrt(px.Count / Math.PI);
            List<Layer> layers = Layer.Pyramid(template, MaxLevels, shape);
            for (int l = 0; l < MaxLevels; l++)
            {
                Layer layer = layers[l];
                int s = 1 << l;
                double rr = (refR - (s - 1) / 2.0) / s, rc = (refC - (s - 1) / 2.0) / s;
                var pts = new List<double[]>();
                for (int r = 1; r < layer.H - 1; r++)
                    for (int c = 1; c < layer.W - 1; c++)
                    {
                        if (!region.Contains(r * s + s / 2, c * s + s / 2)) continue;
                        int i = r * layer.W + c;
                        if (!shape) pts.Add(new double[] { c - rc, r - rr, layer.G[i], 0 });
                        else if (IsEdge(layer, r, c)) pts.Add(new[] { c - rc, r - rr, layer.Gx[i] / layer.Mag(i), layer.Gy[i] / layer.Mag(i) });
                    }
                if (pts.Count < MinPoints)
                {
                    if (l == 0) throw new InvalidOperationException("the model region holds too few " + (shape ? "edges" : "pixels"));
                    break;
                }
                var level = new Level
                {
                    X = pts.Select(p => p[0]).ToArray(),
                    Y = pts.Select(p => p[1]).ToArray(),
                    A = pts.Select(p => p[2]).ToArray(),
                    B = pts.Select(p => p[3]).ToArray(),
                };
                if (!shape)
                {
                    double mean = level.A.Average();
                    level.A = level.A.Select(v => v - mean).ToArray();
                    level.Norm = level.A.Sum(v => v * v);
                }
                level.Step = 1 / Math.Max(2, level.X.Select((x, k) => Math.Sqrt(x * x + level.Y[k] * level.Y[k])).Max());
                levels.Add(level);
            }
        }

        // A point of strong gradient that is a maximum across the edge.
        static bool IsEdge(Layer layer, int r, int c)
        {
            int i = r * layer.W + c;
            double m = layer.Mag(i), gx = Math.Abs(layer.Gx[i]), gy = Math.Abs(layer.Gy[i]);
            if (m < 4 * MinMagnitude) return false;
            int dr = gy > 2.414 * gx ? 1 : gx > 2.414 * gy ? 0 : 1;
            int dc = gx > 2.414 * gy ? 1 : gy > 2.414 * gx ? 0 : (layer.Gx[i] * layer.Gy[i] > 0 ? 1 : -1);
            return m >= layer.Mag(i + dr * layer.W + dc) && m >= layer.Mag(i - dr * layer.W - dc);
        }

        // The score of the model at level l placed with its reference point at (x, y) and turned
        // counterclockwise by a.
        double Score(Layer layer, int l, double x, double y, double a)
        {
            Level m = levels[l];
            double cos = Math.Cos(a), sin = Math.Sin(a), sum = 0, sv = 0, svv = 0;
            int n = m.X.Length;
            for (int k = 0; k < n; k++)
            {
                double px = x + m.X[k] * cos + m.Y[k] * sin, py = y - m.X[k] * sin + m.Y[k] * cos;
                if (shape)
                {
                    if (!Layer.Sample(layer.Gx, layer.W, layer.H, px, py, out double gx)) continue;
                    Layer.Sample(layer.Gy, layer.W, layer.H, px, py, out double gy);
                    double mag = Math.Sqrt(gx * gx + gy * gy);
                    if (mag >= MinMagnitude)
                        sum += ((m.A[k] * cos + m.B[k] * sin) * gx + (-m.A[k] * sin + m.B[k] * cos) * gy) / mag;
                }
                else
                {
                    Layer.Sample(layer.G, layer.W, layer.H, px, py, out double v);
                    sum += m.A[k] * v; sv += v; svv += v * v;
                }
            }
            if (shape) return sum / n;
            double variance = svv - sv * sv / n;
            return variance <= 1e-6 ? 0 : sum / Math.Sqrt(variance * m.Norm);
        }

        // Whether every model point lies inside the domain.
        bool Inside(RegionData domain, double x, double y, double a)
        {
            Level m = levels[0];
            double cos = Math.Cos(a), sin = Math.Sin(a);
            return m.X.Select((dx, k) => domain.Contains((int)Math.Round(y - dx * sin + m.Y[k] * cos), (int)Math.Round(x + dx * cos + m.Y[k] * sin))).All(b => b);
        }

        internal void Find(ImageData image, double angleStart, double angleExtent, double minScore, int numMatches, double maxOverlap,
            out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            int top = levels.Count - 1, s = 1 << top;
            List<Layer> layers = Layer.Pyramid(image, levels.Count, shape);
            Layer tl = layers[top];
            double aEnd = angleStart + angleExtent;
            int na = Math.Max(1, (int)Math.Ceiling(angleExtent / levels[top].Step) + 1);

            // Every reference point inside the domain and every angle on the coarsest level.
            var best = new double[tl.W * tl.H];
            var bestA = new double[tl.W * tl.H];
            for (int r = 0; r < tl.H; r++)
                for (int c = 0; c < tl.W; c++)
                {
                    best[r * tl.W + c] = -1;
                    if (!image.Domain.Contains(r * s + s / 2, c * s + s / 2)) continue;
                    for (int k = 0; k < na; k++)
                    {
                        double a = na == 1 ? angleStart : angleStart + angleExtent * k / (na - 1);
                        double v = Score(tl, top, c, r, a);
                        if (v > best[r * tl.W + c]) { best[r * tl.W + c] = v; bestA[r * tl.W + c] = a; }
                    }
                }
            var found = new List<double[]>();   // x, y, angle, score on level 0
            var candidates = Enumerable.Range(0, best.Length)
                .Where(i => best[i] >= 0.7 * minScore && IsPeak(best, tl.W, tl.H, i))
                .OrderByDescending(i => best[i]).Take(100);
            foreach (int i in candidates)
            {
                double x = i % tl.W, y = i / tl.W, a = bestA[i], v = best[i];
                // Down the pyramid: the best of the neighbouring positions and angles.
                for (int l = top - 1; l >= 0 && v >= 0.7 * minScore; l--)
                {
                    double cx = Math.Round(2 * x + 0.5), cy = Math.Round(2 * y + 0.5), ca = a, step = levels[l].Step;
                    v = -1;
                    for (int dy = -2; dy <= 2; dy++)
                        for (int dx = -2; dx <= 2; dx++)
                            for (int k = -2; k <= 2; k++)
                            {
                                double aa = Math.Max(angleStart, Math.Min(aEnd, ca + k * step));
                                double sc = Score(layers[l], l, cx + dx, cy + dy, aa);
                                if (sc > v) { v = sc; x = cx + dx; y = cy + dy; a = aa; }
                            }
                }
                if (v < 0.7 * minScore) continue;
                // Subpixel and subangle: climb while a smaller step still gains.
                for (double d = 0.5, da = levels[0].Step / 2; d > 0.02;)
                {
                    bool moved = false;
                    foreach (var (ex, ey, ea) in new[] { (d, 0.0, 0.0), (-d, 0, 0), (0, d, 0), (0, -d, 0), (0, 0, da), (0, 0, -da) })
                    {
                        if (a + ea < angleStart || a + ea > aEnd) continue;
                        double sc = Score(layers[0], 0, x + ex, y + ey, a + ea);
                        if (sc > v) { v = sc; x += ex; y += ey; a += ea; moved = true; }
                    }
                    if (!moved) { d /= 2; da /= 2; }
                }
                bool inDomain = image.Domain.Contains((int)Math.Round(y), (int)Math.Round(x));
                bool border = HOperatorSet.GetSystem("border_shape_models", "false") == "true" || Inside(image.Domain, x, y, a);
                if (v >= minScore && inDomain && border) found.Add(new[] { x, y, a, v });
            }

            // Best first; a match that overlaps a better one by more than maxOverlap is dropped.
            var kept = new List<double[]>();
            foreach (double[] f in found.OrderByDescending(f => f[3]))
                if (kept.All(k => Overlap(Math.Sqrt((k[0] - f[0]) * (k[0] - f[0]) + (k[1] - f[1]) * (k[1] - f[1]))) <= maxOverlap)
                    && (numMatches <= 0 || kept.Count < numMatches))
                    kept.Add(f);
            column = new HTuple(kept.Select(k => k[0]));
            row = new HTuple(kept.Select(k => k[1]));
            angle = new HTuple(kept.Select(k => k[2]));
            score = new HTuple(kept.Select(k => k[3]));
        }

        static bool IsPeak(double[] v, int w, int h, int i)
        {
            int r = i / w, c = i % w;
            for (int dr = -1; dr <= 1; dr++)
                for (int dc = -1; dc <= 1; dc++)
                {
                    int rr = r + dr, cc = c + dc;
                    if (rr >= 0 && rr < h && cc >= 0 && cc < w && v[rr * w + cc] > v[i]) return false;
                }
            return true;
        }

        // The share of a model's circle covered by another one at distance d.
        double Overlap(double d)
        {
            // HALCON measures overlap with the smallest enclosing rectangles of the models; this
            // stub uses circles with the region's area instead, so maxOverlap can keep or drop
            // other matches than HALCON would.
            if (d >= 2 * radius) return 0;
            double lens = 2 * radius * radius * Math.Acos(d / (2 * radius)) - d / 2 * Math.Sqrt(4 * radius * radius - d * d);
            return lens / (Math.PI * radius * radius);
        }
    }
}
