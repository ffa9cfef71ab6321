/*
 * Represents numbers as a long scaled by 2^32, so one unit of the raw value is 1/4294967296.
 * Addition, subtraction, comparison and equality work directly on the raw longs. Multiplication
 * and division widen to Int128, so the product or the shifted dividend keeps all its bits before
 * being scaled back. The rounding helpers mask off the low 32 fraction bits, and Sqrt runs an
 * integer square root on the widened raw value. Conversions to and from int, long, float and
 * double scale by 2^32 one way or the other.
 */
using System;

namespace Mineria.Data
{
    /// <summary>
    /// Signed 32.32 fixed-point number. All arithmetic is integer arithmetic on the raw value, so
    /// battles give the same result on every device.
    /// </summary>
    public struct Fix64 : IEquatable<Fix64>, IComparable<Fix64>
    {
        private const int FractionBits = 32;
        /// <summary>
        /// Raw value of 1.0, which is 2^32; OneRaw - 1 is the mask of the 32 fraction bits.
        /// </summary>
        private const long OneRaw = 1L << FractionBits;

        private readonly long m_RawValue;

        public static readonly Fix64 Zero = new Fix64(0L);
        public static readonly Fix64 One = new Fix64(OneRaw);
        /// <summary>
        /// MaxValue is just under 2147483648 and MinValue is exactly -2147483648, the extremes of
        /// the raw long.
        /// </summary>
        public static readonly Fix64 MaxValue = new Fix64(long.MaxValue);
        public static readonly Fix64 MinValue = new Fix64(long.MinValue);

        private Fix64(long rawValue)
        {
            m_RawValue = rawValue;
        }

        /// <summary>
        /// Smallest whole number not below the value: 1.25 gives 2, -1.25 gives -1.
        /// </summary>
        public static Fix64 Ceiling(Fix64 value)
        {
            // Nonzero fraction bits mean the value isn't whole. Masking them off rounds toward
            // negative infinity, for negatives too because of two's complement, and adding OneRaw
            // then steps up by one. For -1.25 the mask gives -2 and the step gives -1.
            long fraction = value.m_RawValue & (OneRaw - 1);
            return fraction == 0 ? value : new Fix64((value.m_RawValue & ~(OneRaw - 1)) + OneRaw);
        }

        public static Fix64 Floor(Fix64 value)
        {
            // Masking the fraction bits rounds toward negative infinity: 1.75 gives 1 and -1.25
            // gives -2.
            return new Fix64(value.m_RawValue & ~(OneRaw - 1));
        }

        public static Fix64 Abs(Fix64 value)
        {
            return value.m_RawValue < 0 ? -value : value;
        }

        public static Fix64 Min(Fix64 a, Fix64 b)
        {
            // On a tie a is returned, and Max below does the same.
            return a.m_RawValue <= b.m_RawValue ? a : b;
        }

        public static Fix64 Max(Fix64 a, Fix64 b)
        {
            return a.m_RawValue >= b.m_RawValue ? a : b;
        }

        /// <summary>
        /// a + (b - a) * t; t is not clamped.
        /// </summary>
        public static Fix64 Lerp(Fix64 a, Fix64 b, Fix64 t)
        {
            // With a = 0, b = 10 and t = 0.5 the result is 5; t = 2 extrapolates to 20.
            return a + (b - a) * t;
        }

        /// <summary>
        /// Square root by the bitwise integer method on the raw value shifted up by the fraction
        /// bits. A negative value throws.
        /// </summary>
        public static Fix64 Sqrt(Fix64 value)
        {
            if (value.m_RawValue < 0)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            // Shifting the raw value up by 32 makes the integer root come out already scaled,
            // since sqrt(v * 2^64) = sqrt(v) * 2^32. For 4.0 the shifted value is 2^66, and its
            // root 2^33 is the raw value of 2.0.
            UInt128 num = (UInt128)(ulong)value.m_RawValue << FractionBits;
            UInt128 result = 0;
            // Starts at the largest power of four that fits in 128 bits and drops it until it no
            // longer exceeds num. The widened value is below 2^95, so the result stays below 2^48
            // and fits the long.
            UInt128 bit = (UInt128)1 << 126;
            while (bit > num)
            {
                bit >>= 2;
            }
            while (bit != 0)
            {
                // Each pass decides one result bit, highest first. When num still covers result +
                // bit, the bit is set and its share subtracted. The result is shifted right either
                // way, so it ends as the integer root rounded down.
                if (num >= result + bit)
                {
                    num -= result + bit;
                    result = (result >> 1) + bit;
                }
                else
                {
                    result >>= 1;
                }
                bit >>= 2;
            }
            return new Fix64((long)(ulong)result);
        }

        public static Fix64 operator +(Fix64 a, Fix64 b)
        {
            return new Fix64(a.m_RawValue + b.m_RawValue);
        }

        public static Fix64 operator -(Fix64 a, Fix64 b)
        {
            return new Fix64(a.m_RawValue - b.m_RawValue);
        }

        public static Fix64 operator -(Fix64 a)
        {
            return new Fix64(-a.m_RawValue);
        }

        public static Fix64 operator *(Fix64 a, Fix64 b)
        {
            // The 128-bit product of the raws has 64 fraction bits, and shifting right by 32
            // brings it back to 32, rounding toward negative infinity in raw units. For 1.5 * 2.0:
            // 1.5*2^32 * 2*2^32 = 3*2^64, and the shift gives 3*2^32, which is 3.0.
            return new Fix64((long)(((Int128)a.m_RawValue * b.m_RawValue) >> FractionBits));
        }

        /// <summary>
        /// Truncates toward zero; dividing by zero throws DivideByZeroException.
        /// </summary>
        public static Fix64 operator /(Fix64 a, Fix64 b)
        {
            if (b.m_RawValue == 0)
            {
                throw new DivideByZeroException();
            }
            // Shifting the dividend up first keeps 32 fraction bits in the quotient. 1 / 3 gives
            // raw 2^64 / (3*2^32) = 1431655765, about 0.333333333.
            return new Fix64((long)(((Int128)a.m_RawValue << FractionBits) / b.m_RawValue));
        }

        public static Fix64 operator %(Fix64 a, Fix64 b)
        {
            // Both operands share the same scale, so the raw remainder is already the fixed-point
            // remainder. Its sign follows a, and a zero b throws DivideByZeroException from the
            // long operation.
            return new Fix64(a.m_RawValue % b.m_RawValue);
        }

        public static bool operator ==(Fix64 a, Fix64 b)
        {
            return a.m_RawValue == b.m_RawValue;
        }

        public static bool operator !=(Fix64 a, Fix64 b)
        {
            return a.m_RawValue != b.m_RawValue;
        }

        public static bool operator <(Fix64 a, Fix64 b)
        {
            return a.m_RawValue < b.m_RawValue;
        }

        public static bool operator >(Fix64 a, Fix64 b)
        {
            return a.m_RawValue > b.m_RawValue;
        }

        public static bool operator <=(Fix64 a, Fix64 b)
        {
            return a.m_RawValue <= b.m_RawValue;
        }

        public static bool operator >=(Fix64 a, Fix64 b)
        {
            return a.m_RawValue >= b.m_RawValue;
        }

        public static explicit operator Fix64(int value)
        {
            return new Fix64((long)value << FractionBits);
        }

        public static explicit operator Fix64(long value)
        {
            return new Fix64(value << FractionBits);
        }

        public static explicit operator Fix64(float value)
        {
            // Scaling by 2^32 and casting truncates toward zero in raw units, so detail finer than
            // 2^-32 is dropped. The float is widened to double first.
            return new Fix64((long)((double)value * OneRaw));
        }

        public static explicit operator Fix64(double value)
        {
            return new Fix64((long)(value * OneRaw));
        }

        /// <summary>
        /// Whole-number conversions round toward negative infinity: -1.5 gives -2.
        /// </summary>
        public static explicit operator int(Fix64 value)
        {
            return (int)(value.m_RawValue >> FractionBits);
        }

        public static explicit operator long(Fix64 value)
        {
            return value.m_RawValue >> FractionBits;
        }

        public static explicit operator float(Fix64 value)
        {
            // Both floating conversions go through double; the float one then rounds that double
            // to float precision.
            return (float)((double)value.m_RawValue / OneRaw);
        }

        public static explicit operator double(Fix64 value)
        {
            return (double)value.m_RawValue / OneRaw;
        }

        public bool Equals(Fix64 other)
        {
            return m_RawValue == other.m_RawValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Fix64 && ((Fix64)obj).m_RawValue == m_RawValue;
        }

        public override int GetHashCode()
        {
            // Hashing and equality use only the raw value, so equal numbers hash alike.
            return m_RawValue.GetHashCode();
        }

        public int CompareTo(Fix64 other)
        {
            return m_RawValue.CompareTo(other.m_RawValue);
        }

        public override string ToString()
        {
            // Invariant culture keeps a period as the decimal point whatever the device locale.
            // The text shows the double conversion of the value.
            return ((double)this).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
