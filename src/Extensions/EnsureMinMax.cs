/*
 * Extension methods that check a config value against a lower bound, raise it to the bound through
 * the ref parameter and return the error messages produced. Each returns an already-built array,
 * so the clamp happens at the call and not when the result is enumerated; an empty array means the
 * value was fine.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace ScaledWorld.Extensions
{
    public static class EnsureMinMax
    {
        /// <summary>
        /// The int and float overloads share one message format and only ever raise the value,
        /// never lower it.
        /// </summary>
        public static IEnumerable<string> EnsureMin(this ref int val, in int min, in string nameof)
        {
            if (val < min)
            {
                string error = $"{nameof} is {val}, it must be bigger than or equal to {min}";
                val = min;
                return new string[] { error };
            }
            else
            {
                return Array.Empty<string>();
            }
        }

        public static IEnumerable<string> EnsureMin(this ref float val, in float min, in string nameof)
        {
            if (val < min)
            {
                string error = $"{nameof} is {val}, it must be bigger than or equal to {min}";
                val = min;
                return new string[] { error };
            }
            else
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Reversed ends are swapped first without a message; e.g. (5,2) with min 3 becomes (2,5),
        /// then min is raised to give (3,5) and one error, while (0,1) with min 3 becomes (3,3)
        /// with two errors.
        /// </summary>
        public static IEnumerable<string> EnsureMin(this ref IntRange range, in int min, in string nameof)
        {
            if (range.min > range.max)
            {
                (range.max, range.min) = (range.min, range.max);
            }

            bool checkMin = range.min < min;
            bool checkMax = range.max < min;
            if (checkMin)
            {
                if (checkMax)
                {
                    string errorMin = FormatMinError(in range.min, in min, in nameof);
                    string errorMax = FormatMaxError(in range.max, in min, in nameof);
                    range.min = min;
                    range.max = min;
                    return new string[] { errorMin, errorMax };
                }
                else
                {
                    string errorMin = FormatMinError(in range.min, in min, in nameof);
                    range.min = min;
                    return new string[] { errorMin };
                }
            }
            else if (checkMax)
            {
                string errorMax = FormatMaxError(in range.max, in min, in nameof);
                range.max = min;
                return new string[] { errorMax };
            }
            else
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// FormatMinError and FormatMaxError build the same text; only the value passed in differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static string FormatMinError(in int value, in int min, in string nameof)
        {
            return $"{nameof} is {value}, it must be bigger than or equal to {min}";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static string FormatMaxError(in int value, in int min, in string nameof)
        {
            return $"{nameof} is {value}, it must be bigger than or equal to {min}";
        }
    }
}
