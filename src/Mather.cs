using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime;

namespace TorvoTro.OFE
{
    /// <summary>
    /// Provides maths functions for OpenFeatEx.
    /// </summary>
    public class Mather
    {
        #region Constants
        /// <summary>
        /// a very tiny number; used for float-point comparison.
        /// </summary>
        public const float Epsilon = 1e-45f;
        /// <summary>
        /// The universal "ratio of circumfrance to diameter"; or more simply, how many diameters fit into a circumfrance.
        /// </summary>
        public const float Pi = 3.141592653589793238462643383f;
        /// <summary>
        /// For some reason, some mathematicians seem to think that it's better to convert angles from "numbers of Revolutions" => radians
        /// rather than the universal "degree" measurement => radians. Either way, this constant's needed for this calculation.
        /// </summary>
        public const float Tau = Pi * 2f;
        /// <summary>
        /// intricate beauty. This math helps find intricately beautiful ratios.
        /// </summary>
        public const float Phi = (1.0f + 2.2360679774997896964f) / 2.0f; //(1+sqrt(5))/2
        #endregion

        #region Enums
        public enum Sign { Positive, Negative, Zero }
        #endregion

        #region Methods
        #region General Operator Functions
        /// <summary>
        /// Returns the absolute value of a number.
        /// </summary>
        public static int Abs(int value) { return Math.Abs(value); }
        /// <summary>
        /// Returns the absolute value of a number.
        /// </summary>
        public static float Abs(float value) { return Math.Abs(value); }

        /// <summary>
        /// Returns the smallest whole number that is greater than or equal to a number.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Re-direction of Math.Ceiling; no real need for an event.")]
        public static int Ceiling(float value) { return (int)Math.Ceiling(value); }

        /// <summary>
        /// Returns e raised to a specified power (e ^ toThePowerOf)
        /// </summary>
        public static float Exp(float toThePowerOf) { return (float)Math.Exp(toThePowerOf); }

        /// <summary>
        /// Rounds a floating-point number *down* to an integer.
        /// </summary>
        public static int Floor(float value) { return (int)Math.Floor(value); }

        /// <summary>
        /// Returns the larger of two values.
        /// </summary>
        public static float Max(float value1, float value2) { return Math.Max(value1, value2); }

        /// <summary>
        /// Returns the smaller of two values.
        /// </summary>
        public static float Min(float value1, float value2) { return Math.Min(value1, value2); }
        
        /// <summary>
        /// Returns a specified number raised to the specified power
        /// </summary>
        public static float Pow(float value, float toThePowerOf) { return (float)Math.Pow(value, toThePowerOf); }
        
        /// <summary>
        /// Converts a floating-point value to an integer, using the <a href="http://en.wikipedia.org/wiki/Rounding#Round-to-even_method">bankers' algorhythm</a>.
        /// </summary>
        public static int Round(float value) { return (int)Math.Round(value); }
        /// <summary>
        /// Rounds a floating-point value to a specified decimal place, using the <a href="http://en.wikipedia.org/wiki/Rounding#Round-to-even_method">bankers' algorhythm</a>.
        /// </summary>
        public static float Round(float value, int toDecimalPlace) { return (float)Math.Round(value, toDecimalPlace);
        }

        /// <summary>
        /// Returns 1 for positive numbers, -1 for negative numbers, and 0 for neutral numbers.
        /// </summary>
        public static int Signum(float value) { return Math.Sign(value); }

        /// <summary>
        /// Returns the square root of the specified number.
        /// </summary>
        public static float Sqrt(float value) { return (float)Math.Sqrt(value); }
        #endregion

        #region Trignometry
        /// <summary>
        /// Gets the measure of the largest angle in a right triangle from the length of the three sides, in radians.
        /// </summary>
        public static float Acos(float value) { return (float)Math.Acos(value); }

        /// <summary>
        /// Gets the measure of the smallest angle in a right triangle from the length of the three sides, in radians.
        /// </summary>
        public static float Asin(float value) { return (float)Math.Asin(value); }

        /// <summary>
        /// Gets the angle, in radians, from the length of two sides.
        /// </summary>
        public static float Atan(float value) { return (float)Math.Atan(value); }

        /// <summary>
        /// Gets the angle, in radians, from a point's position going *forward* (point1), and a circle's position (point2)
        /// </summary>
        public static float Atan2(float value1, float value2) { return (float)Math.Atan2(value1, value2); }

        /// <summary>
        /// Returns the cosine (adjacent-over-hypotenuse) of an angle in radians.
        /// </summary>
        public static float Cos(float angle) { return (float)Math.Cos(angle); }

        /// <summary>
        /// Returns the sine (opposite-over-hypotenuse) of an angle in radians.
        /// </summary>
        public static float Sin(float angle) { return (float)Math.Sin(angle); }

        /// <summary>
        /// Returns the tangent (opposite-over-adjacent) of an angle in radians.
        /// </summary>
        public static float Tan(float angle) { return (float)Math.Tan(angle); }
        #endregion

        #region Other Maths Junk
        /// <summary>
        /// Returns true if two floats are *approximately* the same. Basically if their difference is less than 0.0001.
        /// </summary>
        public static bool Approx(float f1, float f2)
        {
            // Differences of 0.0001 or more count as unequal. This tolerance is much wider than
            // Epsilon.
            if (Distance(f1, f2) < 0.0001f)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the value that is nearest in a specified range.
        /// </summary>
        public static float Clamp(float value, float min, float max)
        {
            // If the range is reversed, the value is returned unchanged rather than being forced
            // to either bound.
            if (max < min)
                return value;
            if (value < min) 
                return min;
            else if (value > max) 
                return max;
            return value;
        }

        /// <summary>
        /// Returns the value that is nearest in a specified range.
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            // If the range is reversed, the value is returned unchanged rather than being forced
            // to either bound.
            if (max < min)
                return value;
            if (value < min)
                return min;
            else if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// Converts a hexidecimal string to a numerical value.
        /// </summary>
        /// <param name="hex">MUST be a valid hexset.</param>
        public static long ConvertHexStringToInt(string hex)
        {
            hex = hex.Trim().ToLowerInvariant();
            // A blank or all-whitespace string gives 0 instead of throwing.
            if (hex.Length < 1) return 0;
            // A leading "#" or "0x" prefix is dropped, because AllowHexSpecifier accepts only bare
            // hex digits. The lowering above lets "0X" match too.
            if (hex[0] == '#')
                hex = hex.Remove(0, 1);
            else if (hex.Length > 1 && hex[0] == '0' && hex[1] == 'x')
                hex = hex.Remove(0, 2);

            int ret = 0;
            try
            {
                ret = Int32.Parse(hex, NumberStyles.AllowHexSpecifier);
            }
            catch
            {
                // Any parse failure, including a value that does not fit the target type, is
                // reported as a FormatException.
                throw new FormatException("The given string did not contain a valid hexidecimal number.");
            }
            return ret;
        }

        /// <summary>
        /// Converts a hexidecimal string to a numerical value.
        /// </summary>
        /// <param name="hex">MUST be a valid hexset.</param>
        public static long ConvertHexStringToLong(string hex)
        {
            hex = hex.Trim().ToLowerInvariant();
            if (hex.Length < 1) return 0;
            if (hex[0] == '#')
                hex = hex.Remove(0, 1);
            else if (hex.Length > 1 && hex[0] == '0' && hex[1] == 'x')
                hex = hex.Remove(0, 2);

            long ret = 0;
            try
            {
                // With AllowHexSpecifier, sixteen digits with the top bit set parse as a negative
                // long.
                ret = Int64.Parse(hex, NumberStyles.AllowHexSpecifier);
            }
            catch
            {
                throw new FormatException("The given string did not contain a valid hexidecimal number.");
            }
            return ret;
        }

        /// <summary>
        /// Returns the positive/counting distance between two numbers.
        /// </summary>
        public static int Distance(int value1, int value2) { return Abs(value2 - value1); }
        /// <summary>
        /// Returns the positive/counting distance between two numbers.
        /// </summary>
        public static float Distance(float value1, float value2) { return Abs(value2 - value1); }

        /// <summary>
        /// Gets the largest of the given numbers.
        /// </summary>
        public static int LargestOf(params int[] numbers)
        {
            // An empty list gives 0, not MinValue, so the caller cannot tell it apart from a real
            // 0.
            if(numbers.Length < 1) return 0;
            int max = Int32.MinValue;
            foreach (int num in numbers)
            {
                if (num > max)
                    max = num;
            }
            return max;
        }

        /// <summary>
        /// Gets the largest of the given numbers.
        /// </summary>
        public static float LargestOf(params float[] numbers)
        {
            if(numbers.Length < 1) return 0;
            float max = Single.MinValue;
            foreach (float num in numbers)
            {
                if (num > max)
                    max = num;
            }
            return max;
        }
        
        /// <summary>
        /// Returns a value between two values, a certain distance between them.
        /// <para>@time is a value between 0 and 1, 0 being 0% between two values, 1 being 100% between two values.</para>
        /// <para>This equation is based on percentage, so theoretically you could put 0.75 into @percent and it would
        /// give you a value 75% between the two other values.</para>
        /// </summary>
        public static float Lerp(float from, float to, float time)
        {
            // time is clamped, so the result always lies between from and to. For example,
            // Lerp(10, 20, 1.5) gives 20.
            time = Clamp(time, 0f, 1f);
            return from + (to - from) * time;
        }
        
        /// <summary>
        /// Performs a modulo operation, but accounts for negative numbers instead of shifting them up the numerical scale.
        /// </summary>
        public static int Modulo(int dividend, int divisor) { return (((dividend % divisor) + divisor) % divisor); }
        /// <summary>
        /// Performs a modulo operation, but accounts for negative numbers instead of shifting them up the numerical scale.
        /// </summary>
        public static float Modulo(float dividend, float divisor) { return (((dividend % divisor) + divisor) % divisor); }

        /// <summary>
        /// Returns 1 for positive, -1 for negative, and 0 for positive a.k.a. neutral.
        /// </summary>
        public static Sign Signage(float value)
        {
            // Math.Sign throws ArithmeticException for NaN, so NaN never reaches the Zero branch.
            switch (Signum(value))
            {
                case (1): return Sign.Positive;
                case (-1): return Sign.Negative;
                case (0):
                default:
                    return Sign.Zero;
            }
        }

        /// <summary>
        /// Gets the smallest of the given numbers.
        /// </summary>
        public static int SmallestOf(params int[] numbers)
        {
            // An empty list gives 0, not MaxValue.
            if(numbers.Length < 1) return 0;
            int min = Int32.MaxValue;
            foreach (int num in numbers)
            {
                if (num < min)
                    min = num;
            }
            return min;
        }

        /// <summary>
        /// Gets the smallest of the given numbers.
        /// </summary>
        public static float SmallestOf(params float[] numbers)
        {
            if(numbers.Length < 1) return 0;
            float min = Single.MaxValue;
            foreach (float num in numbers)
            {
                if (num < min)
                    min = num;
            }
            return min;
        }

        /// <summary>
        /// Swap values; put value2 into value1, and put value1 into value2.
        /// </summary>
        public static void Swap(ref int value1, ref int value2)
        {
            int temp = value1;
            value1 = value2;
            value2 = temp;
        }

        /// <summary>
        /// Swap values; put value2 into value1, and put value1 into value2.
        /// </summary>
        public static void Swap(ref float value1, ref float value2)
        {
            float temp = value1;
            value1 = value2;
            value2 = temp;
        }
        #endregion
        #region Angle Measurement / Conversion (and trigonometry as an extension)
        /// <summary>
        /// Converts degrees to radians.
        /// </summary>
        public static float DegreesToRadians(float degrees) { return (float)(degrees * 0.017453292519943295); }
        /// <summary>
        /// Converts degrees to revolutions.
        /// </summary>
        public static float DegreesToRevolutions(float degrees) { return degrees / 360;  }
        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        public static float RadiansToDegrees(float radians) { return (float)(radians * 57.29577951308232); }
        /// <summary>
        /// Converts radians to revolutions.
        /// </summary>
        public static float RadiansToRevolutions(float radians) { return (float)(radians / (Math.PI * 2.0)); }
        /// <summary>
        /// Converts revolutions to degrees.
        /// </summary>
        public static float RevolutionsToDegrees(float revolutions) { return revolutions * 360;  }
        /// <summary>
        /// Converts revolutions to radians.
        /// </summary>
        public static float RevolutionsToRadians(float revolutions) { return (float)(revolutions * (Math.PI * 2.0)); }
        #endregion

        #region methods: wrap & more
        /// <summary>
        /// Undergoes a modulo operation, accounting for negatives, between the two given numbers.
        /// </summary>
        public static float Wrap(float value, float min, float wrapAt)
        {
            // A zero-width range would make Modulo divide by zero, so min is returned straight
            // away. For floats, "zero-width" means the ends differ by less than 0.0001.
            if (Approx(min, wrapAt))
                return min;

            // The bounds may be passed in either order. After the swap, min is always the lower
            // end, so the distance used below is never negative.
            if (wrapAt < min)
                Swap(ref min, ref wrapAt);
            float distance = Distance(min, wrapAt);
            // Shifting by min makes the range start at zero, so Modulo can wrap it and min is then
            // added back. For example, Wrap(370, 0, 360) gives 0 + Modulo(370, 360) = 10, and
            // Wrap(-30, 0, 360) gives 330.
            value = min + Modulo(value - min, distance);
            return value;
        }

        /// <summary>
        /// Undergoes a modulo operation, accounting for negatives, between the two given numbers.
        /// </summary>
        public static int Wrap(int value, int min, int wrapAt)
        {
            if (min == wrapAt)
                return min;

            if (wrapAt < min)
                Swap(ref min, ref wrapAt);
            int distance = Distance(min, wrapAt);
            // The result always lies in [min, wrapAt), so a value equal to wrapAt comes back as
            // min. For example, Wrap(5, 0, 5) gives 0.
            value = min + Modulo(value - min, distance);
            return value;
        }

        /// <summary>
        /// Undergoes a modulo operation, accounting for negatives, between zero and threea hundred and sixty.
        /// </summary>
        public static float WrapDegrees(float value) { return Wrap(value, 0f, 360f); }

        /// <summary>
        /// Undergoes a modulo operation, accounting for negatives, between zero and tau.
        /// </summary>
        public static float WrapRadians(float value) { return Wrap(value, 0f, Mather.Tau); }

        /// <summary>
        /// Undergoes a modulo operation, accounting for negatives, between zero and one.
        /// </summary>
        public static float WrapRevolutions(float value) { return Wrap(value, 0f, 1f); }
        #endregion
        #endregion

        #region Constructors
        #pragma warning disable 1591
        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public Mather() { }
        #pragma warning restore 1591
        #endregion
    }
}
