/*
 * Checks that the settings store returns the caller's default only when a value is missing, and
 * that written values, including null stored as an empty string, read back as text.
 */
using System;
using Xunit;

namespace drasaTro.Tests
{
    public class SettingsStoreTests
    {
        [Fact]
        public void ReturnsTheDefaultOnlyForAMissingValue()
        {
            // A new GUID in the name keeps the value missing at first, whatever earlier runs
            // stored.
            string name = "test" + Guid.NewGuid().ToString("N");
            Assert.Equal("12", vxFormUtil.ReadOneItemFromRegistry(name, "12"));
            Assert.Null(vxFormUtil.ReadOneItemFromRegistry(name));

            // A cleared slot reads back as "", not as the default; null is stored as "".
            vxFormUtil.WriteOneItemToRegistry(name, null);
            Assert.Equal("", vxFormUtil.ReadOneItemFromRegistry(name, "12"));

            vxFormUtil.WriteOneItemToRegistry(name, "Arial");
            Assert.Equal("Arial", vxFormUtil.ReadOneItemFromRegistry(name, "12"));
        }
    }
}
