/*
 * Checks the licence gate with no dongle attached. License.Check and GetExpirationDate fail
 * without a valid licence file, the Enky dongle check reports no device, and CreateOriginSeed
 * writes an XML seed naming product and machine. NewProduct gives each test a fresh product name,
 * and the tests expect License to use it as its folder under the user's application data, so files
 * from one test do not reach another.
 */
using System;
using System.IO;
using System.Xml.Linq;
using GarroTix;
using Xunit;

namespace ALDAVEL.Tests
{
    // The licence stays in force here: no dongle (the Enky_LC stand-in finds none) and no signed licence file.
    public class LicenseTests
    {
        private const string PublicKey = "<RSAKeyValue><Modulus>gZX122vY8Y677CLTqlLLjtT1u3fgquNRufaNJcz9FfR44E/XH+F+nOe2UAspjFRchG9SaB0PTRMX3xQPiFIJF2DmOjUOkiCC0cGK6dA4z0wlGsg4qWPU0znAs66dRvlKUab06lX67+ClNifrDrvHeTKOHDHbzkXY6CmPVLfzyK0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// License keeps the product name and key as static state, so the tests that rely on them
        /// call this first; the random suffix keeps their folders apart on every run.
        /// </summary>
        private static string NewProduct()
        {
            string product = "AldavelTest_" + Guid.NewGuid().ToString("N");
            License.SetProductName(product);
            License.SetPublicKey(PublicKey);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), product);
        }

        [Fact]
        public void WithoutDongleOrLicenseFileCheckFails()
        {
            NewProduct();
            Assert.False(License.Check());
            // The tests take default(DateTime) as meaning that no expiration was found.
            Assert.Equal(default(DateTime), License.GetExpirationDate());
        }

        [Fact]
        public void DongleCheckFindsNoDeviceEvenWithWhitelist()
        {
            EnkyDongleLicense.SetWhitelist(new[] { "05738363" });
            Assert.Equal(EnkyDongleLicense.LC_Status.FIND_DEVICE_FAILED, EnkyDongleLicense.CheckLicense());
            Assert.False(EnkyDongleLicense.IsValid);
            Assert.False(EnkyDongleLicense.CheckForDonglePresence());
            Assert.Equal("", EnkyDongleLicense.GetSerialNumber());
        }

        [Fact]
        public void OriginSeedIdentifiesProductAndMachine()
        {
            string folder = NewProduct();
            License.CreateOriginSeed();
            // The seed is read back from the folder NewProduct returned, so the file name
            // origin.seed is pinned as well.
            XElement seed = XElement.Load(Path.Combine(folder, "origin.seed"));
            Assert.Equal(License.PRODUCTNAME, (string)seed.Element("Product"));
            // Only the length of the machine value is checked: 64 characters.
            Assert.Equal(64, ((string)seed.Element("Machine")).Length);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LicenseFileWithForgedSignatureIsRefused()
        {
            string folder = NewProduct();
            License.CreateOriginSeed();
            // The machine value is copied from the real seed, so product and machine match and
            // only the signature can make the file fail.
            string machine = (string)XElement.Load(Path.Combine(folder, "origin.seed")).Element("Machine");
            new XElement("License",
                new XElement("Product", License.PRODUCTNAME),
                new XElement("Machine", machine),
                new XElement("Expiration", "2099-12-31"),
                new XElement("Signature", Convert.ToBase64String(new byte[128]))).Save(Path.Combine(folder, "license.lic"));
            // Even a well-formed license.lic gives no expiration when its signature does not
            // verify against PublicKey.
            Assert.Equal(default(DateTime), License.GetExpirationDate());
            Assert.False(License.Check());
            Directory.Delete(folder, true);
        }
    }
}
