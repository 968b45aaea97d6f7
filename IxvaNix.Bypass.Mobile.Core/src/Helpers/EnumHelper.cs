using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace IxvaNix.Bypass.Mobile.Core.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// The member's [Display(ShortName)], or its name when it has none.
        /// </summary>
        public static string GetShortName(Enum value)
        {
            var name = value.ToString();
            var display = value.GetType().GetField(name)?.GetCustomAttribute<DisplayAttribute>();
            return display?.GetShortName() ?? name;
        }
    }
}
