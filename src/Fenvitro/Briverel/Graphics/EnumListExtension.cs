/*
 * Supplies a XAML markup extension that turns an enum type into a list for binding: either the
 * enum's values or, when AsString is set, their display strings. EnumType must be set through the
 * property or the constructor before ProvideValue runs. A Nullable of an enum is also accepted,
 * and it adds a leading null entry to either list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace Fenvitro.Briverel.Graphics
{
    public class EnumListExtension : MarkupExtension
    {
        Type _enumType;
        public Type EnumType
        {
            get { return this._enumType; }
            set
            {
                // Null is accepted and clears the type, which makes ProvideValue throw later; a
                // nullable enum is checked by its underlying type.
                if (value != this._enumType)
                {
                    if (null != value)
                    {
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    this._enumType = value;
                }
            }
        }

        bool _asString;
        public bool AsString
        {
            get { return _asString; }
            set { _asString = value; }
        }

        public EnumListExtension() { }

        public EnumListExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            Array enumValues = Enum.GetValues(actualEnumType);
            
            if( !this._asString)
            {

                // A plain enum returns the Enum.GetValues array directly; only the nullable case
                // needs a new array.
                if (actualEnumType == this._enumType)
                    return enumValues;

                // The array is of the nullable type, so the leading entry is null.
                Array tempArray = Array.CreateInstance(this._enumType, enumValues.Length + 1);
                // Copying to i + 1 leaves slot 0 at its default null, so three enum values give an
                // array of four.
                for (int i = 0; i < enumValues.Length; i++)
                    tempArray.SetValue(enumValues.GetValue(i), i + 1);
                return tempArray;

            }else
            {
                List<String> map = new List<String>();
                if (actualEnumType != this._enumType)
                    map.Add(null);

                foreach (object enumValue in Enum.GetValues(actualEnumType))
                {


                    // find out the text displayed in the type converting from the enumValue
                    string displayText = enumValue.ToString();

                    // Each string is the member's DescriptionAttribute text when one is present,
                    // else its name, found through the field of that name.
                    System.Reflection.FieldInfo fi = actualEnumType.GetField(displayText);
                    Object[] descriptions = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

                    if (descriptions != null && descriptions.Length > 0)
                    {

                        displayText = ((DescriptionAttribute)descriptions[0]).Description;

                    }
                    

                    map.Add(displayText);
                }

                return map.ToArray();
            }
        }
    }
}
