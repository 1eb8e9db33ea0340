/*
 * Lists an enum's members by reading its public static fields through reflection, which for an
 * enum are its named constants; GetValues returns the values, GetNames the names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class EnumHelper
{
    public static List<T> GetValues<T>()
    {
        Type enumType = typeof(T);
        List<T> values = new List<T>();
        // A type that is not an enum gives an empty list rather than an error.
        if( enumType.IsEnum )
        {
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (FieldInfo field in fields)
            {
                values.Add( (T)field.GetValue(null) );
            }
        }

        return values;
    }

    public static List<string> GetNames<T>()
    {
        List<string> names = new List<string>();
        Type enumType = typeof(T);
        if (enumType.IsEnum)
        {
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (FieldInfo field in fields)
            {
                names.Add( field.Name );
            }
        }
        return names;
    }

    private EnumHelper()
    {
    }
}
