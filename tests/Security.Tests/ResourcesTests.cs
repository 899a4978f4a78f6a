/*
 * Loads each generated resource class by name and reads every static string property through
 * reflection, so any entry whose lookup returns null fails with its property name listed.
 */
using System.Linq;
using System.Reflection;
using Xunit;

namespace Security.Tests
{
    public class ResourcesTests
    {
        [Theory]
        [InlineData("MideRia.Properties.Resources")]
        [InlineData("MideRia.Properties.LangNames")]
        public void EveryResourceResolves(string designerName)
        {
            var designer = typeof(MideRia.Properties.Resources).Assembly.GetType(designerName, true);
            var props = designer.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string)).ToList();
            // Without this, a class with no string properties would pass vacuously.
            Assert.NotEmpty(props);
            var missing = props.Where(p => p.GetValue(null) == null).Select(p => p.Name).ToList();
            Assert.Empty(missing);
        }
    }
}
