/*
 * Right-triangle helpers that work in degrees; conversions and ratios are rounded to fixed
 * decimals, so the results are rounded values rather than exact ones.
 */
using System;
using System.Collections.Generic;
using MyCAM.Draw;
using System.Windows;

namespace MyCAM.Classes
{
    public static class C_Calculate
    {
        //--------------------------------------Functions--------------------------------------
        public static List<double> GetCathetos(double Ang, double H)
        {
            // Returns the opposite side first and the adjacent side second: Ang 30 and H 10 give
            // about [5, 8.66].
            double x = Math.Cos(DegreesToRadians(Ang)) * H;
            double y = Math.Sin(DegreesToRadians(Ang)) * H;
            return new List<double> { y, x };
        }

        public static double GetHypotenuse(double C1, double C2)
        {
            return Math.Sqrt(C1 * C1 + C2 * C2);
        }

        /// <summary>
        /// When both values are near zero it returns 0 instead of dividing zero by zero. The ratio
        /// is rounded to 4 decimals, and the radians are rounded again before conversion. So H 2
        /// and CO 1 give 30.0001 rather than exactly 30.
        /// </summary>
        public static double GetAngle(double H, double CO)
        {
            if (InRange(CO,0,0.0001) && InRange(H,0,0.0001)) return 0;

            double Div = Math.Round(CO / H, 4);
            return RadiansToDegrees(Math.Asin(Div));
        }
        public static double GetAngleCA(double H, double CA)
        {
            if (InRange(CA, 0, 0.0001) && InRange(H, 0, 0.0001)) return 0;

            double Div = Math.Round(CA / H, 4);
            return RadiansToDegrees(Math.Acos(Div));
        }

        public static double RadiansToDegrees(double Radians)
        {
            return Math.Round(Math.Round(Radians, 4) * 180 / Math.PI, 4);
        }
        public static double DegreesToRadians(double Degrees)
        {
            return Math.Round(Degrees * Math.PI / 180, 6);
        }

        /// <summary>
        /// Both bounds are exclusive, so a value exactly Tolerance away from V2 counts as out of
        /// range.
        /// </summary>
        public static bool InRange(this double V1, double V2, double Tolerance = 0.001)
        {
            if (V1 > V2 - Tolerance && V1 < V2 + Tolerance)
                return true;
            return false;
        }
    }
}
