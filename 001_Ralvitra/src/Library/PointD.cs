/*
 * A mutable 2D point or vector of doubles with arithmetic, distance, angle and rotation helpers.
 * The operators and Clone return new points, while RotateCcw and Normalize change the point they
 * are called on. Angles are in radians and measured from the positive X axis. AngleAbsolute
 * derives its angle from Angle against the unit vector (1,0), and AngleRelative subtracts two such
 * angles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvitra.Library
{
    public class PointD
    {
        public double X { get; set; }

        public double Y { get; set; }

        public static double GetDistanceBetween(PointD q, PointD p)
        {
            // This is the Euclidean distance: (0,0) and (3,4) give 5.
            return Math.Sqrt((Math.Pow((p.Y - q.Y), 2)) + (Math.Pow((p.X - q.X), 2)));
        }

        public static PointD Mean(IEnumerable<PointD> points)
        {
            double meanx = 0.0;
            double meany = 0.0;
            var pointList = points.ToList();
            foreach (var point in pointList)
            {
                meanx += point.X;
                meany += point.Y;
            }

            // An empty sequence divides 0 by a count of 0, which gives NaN coordinates.
            return new PointD(meanx / pointList.Count(), meany / pointList.Count());
        }

        public static PointD operator *(PointD p, double c)
        {
            return new PointD(p.X * c, p.Y * c);
        }

        /// <summary>
        /// Multiplying two points gives the 2D cross product rather than the dot product. For
        /// example (1,0)*(0,1) is 1, and the result is positive when q lies counterclockwise of p.
        /// </summary>
        public static double operator *(PointD p, PointD q)
        {
            return (p.X * q.Y) - (p.Y * q.X);
        }

        public static PointD operator /(PointD p, double c)
        {
            return new PointD(p.X / c, p.Y / c);
        }

        public static PointD operator +(PointD p, PointD q)
        {
            return new PointD(p.X + q.X, p.Y + q.Y);
        }

        public static PointD operator -(PointD p, PointD q)
        {
            return new PointD(p.X - q.X, p.Y - q.Y);
        }

        public bool Equals(PointD point)
        {
            // Each coordinate must agree within 0.00001. This overload takes a PointD and does not
            // override object.Equals.
            return (Math.Abs(point.X - this.X) < 0.00001 && Math.Abs(point.Y - this.Y) < 0.00001);
        }

        public double GetLength()
        {
            return Math.Sqrt(X * X + Y * Y);
        }

        public static double Dot(PointD a, PointD b)
        {
            return (a.X * b.X + a.Y * b.Y);
        }

        public static double Angle(PointD a, PointD b)
        {
            double dot = Dot(a, b);
            double lengths = a.GetLength() * b.GetLength();
            // Rounding can push the cosine slightly past ±1, so the checks below clamp it before
            // Acos. With a zero-length vector the ratio is NaN, and the method then returns NaN.
            double q = dot / lengths;
            if (q > 1)
                return 0;
            if (q < -1)
                return Math.PI;
            // The result lies between 0 and π and carries no sign, so the side is lost.
            return Math.Acos(q);
        }

        public static PointD[] Clone(PointD[] points)
        {
            PointD[] Points = new PointD[points.Length];
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i] = points[i].Clone();
            }
            return Points;
        }

        public double AngleRelative(PointD baseline)
        {
            double absolutea = this.AngleAbsolute(true);
            double absoluteb = baseline.AngleAbsolute(true);
            // The difference of two angles in the 0 to 2π range is folded into the range from -π,
            // exclusive, to π. A point at 350° against a baseline at 10° gives 340°, which wraps
            // to -20°.
            double relative = absolutea - absoluteb;
            if (relative > Math.PI)
                relative -= 2 * Math.PI;
            if (relative <= -Math.PI)
                relative += 2 * Math.PI;
            return relative;
        }

        public double AngleAbsolute(bool zeroTo2PiInterval)
        {
            PointD e1 = new PointD(1, 0);
            double alfa = Angle(this, e1);
            if (zeroTo2PiInterval)
            {
                // Angle only gives an unsigned angle to the X axis, so points below the axis are
                // mirrored here. (0,-1) gives 3π/2 in the 0 to 2π form and -π/2 in the signed
                // form.
                if (Y < 0)
                    return (2 * Math.PI) - alfa;
                return alfa;
            }
            else
            {
                if (Y < 0)
                    return -alfa;
                return alfa;
            }
        }

        public void RotateCcw(double radians)
        {
            RotateCcw(radians, new PointD(0, 0));
        }

        public void RotateCcw(double radians, PointD origo)
        {
            // This is the standard counterclockwise rotation matrix applied to the offset from
            // origo, which is added back afterwards.
            double x = (Math.Cos(radians) * (this.X - origo.X)) - (Math.Sin(radians) * (this.Y - origo.Y));
            double y = (Math.Sin(radians) * (this.X - origo.X)) + (Math.Cos(radians) * (this.Y - origo.Y));
            this.X = x + origo.X;
            this.Y = y + origo.Y;
        }

        public void Normalize()
        {
            // A zero-length point divides by zero and ends up with NaN coordinates.
            double length = GetLength();
            this.X = this.X / length;
            this.Y = this.Y / length;
        }

        public PointD Clone()
        {
            return new PointD(this.X, this.Y);
        }

        public override string ToString()
        {
            return $"<{X};{Y}>";
        }

        public PointD()
        {
            X = 0;
            Y = 0;
        }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
