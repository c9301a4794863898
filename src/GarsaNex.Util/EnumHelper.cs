/*
 * Adds a Description property to enum values, read from the matching field's DescriptionAttribute;
 * a value with no named field gives an empty string.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace GarsaNex.Util;

public static class EnumHelper
{
    extension(Enum value)
    {
        /// <summary>
        /// 枚举项的 [Description] 文本，没有则为 ""
        /// </summary>
        public string Description => value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? "";
    }
}
