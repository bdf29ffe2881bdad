/*
 * Checks that the plug-in entry points and the licence provider refuse work without a valid
 * licence, and fixes the shape of two LicenseKeyProvider outputs. Search and execution fail with a
 * TypeInitializationException wrapping a LicenseException, so the licence check runs while a type
 * is being initialised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Automation.ObjectModel;
using Automation.PluginAccessibility;
using Licensing;
using Xunit;

namespace PluginAccessibility.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Builds the web-browser object with a fixed process id, shared by both refusal tests.
        /// </summary>
        static AAObject WebObject()
        {
            AAObject obj = new AAObject();
            obj.Technology.ProcessID = "4312";
            obj.Technology.applicationType = AAOABApplicationType.WEBBROWSERAPPLICATION;
            return obj;
        }

        [Fact]
        public void SearchObjectIsRefusedWithoutALicence()
        {
            // The licence error is still expected when the parameter list is not empty.
            TypeInitializationException ex = Assert.Throws<TypeInitializationException>(
                () => new PluginObjectSearch().SearchObject(WebObject(), new List<object> { "id=ok" }, new Plugininfo()));
            Assert.IsType<LicenseException>(ex.InnerException);
        }

        [Fact]
        public void ExecuteActionIsRefusedByTheChannelsLicenceCheck()
        {
            TypeInitializationException ex = Assert.Throws<TypeInitializationException>(
                () => new PluginExecutor().ExecuteAction(WebObject(), AAOABObjectAction.Click, new List<object>(), null, null, new Plugininfo()));
            Assert.IsType<LicenseException>(ex.InnerException);
        }

        [Fact]
        public void ProviderRefusesMalformedOrUnsignedLicenceData()
        {
            LicenseKeyProvider provider = new LicenseKeyProvider();
            byte[] tooShort = { 1, 2 };
            byte[] negativeLength = { 0xFF, 0xFF, 0xFF, 0xFF, 1, 2, 3 };
            byte[] wrongSignature = { 4, 0, 0, 0, 9, 9, 9, 9, 1, 2, 3, 4, 5, 6, 7, 8 };
            // Each of the three malformed arrays must give null for the first argument set and a
            // LicenseException for the second. The two calls differ only in their fourth and
            // twelfth arguments.
            foreach (byte[] data in new[] { tooShort, negativeLength, wrongSignature })
            {
                Assert.Null(provider.ProcessLicense(null, typeof(PluginChannel), null, false, false, false, false, "", "", data, false, true, false));
                Assert.Throws<LicenseException>(
                    () => provider.ProcessLicense(null, typeof(PluginChannel), null, true, false, false, false, "", "", data, false, false, false));
            }
        }

        [Fact]
        public void DecryptStringGivesOneStableBlock()
        {
            // A 24-character Base64 string decodes to 16 bytes, one block. A second call with the
            // same input must return the same text.
            string token = LicenseKeyProvider.DecryptString("abc");
            Assert.Equal(24, token.Length);
            Assert.Equal(16, Convert.FromBase64String(token).Length);
            Assert.Equal(token, LicenseKeyProvider.DecryptString("abc"));
        }

        [Fact]
        public void LicenseKeyWithoutHardwareHasFiveGroups()
        {
            // With every flag off no hardware is read, so the pattern holds on any machine: five
            // groups, each hashed from the key built before it.
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){4}$", LicenseKeyProvider.ComputeLicenseKey(false, false, false, false, false, false));
        }
    }
}
