/*
 * Reports whether an enum value and a flag share any set bit, by unboxing both as int and ANDing
 * them.
 */
using System;

namespace Assets.Scripts.Utils
{
    public static class BitwiseExtensions
    {
        public static bool ContainsFlag<T>(this Enum e, T flag) where T : struct, IConvertible
        {
            var thisValue = (int)(object)e;
            var flagValue = (int)(object)flag;

            return (thisValue & flagValue) != 0;
        }
    }
}
