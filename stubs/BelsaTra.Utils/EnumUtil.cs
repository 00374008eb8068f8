// Replaces BelsaTra.Utils.EnumUtil<T> of the maker's BelsaTra.Utils library.
using System;

namespace BelsaTra.Utils
{
    public static class EnumUtil<T> where T : struct
    {
        /// <summary>The enum member of the number (e.g. a stored setting), or the fallback when no member has it.</summary>
        public static T SafeCast(int value, T fallback)
        {
            if (!typeof(T).IsEnum)
                return fallback;
            object member = Enum.ToObject(typeof(T), value);
            if (Enum.IsDefined(typeof(T), member))
                return (T)member;
            // a [Flags] combination of defined members is valid as well
            if (typeof(T).IsDefined(typeof(FlagsAttribute), false))
            {
                long all = 0;
                foreach (var v in Enum.GetValues(typeof(T)))
                    all |= Convert.ToInt64(v);
                if ((value & ~all) == 0)
                    return (T)member;
            }
            return fallback;
        }

        /// <summary>The enum member of the name (case ignored), or the fallback.</summary>
        public static T SafeCast(string name, T fallback)
        {
            T result;
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out result) && Enum.IsDefined(typeof(T), result))
                return result;
            return fallback;
        }
    }
}
