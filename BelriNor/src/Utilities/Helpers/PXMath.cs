/*
 * Geometry helpers for angles and distances. Angles are stored as 16-bit fixed point with 6
 * fractional bits, so one unit is 1/64, and the last two methods convert between that form and
 * decimal.
 */
using System;

namespace BelriNor.Utilities.Helpers
{
    public class PXMath
    {
        private static readonly decimal[] AngleTable = { 0.5M, 0.25M, 0.125M, 0.0625M, 0.03125M, 0.015625M };

        /// <summary>
        /// Adds 2π to negative angles, while angles above π become π minus the angle, so 4 gives
        /// about -0.858.
        /// </summary>
        public static double CalcThOffset(double th)
        {
            var t = th;

            if (t < 0)
            {
                t = t + (Math.PI * 2);
            }
            else if (t > Math.PI)
            {
                t = Math.PI - t;
            }
            return t;
        }

        public static double CalcR(double a, double b, double th)
        {
            // |b| / √(a² + 1) is the distance from the origin to the line y = a·x + b. Dividing it
            // by the cosine of th minus atan(-1/a) gives the radius along angle th.
            return Math.Abs(b) / Math.Sqrt(Math.Pow(a, 2) + 1) / Math.Cos(th - Math.Atan(-(1 / a)));
        }

        //逆算式
        public static double CalcR(double x, double y)
        {
            double d = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
            // Takes the Euclidean distance from the origin to (x, y) and passes it to
            // ConvertHelper.ToRoundDown with 3.
            double d2 = AldaTia.Utilities.Helpers.ConvertHelper.ToRoundDown(d, 3);
            return d2;
        }

        public static double ConvertRadian(double degree)
        {
            return (Math.PI / 180) * degree;
        }

        //(修正コード2017.09.19) 変換ロジックを360°対応できるように修正
        public static decimal ConvertAngleToDecimal(short data)
        {
            decimal angle;

            // The arithmetic shift keeps the sign, so the integer part is floored. Example: 0x00A0
            // gives 2 and bit 0x20 adds 0.5, giving 2.5, while -1 gives -1 + 0.984375 = -0.015625.
            angle = (data >> 6);

            short d = 0x0020;
            for (byte i = 0; i < 6; i++)
            {
                {
                    if ((data & d) != 0)
                        angle += AngleTable[i];
                    d >>= 1;
                }
            }

            return angle;
        }
        //(修正コード2017.09.19) 変換ロジックを360°対応できるように修正
        public static short ConvertAngleToShort(decimal angle)
        {
            decimal dig = Math.Floor(angle);

            // Convert.ToInt16 throws OverflowException if the floor lies outside the short range.
            short sh = (short)(Convert.ToInt16(dig) << 6);

            short d = 0x0020;
            // Takes the fractional part greedily from 0.5 down to 1/64 and drops any remainder
            // below 1/64, so 2.51 encodes as 160, which reads back as 2.5.
            decimal d2 = angle - dig;
            for (byte i = 0; i < 6; i++)
            {
                if (d2 >= AngleTable[i])
                {
                    d2 -= AngleTable[i];
                    sh |= d;
                }
                d >>= 1;
            }

            return sh;
        }

    }


}
