/*
 * Represents a point that keeps its Cartesian (x, y) and polar (r, th) forms in step. Every setter
 * of one form recomputes the other through RemapDegree, which turns the atan2 angle into a display
 * angle rotated by the origin angle th0, and back again. Static helpers resample a sorted outline
 * at fixed angular steps between 40 and 320 degrees, filling gaps with r = 0 points. Others copy
 * and close a polygon for plotting, or test whether a point lies inside or on a polygon. Because
 * every conversion reads th0, it must be set before x, y, r or th are converted.
 */
using OxyPlot;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace BelriNor.Model
{
    /// <summary>
    /// 座標クラス
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class PXPoint
    {
        private int index;
        private double x;
        private double y;
        private double r;
        private double th;
        private double th0;

        /// <summary>
        /// 座標位置を直交座標系で生成する
        /// </summary>
        /// <param name="x">X軸</param>
        /// <param name="y">Y軸</param>
        /// <param name="index">インデックス</param>
        /// <param name="th0">原点の回転角度</param>
        public PXPoint(double x, double y, int index, double th0 = 0) 
        {
            // th0 is assigned first because RemapDegree reads it; for example, x = 0, y = 100, th0
            // = 0 gives r = 100, an atan2 angle of 90 degrees, and th = 270 - 0 - 90 = 180.
            this.th0 = th0;
            // 直交座標系で入力した位置から座標データを作る
            this.x = x;
            this.y = y;
            Index = index;
            // 原点からのベクトルの長さを求める（点POINT2) 三平方の定理
            r = Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2));
            // 原点からのベクトルの角度を求める atan2関数でX,Y座標からラジアンが求められる fabsでradを度にする　ラジアンから度になおす
            th = RemapDegree(Math.Atan2(Y, X) * 180 / Math.PI);
            // 原点の場合は角度を０
            if (x.Equals(0) && y.Equals(0))
            {
                // atan2(0, 0) is 0, which would map to 270 - th0, so the origin gets angle 0
                // instead.
                th = 0;
            }
        }
        /// <summary>
        /// 座標位置を極座標系で生成する
        /// </summary>
        /// <param name="r">距離</param>
        /// <param name="th">角度</param>
        /// <param name="index">インデックス</param>
        /// <param name="th0">原点の回転角度</param>
        public PXPoint(double x, double y, int index, double r, double th, double th0 = 0)
        {
            // 極座標系で入力した位置から座標データを作る
            this.r = r;
            this.th = th;
            this.th0 = th0;
            Index = index;
            // The Cartesian values come only from r and th: RemapDegree(th) gives back the math
            // angle, e.g. th = 180 with th0 = 0 maps to 90 degrees, so r = 100 yields x ≈ 0 and y
            // = 100. th is kept as passed, without the 0 to 360 wrap that the Th setter applies.
            this.x = this.r * Math.Cos(RemapDegree(Th) * Math.PI / 180);
            this.y = this.r * Math.Sin(RemapDegree(Th) * Math.PI / 180);
        }

        public PXPoint(PXPoint point)
        {
            // Copies fields directly, so no conversion runs; the Index setter also rebuilds No.
            Index = point.Index;
            th0 = point.Th0;
            x = point.X;
            y = point.Y;
            r = point.R;
            th = point.Th;
            Duplicate = point.Duplicate;
        }
        public PXPoint(DataPoint point, int index, double th0 = 0)
        {
            // 原点の角度を代入
            this.th0 = th0;
            // th0 is stored before X and Y so both setters remap with it. X is set while y is
            // still 0, and the Y setter then recomputes r and th from both coordinates.
            X = point.X;
            Y = point.Y;
            Index = index;
        }
        /// <summary>
        /// ListのIndex
        /// </summary>
        [DataMember]
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
                // No is the one-based text of Index; for example, Index 4 gives "5".
                No = (index + 1).ToString();
            }
        }
        /// <summary>
        /// Indexの表示向け
        /// </summary>
        [DataMember]
        public string No { get; set; }
        /// <summary>
        /// X座標
        /// </summary>
        public double X
        {
            // X and Y are not data members, so after deserialization x and y come only from the R,
            // Th and Th0 setters.
            get { return x; }
            set
            {
                // X値が切り替わると極座標系の値が変更されるので追加で極座標系の値を更新する
                x = value;
                r = Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2));
                th = RemapDegree(Math.Atan2(Y, X) * 180 / Math.PI);
            }
        }
        /// <summary>
        /// Y座標
        /// </summary>
        public double Y
        {
            get { return y; }
            set
            {
                // Y値が切り替わると極座標系の値が変更されるので追加で極座標系の値を更新する
                y = value;
                r = Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2));
                th = RemapDegree(Math.Atan2(Y, X) * 180 / Math.PI);
            }
        }
        /// <summary>
        /// r(半径)
        /// </summary>
        [DataMember]
        public double R
        {
            get { return r; }
            set 
            {
                // r値が切り替わると直行座標系の値が変更されるので追加で直交座標系の値を更新する
                r = value;
                x = r * Math.Cos(RemapDegree(Th) * Math.PI / 180);
                y = r * Math.Sin(RemapDegree(Th) * Math.PI / 180);
            }
        }
        /// <summary>
        /// th(角度)
        /// </summary>
        [DataMember]
        public double Th
        {
            get { return th; }
            set 
            {
                // The double modulo wraps any value into [0, 360), because C# % keeps the sign of
                // the dividend: -30 becomes -30 + 360 = 330, and 725 becomes 5.
                th = ((value % 360) + 360) % 360;
                // th値が切り替わると直行座標系の値が変更されるので追加で直交座標系の値を更新する
                x = R * Math.Cos(RemapDegree(th) * Math.PI / 180);
                y = R * Math.Sin(RemapDegree(th) * Math.PI / 180);
            }
        }
        /// <summary>
        /// 原点切り替え
        /// </summary>
        [DataMember]
        public double Th0
        {
            get { return th0; }
            set
            {
                th0 = value;
                // Re-applying the stored th under the new origin keeps th and r but rotates x and
                // y: changing th0 from 0 to 90 moves a point at th = 180 from math angle 90 to 0.
                // Under the data-contract serializer's default alphabetical member order, Th0 is
                // restored after R and Th, so this line recomputes x and y with the restored
                // origin.
                Th = th;
            }
        }
        /// <summary>
        /// duplicate
        /// </summary>
        public int Duplicate { get; set; }
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius
        {
            // r divided by 1000; for example, r = 1500 gives 1.5.
            get { return r / 1000; }
        }
        /// <summary>
        /// ラジアン
        /// </summary>
        public double Radian
        {
            // Converts the display angle th to radians, not the atan2 angle used for x and y.
            get { return th * Math.PI / 180; }
        }
        /// <summary>
        /// マップの表示用（X座標）
        /// </summary>
        public int DX
        {
            // The (int) casts truncate toward zero, so -2.7 becomes -2. The setters store the
            // whole-number value and recompute the other form the same way the X, Y and R setters
            // do.
            get { return (int)x; }
            set
            {
                x = value;
                // X値が切り替わると極座標系の値が変更されるので追加で極座標系の値を更新する
                r = Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2));
                th = RemapDegree(Math.Atan2(Y, X) * 180 / Math.PI);
            }
        }
        /// <summary>
        /// マップの表示用（Y座標）
        /// </summary>
        public int DY
        {
            get { return (int)y; }
            set
            {
                y = value;
                // Y値が切り替わると極座標系の値が変更されるので追加で極座標系の値を更新する
                r = Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2));
                th = RemapDegree(Math.Atan2(Y, X) * 180 / Math.PI);
            }
        }
        /// <summary>
        /// マップの表示用（r）
        /// </summary>
        public int DR
        {
            get { return (int)r; }
            set 
            {
                // r値が切り替わると直行座標系の値が変更されるので追加で直交座標系の値を更新する
                r = value;
                x = r * Math.Cos(RemapDegree(Th) * Math.PI / 180);
                y = r * Math.Sin(RemapDegree(Th) * Math.PI / 180);
            }
        }

        /// <summary>
        /// 極座標変換（円弧）
        /// </summary>
        /// <param name="points">ポイント</param>
        /// <returns>561点</returns>
        public static ObservableCollection<PXPoint> PolarConverterForArc(ObservableCollection<PXPoint> points)
        {
            // Sorting by Th makes p[0] and p[1] the two smallest angles. Only these two bound the
            // arc, so the list needs at least two points.
            var p = points.OrderBy(a => a.Th).ToList();
            var newPoints = new ObservableCollection<PXPoint>();
            for (int i = 0; i < 561; i++)
            {
                // 561 steps of 0.5 degrees cover 40 to 320 inclusive, since 40 + 560 × 0.5 = 320;
                // for example, i = 10 gives 45.
                double th = i * 0.5 + 40;
                if (p[0].Th <= th && th <= p[1].Th)
                {
                    // Samples inside the arc take the radius of the first sorted point, the rest
                    // get r = 0, and every sample uses the first point's origin angle.
                    newPoints.Add(new PXPoint(0, 0, i, p[0].R, th, p[0].Th0));
                }
                else
                {
                    newPoints.Add(new PXPoint(0, 0, i, 0, th, p[0].Th0));
                }
            }
            return newPoints;
        }

        /// <summary>
        /// 極座標変換（多角形）
        /// </summary>
        /// <param name="points">ポイント</param>
        /// <returns>561点</returns>
        public static ObservableCollection<PXPoint> PolarConverterForPolygon(ObservableCollection<PXPoint> points)
        {
            // Uses the same 0.5-degree grid from 40 to 320 as the arc converter, but
            // PolarConverter interpolates radii along the polygon edges.
            return PolarConverter(points, 561, 0.5, 40);
        }

        /// <summary>
        /// 極座標変換（ティーチング）
        /// </summary>
        /// <param name="points">ポイント</param>
        /// <returns>最大40点</returns>
        public static ObservableCollection<PXPoint> PolarConverterForTeaching(ObservableCollection<PXPoint> points)
        {
            // 40 samples 7 degrees apart start at 43.5 and end at 43.5 + 39 × 7 = 316.5. Samples
            // with r equal to 0, which mark angles outside the outline, are dropped.
            var results = PolarConverter(points, 40, 7, 43.5).Where(p => p.R.Equals(0) == false).ToList();
            int i = 0;
            // Renumbering from 0 after filtering makes Index contiguous, so No runs "1", "2" and
            // so on.
            foreach (var result in results) { result.Index = i++; }
            return new ObservableCollection<PXPoint>(results);
        }

        /// <summary>
        /// ポリゴン表示用に座標点を複製し、始点で閉じる
        /// </summary>
        /// <param name="dataPoints">ポイント</param>
        /// <param name="graphDataPoints">表示用ポイント（格納先）</param>
        public static void ConvertPolygon(ObservableCollection<PXPoint> dataPoints, ObservableCollection<PXPoint> graphDataPoints)
        {
            // dataPoints[0] is read only when the list is not empty.
            double th0 = dataPoints.Count > 0 ? dataPoints[0].Th0 : 0;
            var graphPoints = graphDataPoints;
            // The target is emptied even when the source is empty. Each entry is a copy, so
            // editing the plotted points leaves dataPoints untouched.
            graphPoints.Clear();
            for (int i = 0; i < dataPoints.Count; i++)
            {
                graphPoints.Add(new PXPoint(dataPoints[i]));
            }
            if (graphPoints.Count > 0)
            {
                // A copy of the first point is appended so the plot draws the edge from the last
                // point back to the start.
                graphPoints.Add(new PXPoint(graphPoints[0]));
            }
        }

        /// <summary>
        /// 点と線の交点判定
        /// 非交点：偶数
        /// 交点：奇数
        /// 辺上：Ture
        /// </summary>
        /// <param name="point">点</param>
        /// <param name="dataPoints">ポリゴン表示点</param>
        /// <returns>判定結果</returns>
        public static bool HitTest(PXPoint point, ObservableCollection<PXPoint> dataPoints)
        {
            bool flag = false;
            PXPoint p;
            PXPoint q;
            // Starting a at the last vertex makes the first edge run from the last vertex to the
            // first, so every edge of the closed polygon is tested; an empty list is out of range
            // here.
            PXPoint a = dataPoints[dataPoints.Count - 1];
            // b: x0 = x - xp, y0 = y - yp
            // c: x1 = x - xq, y1 = y - yq
            // 外積算出
            // s = (x0,y0) × (x1,y1) = x0 * y1 - x1 * y0
            // s > 0  B: 反時計回りに90度回転する回転座標系
            // s = 0  C: 線分PQ上に点が位置する
            // s < 0  D: 時計回りに90度回転する回転座標系
            // PをPQに射影する際、どの座標系に点Cが位置しているのかを判定して交点の数を増やす（D）か否か（B）を判定して更新を繰り返す
            for (int i = 0; i < dataPoints.Count; i++)
            {
                PXPoint b = dataPoints[i];
                if (b.X > a.X)
                {
                    // Ordering by X puts p at the left end, so the range checks below can test p.X
                    // ≤ x ≤ q.X.
                    p = a; q = b;
                }
                else
                {
                    p = b; q = a;
                }
                // A, B and C describe the line through p and q as A·x + B·y + C = 0. A point
                // within 0.001 of that line and between the ends' X values lies on the edge and
                // counts as a hit at once; for a vertical edge, that X range is exactly p.X.
                double A = p.Y - q.Y, B = q.X - p.X, C = (-B) * p.Y + (-A) * p.X;
                if (Math.Abs(A * point.X + B * point.Y + C) < 0.001 && p.X <= point.X && point.X <= q.X)
                {
                    return true;
                }
                // The first test holds only when point.X is in (p.X, q.X], a half-open range, so a
                // vertex shared by two edges is counted once. The cross product on truncated
                // integers holds when the edge lies above the point, so this counts the edges an
                // upward ray crosses, and an odd count means inside. For the square (0,0), (10,0),
                // (10,10), (0,10) and point (5,5), only the top edge passes, so the result is
                // true.
                if (((p.X < point.X) == (point.X <= q.X)) && (((int)point.Y - (int)p.Y) * ((int)q.X - (int)p.X) < ((int)q.Y - (int)p.Y) * ((int)point.X - (int)p.X)))
                {
                    flag = !flag;
                }
                a = b;
            }
            return flag;
        }

        /// <summary>
        /// ドラッグ及びドックしたら値をクローン
        /// </summary>
        /// <param name="point"></param>
        public void Clone(PXPoint point)
        {
            // Copies fields directly, so no conversion runs and the result matches the source
            // exactly, including its origin angle; the Index setter still refreshes No.
            Index = point.Index;
            th0 = point.Th0;
            x = point.X;
            y = point.Y;
            r = point.R;
            th = point.Th;
            Duplicate = point.Duplicate;
        }

        /// <summary>
        /// Exports the Cartesian coordinates as an OxyPlot DataPoint for plotting; ToPoint does the
        /// same for a WPF Point.
        /// </summary>
        public DataPoint ToDataPoint()
        {
            return new DataPoint(X, Y);
        }

        public Point ToPoint()
        {
            return new Point(X, Y);
        }

        #region private処理
        /// <summary>
        /// 極座標変換処理
        /// </summary>
        /// <param name="points">ポイント</param>
        /// <param name="quantity">データ点数</param>
        /// <param name="angle">角度間隔</param>
        /// <returns>指定数</returns>
        private static ObservableCollection<PXPoint> PolarConverter(ObservableCollection<PXPoint> points, int quantity, double angle, double start = 40)
        {
            // The outline is sorted by display angle, while th0 is taken from the first point of
            // the unsorted input.
            var ps = points.OrderBy(a => a.Th).ToList();
            double th0 = points[0].Th0;
            // When the outline does not start exactly at 40 degrees, the chord from the first to
            // the last sorted point is intersected with the 40-degree ray. IntersectionPoint works
            // on full lines through the origin, so the hit can lie on the opposite side; the 39.5
            // to 40.5 window keeps only a hit in the wanted direction.
            if (ps[0].Th != 40)
            {
                var s = new ObservableCollection<PXPoint>();
                IntersectionPoint(s, ps[0], ps[ps.Count - 1] ,40 ,0);
                if (s[0].Th > 39.5 && s[0].Th < 40.5)
                    ps.Insert(0, s[0]);
            }
            // Applies the same check at the 320-degree end, appending the point after the last
            // sorted vertex.
            if (ps[ps.Count - 1].Th != 320)
            {
                var e = new ObservableCollection<PXPoint>();
                IntersectionPoint(e, ps[0], ps[ps.Count - 1], 320 ,0);
                if (e[0].Th > 319.5 && e[0].Th < 320.5)
                    ps.Add(e[0]);
            }
            var newPoints = new ObservableCollection<PXPoint>();
            // Each pass over j covers the edge from ps[j] to ps[j + 1] and scans every sample
            // angle. Each sample is added only by the edge whose angle range holds it, so a sample
            // that falls in no range produces no point.
            for (int j = 0; j < ps.Count; j++)
            {
                for (int i = 0; i < quantity; i++)
                {
                    double th = i * angle + start;
                    if (j == 0)
                    {
                        // Samples before the first vertex become r = 0 placeholders with the
                        // outline's origin angle.
                        if (th < ps[0].Th)
                        {
                            newPoints.Add(new PXPoint(0, 0, i, 0, th, th0));
                        }
                        else if (ps[j].Th <= th && th < ps[j + 1].Th)
                        {
                            // A sample exactly on a vertex angle copies that vertex's radius. Any
                            // other sample in the range gets the point where the edge crosses the
                            // sample's ray, e.g. sample i = 10 at 45 degrees between vertices at
                            // 40 and 50 on the 0.5-degree grid.
                            if (ps[j].Th == th)
                            {
                                newPoints.Add(new PXPoint(0, 0, i, ps[j].R, ps[j].Th, ps[j].Th0));
                            } 
                            else
                            {
                                IntersectionPoint(newPoints, ps[j], ps[j + 1], th, i);
                            }
                        }
                    }
                    else if (j == ps.Count - 1)
                    {
                        // Samples past the last vertex become r = 0 placeholders.
                        if (th > ps[ps.Count - 1].Th)
                        {
                            newPoints.Add(new PXPoint(0, 0, i, 0, th, th0));
                        }
                    }
                    else if (j == ps.Count - 2)
                    {
                        // When this edge is not also the first one, its range is closed, so a
                        // sample exactly at the final vertex angle is included; the middle edges
                        // use half-open ranges, so a shared vertex angle is emitted once.
                        if (ps[j].Th <= th && th <= ps[j + 1].Th)
                        {
                            if (ps[j].Th == th)
                            {
                                newPoints.Add(new PXPoint(0, 0, i, ps[j].R, ps[j].Th, ps[j].Th0));
                            }
                            else
                            {
                                IntersectionPoint(newPoints, ps[j], ps[j + 1], th, i);
                            }
                        }
                    }
                    // 判定する左右の角度を決める
                    else
                    {
                        if (ps[j].Th <= th && th < ps[j + 1].Th)
                        {
                            if (ps[j].Th == th)
                            {
                                newPoints.Add(new PXPoint(0, 0, i, ps[j].R, ps[j].Th, ps[j].Th0));
                            }
                            else
                            {
                                IntersectionPoint(newPoints, ps[j], ps[j + 1], th, i);
                            }
                        }
                    }
                }
            }
            return newPoints;
        }

        /// <summary>
        /// 交点算出
        /// y = a * x + b
        /// a = (y1 - y0)/(x1 - x0)
        /// b = (x1 * y0 - x0 * y1)/(x1 - x0)
        /// ほかの交点
        /// x = (b * (x0 - x1))/((y1 - y0) - a * (x0 - x1))
        /// y = (a * b *(x0 - x1))/((y1 - y0) - a * (x0 - x1)) + b
        /// </summary>
        /// <param name="points">結果格納先</param>
        /// <param name="a">ポイントP1</param>
        /// <param name="b">ポイントP2</param>
        /// <param name="o">欲しい角度</param>
        /// <param name="l">インデックス</param>
        /// <returns>結果</returns>
        private static ObservableCollection<PXPoint> IntersectionPoint(ObservableCollection<PXPoint> points, PXPoint a, PXPoint b, double o, int l)
        {
            double P1x = a.X;
            double P1y = a.Y;
            double P2x = b.X;
            double P2y = b.Y;
            int P0x = 0;
            int P0y = 0;
            double th0 = a.Th0;
            // A point of radius 1 at display angle o gives the direction (P3x, P3y) of the sample
            // ray through the origin.
            var p2 = new PXPoint(0, 0, 0, 1, o, th0);
            double P3x = p2.X;
            double P3y = p2.Y;
            if (P2x - P1x == 0)
            {
                // For a vertical edge, x is the edge's X and y follows the ray line y = (P3y /
                // P3x)·x.
                double X = P2x;
                double Y = (P3y * P2x) /P3x;
                points.Add(new PXPoint(X, Y, l, th0));
            }
            else if (P2y - P1y == 0)
            {
                // For a horizontal edge, y is the edge's Y and x follows x = (P3x / P3y)·y.
                double X = (P3x * P2y) / P3y;
                double Y = P2y;
                points.Add(new PXPoint(X, Y, l, th0));
            }
            else
            {
                // Otherwise both lines take slope form: the edge y = P1(x - P1x) + P1y and the ray
                // y = P0·x. Equating them gives x = (P1·P1x - P1y) / (P1 - P0); for example, the
                // edge (0, 100) to (100, 0) has P1 = -1, and a ray of slope 1 gives x = -100 / -2
                // = 50 and y = 50. Parallel lines divide by zero in doubles, giving an infinite or
                // NaN coordinate rather than an exception.
                double P1 = (P2y - P1y) / (P2x - P1x);
                double P0 = (P3y - P0y) / (P3x - P0x);
                double x = (P1 * P1x - P1y - P0 * P0x + P0y) / (P1 - P0);
                double y = (P2y - P1y) / (P2x - P1x) * (x - P1x) + P1y;
                points.Add(new PXPoint(x, y, l, th0));
            }
            // Returns the same collection it appended to, which callers use either as a
            // one-element probe or as the output list.
            return points;
        }
        #endregion

        #region 内部処理
        double RemapDegree(double degree)
        {
            // The same formula maps a math angle to a display angle and back, since applying it
            // twice gives 270 - th0 - (270 - th0 - d) = d, and the result is wrapped into [0,
            // 360). With th0 = 0, math 90 gives 180 and 180 gives 90.
            return ((270 - th0 - degree) % 360 + 360) % 360;
        }
        #endregion
    }
}
