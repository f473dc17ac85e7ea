namespace Helpers
{
    using System;
    using System.Globalization;
	using BririTec.COM;

	internal class EnumHelper
	{
		/// <summary>
		/// Enum.GetName gives null rather than throwing for a value without a name, so defaultValue
		/// is returned only when enumItem is null.
		/// </summary>
		public static string TryGetName(Enum enumItem, string defaultValue)
		{
			try
			{
				return Enum.GetName(enumItem.GetType(), enumItem);
			}
			catch
			{
				return defaultValue;
			}
		}


		/// <summary>
		/// Prevede valore da stringa, se errore defaultValue.
		/// </summary>
		/// <typeparam name="T">Tipo enum</typeparam>
		/// <param name="intValue">valore</param>
		/// <param name="defaultValue">valore default</param>
		public static T TryParse<T>(string intValue, T defaultValue)
		{
            try
            {
                // A number is parsed rather than a name, so "2" works but "Red" returns
                // defaultValue.
                return TryParse(int.Parse(intValue, CultureInfo.InvariantCulture.NumberFormat), defaultValue);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Prevede valore da intero, se errore defaultValue.
		/// </summary>
		public static T TryParse<T>(int intValue, T defaultValue)
		{
			try
			{
				// defaultValue must not be null or an enum value is missing; T must be the enum
				// type, and any int the underlying type accepts is returned even if it matches no
				// member.
				return (T)Enum.ToObject(defaultValue.GetType(), intValue);
			}
			catch
			{
				return defaultValue;
			}
		}

        /// <summary>
        /// Prevede valore da stringa, se errore defaultValue.
        /// </summary>
        public static T TryParseAttribute<T>(string enumAttributeName, string enumAttributeValue, T defaultValue)
		{
            return EnumAttrValueAttribute.GetEnum<T, string>(enumAttributeName, enumAttributeValue, defaultValue, true);
		}

        /// <summary>
        /// Prevede valore da stringa, se errore defaultValue.
        /// </summary>
        public static T TryParseAttribute<T>(string enumAttributeValue, T defaultValue)
        {
            return EnumAttrValueAttribute.GetEnum<T, string>("", enumAttributeValue, defaultValue, true);
        }
    }
}
