/*
 * Builds test objects with every saved property set, and compares two such objects saved value by
 * saved value. Fill walks a type recursively and draws each leaf value from one shared counter, so
 * neighbouring values differ. AssertEqual walks expected and actual side by side through
 * collections and SerializationTarget properties. It extends a path string as it goes so a failure
 * names the exact member. Both use Targets to choose properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Markers.Persistency;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// What a persistency adapter saves: its SerializationTarget properties, through nested adapters, lists and dictionaries.
    /// </summary>
    static class SavedValues
    {
        static IEnumerable<PropertyInfo> Targets(Type type) => type.GetProperties().Where(p => p.IsDefined(typeof(SerializationTargetAttribute), true));

        /// <summary>An adapter with every saved value set and none left at its default; each list and dictionary holds one item.</summary>
        public static T Filled<T>() where T : new() => (T)Fill(typeof(T), new int[1]);

        static object Fill(Type type, int[] count)
        {
            // The one-element array lets every recursive call share one counter. The value n runs
            // 1 to 99 and then wraps to 0, so numeric results stay small enough for byte.
            int n = ++count[0] % 100;
            // Unwraps nullables so that an int? gets a number, not null.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return "érték" + n;
            if (type == typeof(bool))
                return true;
            if (type.IsEnum)
                return Enum.GetValues(type).Cast<object>().Last();
            if (type == typeof(DateTime))
                return new DateTime(2024, 3, 15, 9, 0, 0).AddMinutes(n);
            // n + 1.25 keeps numbers away from zero: n = 1 gives 2.25 for double and 2 for int.
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(n + 1.25, type);
            var value = Activator.CreateInstance(type);
            // A dictionary gets one entry and a list one item. Any other type has its writable
            // SerializationTarget properties filled.
            if (value is IDictionary dictionary)
                dictionary.Add(Fill(type.GetGenericArguments()[0], count), Fill(type.GetGenericArguments()[1], count));
            else if (value is IList list)
                list.Add(Fill(type.GetGenericArguments()[0], count));
            else
                foreach (var p in Targets(type).Where(p => p.CanWrite))
                    p.SetValue(value, Fill(p.PropertyType, count));
            return value;
        }

        /// <summary>Actual holds the saved values of expected; with distinct, it reuses no object of expected.</summary>
        public static void AssertEqual(object expected, object actual, bool distinct = false, string path = "")
        {
            if (expected == null || actual == null)
            {
                // Two nulls pass; a single null fails and reports the path.
                Assert.True(expected == actual, path + ": " + (expected ?? "null") + " / " + (actual ?? "null"));
                return;
            }
            Type type = expected.GetType();
            Assert.Equal(type, actual.GetType());
            if (type.IsValueType || type == typeof(string))
            {
                Assert.True(Equals(expected, actual), path + ": " + expected + " / " + actual);
                return;
            }
            Assert.False(distinct && ReferenceEquals(expected, actual), path + " is shared");
            // Strings have already returned above, so only collections reach this point. Their
            // items are paired by position.
            if (expected is IEnumerable items)
            {
                var x = items.Cast<object>().ToList();
                var a = ((IEnumerable)actual).Cast<object>().ToList();
                Assert.True(x.Count == a.Count, path + ": " + x.Count + " items / " + a.Count);
                for (int i = 0; i < x.Count; i++)
                    AssertEqual(x[i], a[i], distinct, path + "[" + i + "]");
                return;
            }
            foreach (var p in Targets(type))
                AssertEqual(p.GetValue(expected), p.GetValue(actual), distinct, path + "." + p.Name);
        }
    }
}
