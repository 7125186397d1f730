/*
 * Reads an enum's constants by reflection and returns them as a typed array; any non-enum type
 * argument throws ArgumentException.
 */
namespace Markers.ViewModel{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	public static class EnumHelper {
		public static T[] GetValues<T>() {
			Type className = typeof(T);
			if (!className.IsEnum)
				throw new ArgumentException("Type '" + className.Name + "' is not an enum");

			List<T> values = new List<T>();
			// Enum members are literal static fields, while the instance value__ field is not
			// literal, so it is filtered out.
			var fields = from field in className.GetFields() where field.IsLiteral select field;
			foreach (FieldInfo field in fields) {
				object value = field.GetValue(className);
				values.Add((T)value);
			}
			return values.ToArray();
		}
	}
}
