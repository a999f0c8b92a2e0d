using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;


namespace GarroTix
{
    /// <summary>
    /// Licence check of the application: a valid Enky dongle, or a node-locked licence file signed by the vendor.
    /// The licence file (license.lic) and the licence request (origin.seed) live in the application data folder of the product.
    /// </summary>
    public static class License
    {
        #region properties
        /// <summary>
        /// Name of the licensed product (also the name of its licence folder)
        /// </summary>
        public static string PRODUCTNAME { get; private set; } = "";

        private static string PublicKey = null;

        /// <summary>
        /// A signed licence naming this key instead of a machine is valid on every machine
        /// </summary>
        private static string DemoKey = null;
        #endregion

        public static void SetProductName(string name)
        {
            PRODUCTNAME = name;
        }

        /// <summary>
        /// Sets the vendor's public key (RSA key XML) the licence file's signature is verified with
        /// </summary>
        public static void SetPublicKey(string rsaXml)
        {
            PublicKey = rsaXml;
        }

        public static void SetDemoKey(string key)
        {
            DemoKey = key;
        }

        private static string LicenseFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), PRODUCTNAME); }
        }

        /// <summary>
        /// Identifies this machine: hash of its name, domain and processor count
        /// </summary>
        private static string MachineID()
        {
            string text = Environment.MachineName + "|" + Environment.UserDomainName + "|" + Environment.ProcessorCount;
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Writes the licence request file (origin.seed) that identifies this machine, to be sent to the vendor
        /// </summary>
        public static void CreateOriginSeed()
        {
            Directory.CreateDirectory(LicenseFolder);
            new XElement("LicenseRequest",
                new XElement("Product", PRODUCTNAME),
                new XElement("Machine", MachineID()),
                new XElement("Created", DateTime.Now.ToString("yyyy-MM-dd"))).Save(Path.Combine(LicenseFolder, "origin.seed"));
        }

        /// <summary>
        /// True for a valid dongle licence, or a licence file signed for this product and machine that has not expired
        /// </summary>
        public static bool Check()
        {
            if (EnkyDongleLicense.CheckLicense() == EnkyDongleLicense.LC_Status.SUCCESS)
                return true;
            DateTime end = GetExpirationDate();
            return end != default && end >= DateTime.Today;
        }

        /// <summary>
        /// Expiration date of the valid dongle licence, else of the licence file; default when there is no licence file signed for this product and machine
        /// </summary>
        public static DateTime GetExpirationDate()
        {
            if (EnkyDongleLicense.IsValid)
                return EnkyDongleLicense.GetExpirationDate();
            string file = Path.Combine(LicenseFolder, "license.lic");
            if (PublicKey == null || !File.Exists(file))
                return default;
            try
            {
                XElement lic = XElement.Load(file);
                string product = (string)lic.Element("Product");
                string machine = (string)lic.Element("Machine");
                string expiration = (string)lic.Element("Expiration");
                byte[] signature = Convert.FromBase64String((string)lic.Element("Signature"));
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(PublicKey);
                    byte[] data = Encoding.UTF8.GetBytes(product + "|" + machine + "|" + expiration);
                    if (!rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                        return default;
                }
                if (product != PRODUCTNAME || (machine != MachineID() && machine != DemoKey))
                    return default;
                return DateTime.ParseExact(expiration, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}
