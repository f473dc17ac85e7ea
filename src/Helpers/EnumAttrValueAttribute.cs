/*
 * Attaches values to enum members, either under a name or unnamed (empty name), and looks them up
 * in both directions. GetEnum finds the member whose tag holds a given value, while the static
 * GetValue and GetValues read the tag values of a given member. Each static lookup turns the
 * member into a key made of the declaring type's full name plus the member name. It then reads the
 * EnumAttrValueAttribute tags by reflection or through the shared static dictionary, and scans
 * them for a matching name. Any exception during a lookup is swallowed, and the caller's default,
 * or null, is returned.
 */
namespace Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    [AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
    internal class EnumAttrValueAttribute : Attribute
    {
        /// <summary>
        /// Filled only by the params constructor and read only by GetValues; the other two
        /// constructors leave it null.
        /// </summary>
        private object[] AttrValues;
        /// <summary>
        /// Empty for tags made with the one-argument constructor, and the empty name is what the
        /// unnamed lookups pass.
        /// </summary>
        private string AttrName;
        private object AttrValue;
        /// <summary>
        /// Shared by every lookup and keyed by declaring type full name plus member name, for
        /// example "MyApp.Color.Red".
        /// </summary>
        private static Dictionary<string, object[]> CachedAttrValueAttributes = new Dictionary<string, object[]>();

        public EnumAttrValueAttribute(string attrValue)
        {
            this.AttrName = "";
            this.AttrValue = attrValue;
        }

        public EnumAttrValueAttribute(string attrName, object attrValue)
        {
            this.AttrName = attrName;
            this.AttrValue = attrValue;
        }

        /// <summary>
        /// A single value such as ("code", 5) binds to the (string, object) constructor; two or
        /// more values after the name, or one object[] array, bind here instead.
        /// </summary>
        public EnumAttrValueAttribute(string attrName, params object[] attrValues)
        {
            this.AttrName = attrName;
            this.AttrValues = attrValues;
        }

        public static T GetEnum<T, V>(V attrValue, T defaultValue)
        {
            return GetEnum<T, V>("", attrValue, defaultValue, true);
        }

        /// <summary>
        /// Walks the members in Enum.GetValues order and returns the first whose tag has both the
        /// given name and a value equal by object.Equals. So a string tag "5" does not match an int
        /// 5, and a boxed int does not match a long. Example: with Red tagged ("code", "R"),
        /// GetEnum&lt;Color, string&gt;("code", "R", Color.None) returns Color.Red, and an unknown
        /// code returns Color.None.
        /// </summary>
        public static T GetEnum<T, V>(string attrName, V attrValue, T defaultValue, bool cacheEnable = true)
        {
            try
            {
                Type enumType = typeof(T);
                foreach (T local in Enum.GetValues(enumType))
                {
                    MemberInfo[] member = enumType.GetMember(Enum.GetName(enumType, local));
                    string str = member[0].DeclaringType.FullName + "." + member[0].Name;
                    object[] customAttributes;
                    if (cacheEnable || !CachedAttrValueAttributes.ContainsKey(str))
                    {
                        customAttributes = member[0].GetCustomAttributes(typeof(EnumAttrValueAttribute), false);
                        if (!cacheEnable)
                        {
                            CachedAttrValueAttributes[str] = customAttributes;
                        }
                    }
                    else
                    {
                        customAttributes = CachedAttrValueAttributes[str];
                    }
                    for (int i = 0; i < customAttributes.Length; i++)
                    {
                        EnumAttrValueAttribute valueAttribute = (EnumAttrValueAttribute) customAttributes[i];
                        // Tags built with the params constructor have a null AttrValue and never
                        // match, so the search goes on to the next tag.
                        if ((valueAttribute.AttrName == attrName) && valueAttribute.AttrValue != null && valueAttribute.AttrValue.Equals(attrValue))
                        {
                            return local;
                        }
                    }
                }
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Unboxing cast: a string value asked for as int, or a null value asked for as a value
        /// type, throws and yields defaultValue; a null value asked for as a reference type comes
        /// back as null.
        /// </summary>
        public T GetValue<T>(T defaultValue)
        {
            try
            {
                return (T) this.AttrValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        public T GetValue<T>(string attrName, T defaultValue)
        {
            try
            {
                return (T) this.AttrValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the value of the unnamed tag on enumItem.
        /// </summary>
        public static V GetValue<T, V>(T enumItem, V defaultValue, bool cacheEnable = true)
        {
            return GetValue<T, V>(enumItem, "", defaultValue, cacheEnable);
        }

        /// <summary>
        /// Stops at the first tag whose name matches, so a later tag with the same name is never
        /// read; if that tag's value cannot be cast to V, defaultValue comes back. An enum value
        /// with no defined name makes Enum.GetName return null and GetMember throw, which also
        /// yields defaultValue.
        /// </summary>
        public static V GetValue<T, V>(T enumItem, string attrName, V defaultValue, bool cacheEnable = true)
        {
            try
            {
                Type enumType = typeof(T);
                MemberInfo[] member = enumType.GetMember(Enum.GetName(enumType, enumItem));
                string str = member[0].DeclaringType.FullName + "." + member[0].Name;
                object[] customAttributes;
                if (cacheEnable || !CachedAttrValueAttributes.ContainsKey(str))
                {
                    customAttributes = member[0].GetCustomAttributes(typeof(EnumAttrValueAttribute), false);
                    if (!cacheEnable)
                    {
                        CachedAttrValueAttributes[str] = customAttributes;
                    }
                }
                else
                {
                    customAttributes = CachedAttrValueAttributes[str];
                }
                for (int i = 0; i < customAttributes.Length; i++)
                {
                    EnumAttrValueAttribute valueAttribute = (EnumAttrValueAttribute) customAttributes[i];
                    if (valueAttribute.AttrName == attrName)
                    {
                        return valueAttribute.GetValue<V>(defaultValue);
                    }
                }
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the array of the first tag whose name matches, or null when no tag matches or
        /// when that tag was made with a single value and so holds no array.
        /// </summary>
        public static object[] GetValues<T>(T enumItem, string attrName, bool cacheEnable = true)
        {
            try
            {
                Type enumType = typeof(T);
                MemberInfo[] member = enumType.GetMember(Enum.GetName(enumType, enumItem));
                string str = member[0].DeclaringType.FullName + "." + member[0].Name;
                object[] customAttributes;
                if (cacheEnable || !CachedAttrValueAttributes.ContainsKey(str))
                {
                    customAttributes = member[0].GetCustomAttributes(typeof(EnumAttrValueAttribute), false);
                    if (!cacheEnable)
                    {
                        CachedAttrValueAttributes[str] = customAttributes;
                    }
                }
                else
                {
                    customAttributes = CachedAttrValueAttributes[str];
                }
                for (int i = 0; i < customAttributes.Length; i++)
                {
                    EnumAttrValueAttribute valueAttribute = (EnumAttrValueAttribute) customAttributes[i];
                    if (valueAttribute.AttrName == attrName)
                    {
                        return valueAttribute.AttrValues;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
