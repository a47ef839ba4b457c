/*
 * Uses reflection to read every public static string property of StrResource and asserts each one
 * resolves to a non-empty value. Properties of other types are skipped. The property name is the
 * failure message, so a failing run names the missing resource.
 */
using DordaTia.Resx;
using System.Reflection;
using Xunit;

namespace DordaTia.Tests
{
    public class StrResourceTests
    {
        [Fact]
        public void EveryStringResolves()
        {
            foreach (PropertyInfo property in typeof(StrResource).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.PropertyType == typeof(string))
                {
                    Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
                }
            }
        }
    }
}
