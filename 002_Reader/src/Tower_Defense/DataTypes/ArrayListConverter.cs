using System;
using System.Linq;
using System.ComponentModel;

namespace Tower_Defense.DataTypes
{
    /// <summary>
    /// Type converter used for the keyword list fields on MonsterData.
    /// </summary>
    public class ArrayListConverter : TypeConverter
    {
        /// <summary>
        /// Overrides the CanConvertFrom method to allow conversions
        /// from types whose full name contains "ArrayList".
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // This is a substring match on the full type name, so any type whose name contains
            // "ArrayList" is accepted.
            if (true == sourceType.FullName.Contains("ArrayList"))
            {
                return true;
            }

            // All other types follow the default TypeConverter rules.
            return base.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// Overrides the CanConvertTo method to allow conversions
        /// to types whose full name contains "ArrayList".
        /// </summary>
        /// <param name="context"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // This uses the same substring rule as CanConvertFrom, applied to the destination
            // type.
            if (true == destinationType.FullName.Contains("ArrayList"))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        
    }

}
