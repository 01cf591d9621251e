/*
 * Reflection helpers over enum values: flag tests, reading DescriptionAttribute and
 * DefaultValueAttribute from the member a value names, lenient parsing, and splitting a flags
 * value into its declared members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Prinotix.Sweep
{
    public static class EnumExtensions
	{
        /// <summary>
        /// If the enum carries [Flags], the result is true when any candidate shares a bit with
        /// type (Read|Write against Write|Exec gives true) or, through HasFlag, is zero. Otherwise
        /// only exact equality counts. An empty candidate list gives false.
        /// </summary>
        public static bool HasAnyEnum(this Enum type, params Enum[] enums)
        {
               
            if (type.GetType().GetCustomAttributes(typeof(FlagsAttribute), false).Any())            
            return enums.Any(enumValue => type.HasFlag(enumValue) || (Convert.ToUInt64(type) & Convert.ToUInt64(enumValue)) != 0);
            
            return enums.Any(enumValue => type.Equals(enumValue));
        }

        public static string GetDescription(this Enum value)
        {
            var attribute = value.GetAttribute<DescriptionAttribute>();
            if (attribute != null)
            {
                return attribute.Description;
            }

            return value.ToString();
        }

        public static T GetDefaultValue<T>(this Enum value)
        {
            // With no attribute present, null is cast to T, which succeeds only for a reference or
            // nullable T.
            return (T)value.GetAttribute<DefaultValueAttribute>()?.Value;
        }

        public static T GetAttribute<T>(this Enum value) where T : class
        {
            System.Reflection.FieldInfo fi = value.GetType()
                .GetField(value.ToString());

            // A combined flags value or an undefined number names no field and has no attribute.
            return fi == null ? null : Attribute.GetCustomAttribute(fi, typeof(T)) as T;
        }

        public static bool TryParse<TEnum>(string value, out TEnum result)
        where TEnum : struct
        {
            result = default(TEnum);
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            value = value.Trim();
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            try
            {
                // The match ignores case. Enum.Parse also accepts numbers and comma-joined names,
                // so "7" parses even when no member is 7. Any exception, including one from a
                // TEnum that is not an enum, yields false.
                result = ((TEnum)Enum.Parse(typeof(TEnum), value, true));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static IEnumerable<Enum> GetFlags(this Enum input)
        {
            // Also yields a zero-valued member, since HasFlag(0) is always true, and every
            // composite member whose bits are all set.
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if (input.HasFlag(value))
                    yield return value;
        }

    }
}
