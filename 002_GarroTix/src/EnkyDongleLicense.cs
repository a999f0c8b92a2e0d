using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;


namespace GarroTix
{
    public static class EnkyDongleLicense
    {
        #region properties
        /// <summary>
        /// Flag to check for the validity of the license
        /// </summary>
        public static bool IsValid { get; private set; } = false;

        /// <summary>
        /// Date withing which the Enky Dongle Licence is valid
        /// </summary>
        private static DateTime EndDate { get; set; } = new DateTime { };

        private static DateTime m_EndDate = new DateTime { };
        #endregion

        #region Enkey license privates
        private static string LicenseProductName = "";

        private static string DefaultUserPassword = "<user-password>";

        #region Enky license General Structs & Enums
        /// <summary>
        /// The field order and the fixed 8-byte serial array must match the native struct, because
        /// it is filled by LC_get_hardware_info through ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct LC_hardware_info
        {
            public int developerNumber;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] serialNumber;

            public int setDate;

            public int reservation;
            
            public void Clear()
            {
                developerNumber = 0;
                // A null serial is how GetSerialNumber and CheckForDonglePresence tell that no
                // hardware info is held.
                serialNumber = null;
                setDate = 0;
                reservation = 0;
            }
        };

        public struct LC_software_info
        {
            public int version;

            public int reservation;
        };

        public enum LC_Status
        {
            SUCCESS = 0,

            OPEN_DEVICE_FAILED = 1,

            FIND_DEVICE_FAILED = 2,

            INVALID_PARAMETER = 3,

            INVALID_BLOCK_NUMBER = 4,

            HARDWARE_COMMUNICATE_ERROR = 5,

            INVALID_PASSWORD = 6,

            ACCESS_DENIED = 7,

            ALREADY_OPENED = 8,

            ALLOCATE_MEMORY_FAILED = 9,

            INVALID_UPDATE_PACKAGE = 10,

            SYN_ERROR = 11,

            OTHER_ERROR = 12
        };

        #endregion

        readonly private static int DevNR = 0x42423531; // developer ID encoded as hex. The developer ID is given in the LicenseControl software.
        private static ulong handle = 0;
        private static LC_hardware_info info = new LC_hardware_info();
        private static byte[] passwd = null;
        private static byte[] AuthenticationPwd = null;
        public static bool HasPassword = true; // do we work with passwords

        static Byte[] Authenticate_Key = new byte[20]; // placeholder: authentication key

        static readonly uint LC_SUCCESS = 0; // The Enky command completed without any error

        //Enky license Hardware access functions
        #region Enky license Hardware access functions

        #region enky license data decleration
        static Byte[] Block0 = null;
        static Byte[] Block1 = null;
        static Byte[] Block2 = null;
        static Byte[] Block3 = null;
        #endregion

        [DllImport("Enky_LC.dll")]
        private static extern int LC_open(int vendor, int index, ref ulong handle); // opens the Enky device with current developer id as ref.
        [DllImport("Enky_LC.dll")]
        private static extern int LC_close(ulong handle); // close Enky device
        [DllImport("Enky_LC.dll")]
        private static extern int LC_passwd(ulong handle, int type, byte[] passwd); // check user or developer passwd
        [DllImport("Enky_LC.dll")]
        private static extern int LC_read(ulong handle, int block, byte[] buffer); // read 64bytes in block 0~3
        [DllImport("Enky_LC.dll")]
        private static extern int LC_write(ulong handle, int block, byte[] buffer); // write 64byte to block 0~3
        [DllImport("Enky_LC.dll")]
        private static extern int LC_encrypt(ulong handle, byte[] plaintext, byte[] ciphertext); // encrypt
        [DllImport("Enky_LC.dll")]
        private static extern int LC_decrypt(ulong handle, byte[] ciphertext, byte[] plaintext); // decrypt
        [DllImport("Enky_LC.dll")]
        private static extern int LC_set_passwd(ulong handle, int type, byte[] newpasswd, int retries); // developer changes the user passwd and the limit of reties that can be attempted
        [DllImport("Enky_LC.dll")]
        private static extern int LC_change_passwd(ulong handle, int type, byte[] oldpasswd, byte[] newpasswd); // user changes its passwd
        [DllImport("Enky_LC.dll")]
        private static extern int LC_get_hardware_info(ulong handle, ref LC_hardware_info info); // get the developer id, serial number and creation time of device

        [DllImport("Enky_LC.dll")]
        private static extern int LC_get_software_info(ref LC_software_info info); // get the version and reservation of Enky_LC.dll
        [DllImport("Enky_LC.dll")]
        private static extern int LC_hmac(ulong handle, byte[] text, int textlen, byte[] digest); // get digest of text with the key stored in device
        [DllImport("Enky_LC.dll")]
        private static extern int LC_hmac_software(byte[] text, int textlen, byte[] key, byte[] digest); // get digest of text with the key
        [DllImport("Enky_LC.dll")]
        private static extern int LC_update(ulong handle, byte[] buffer); // upgrade device
        #endregion

        #endregion


        /// <summary>
        /// Codes 0 to 11 map to the member with the same value. Any other code, including 12 and
        /// negative values, becomes OTHER_ERROR.
        /// </summary>
        public static LC_Status IntToStatus(int i)
        {
            switch (i)
            {
                case 0: return LC_Status.SUCCESS;
                case 1: return LC_Status.OPEN_DEVICE_FAILED;
                case 2: return LC_Status.FIND_DEVICE_FAILED;
                case 3: return LC_Status.INVALID_PARAMETER;
                case 4: return LC_Status.INVALID_BLOCK_NUMBER;
                case 5: return LC_Status.HARDWARE_COMMUNICATE_ERROR;
                case 6: return LC_Status.INVALID_PASSWORD;
                case 7: return LC_Status.ACCESS_DENIED;
                case 8: return LC_Status.ALREADY_OPENED;
                case 9: return LC_Status.ALLOCATE_MEMORY_FAILED;
                case 10: return LC_Status.INVALID_UPDATE_PACKAGE;
                case 11: return LC_Status.SYN_ERROR;
                default: return LC_Status.OTHER_ERROR;
            }
        }

        /// <summary>
        /// Open the connection to the Enky dongle
        /// </summary>
        /// <returns></returns>
        public static LC_Status OpenDongle()
        {
            // Index 0 selects the first device for this developer number. The native call writes
            // the handle through the ref.
            int status = LC_open(DevNR, 0, ref handle);

            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("open failed!  " + Status_t.ToString(), true);
                // IsOpen tracks the handle state so that CheckLicense knows whether a close is
                // still needed after a failed step.
                IsOpen = false;
                return Status_t;
            }

            IsOpen = true;
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Read the information relevant to the hardware (only serial number is relevant for this software
        /// </summary>
        /// <returns></returns>
        private static LC_Status ReadHardwareInfo()
        {
            //get developer id, seral number, creation time
            int status = LC_get_hardware_info(handle, ref info);
            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("get hardware info failed!  " + Status_t.ToString(), true);
                CloseDongle();
                return Status_t;
            }
            return LC_Status.SUCCESS;
        }


        /// <summary>
        //  Verify Pass WD
        /// </summary>
        /// <returns></returns>
        private static LC_Status VerifyPassWD()
        {
            // The password bytes come from Encoding.Default, so they depend on the system code
            // page if the password has non-ASCII characters.
            int status = LC_passwd(handle, 1, Encoding.Default.GetBytes(DefaultUserPassword)); // check user passwd

            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("verify user password failed!  " + Status_t.ToString(), true);
                CloseDongle();
                return Status_t;
            }

            ConsoleTextAdd("verify user password succeed!", true);
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Read data from the Enky Dongle (one block at a time)
        /// </summary>
        /// <param name="i">Block number which to read (only 0 to 3 allowed)</param>
        /// <returns></returns>
        public static LC_Status ReadBlock(int i)
        {
            // Out-of-range numbers return before any native call, so the dongle is neither read
            // nor closed.
            if (i < 0 || i > 3)
            {
                return LC_Status.INVALID_BLOCK_NUMBER;
            }
            byte[] buffer_t = new byte[512];
            int status = LC_read(handle, i, buffer_t);

            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("read block 0 failed!  " + Status_t.ToString(), true);
                CloseDongle();
                return Status_t;
            }

            ConsoleTextAdd("read block 0 succeed!", true);
            // Each call replaces the stored array for that block with a fresh buffer, so earlier
            // references to the old block data are not updated.
            switch (i)
            {
                case 0: Block0 = buffer_t; break;
                case 1: Block1 = buffer_t; break;
                case 2: Block2 = buffer_t; break;
                case 3: Block3 = buffer_t; break;

            }
            // The whole buffer is decoded with the system code page and appended to the log.
            ConsoleTextAdd(Encoding.Default.GetString(buffer_t), true);
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Verify the admin/developer password
        /// </summary>
        /// <param name="PW"></param>
        /// <returns></returns>
        public static LC_Status VerifyAdminPassword(byte[] PW)
        {
            // The caller supplies the raw password bytes. Like every failed helper, a failure here
            // closes the dongle.
            int status = LC_passwd(handle, 0, PW); // check dev passwd

            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("verify Admin password failed!  " + Status_t.ToString(), true);
                CloseDongle();
                return Status_t;
            }

            ConsoleTextAdd("verify Admin password succeed!", true);
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Verify the authentication password
        /// </summary>
        /// <returns></returns>
        public static LC_Status AuthenticatePwd()
        {
            // AuthenticationPwd stays null until GetDataFromDevice has parsed an "authenticate"
            // entry from Block1.
            int status = LC_passwd(handle, 2, AuthenticationPwd); // check authentication passwd

            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("verify authentication password failed!  " + Status_t.ToString(), true);
                CloseDongle();
                return Status_t;
            }

            ConsoleTextAdd("verify authentication password succeed!", true);
            return LC_Status.SUCCESS;
        }


        /// <summary>
        /// Close the connection to the Enky Dongle
        /// </summary>
        /// <returns></returns>
        public static LC_Status CloseDongle()
        {
            int status = LC_close(handle);

            // On a failed close IsOpen stays true and the handle is kept.
            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("close device failed!  " + Status_t.ToString(), true);
                return Status_t;
            }
            IsOpen = false;
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Retrieve a hmac digest computed by the saved secret on the dongle
        /// </summary>
        /// <returns></returns>
        public static LC_Status GetDigestFromDevice()
        {
            // A new 20-byte buffer is allocated on every call, and the native HMAC writes its
            // digest into it.
            Digest_Device = new byte[20];

            int status = LC_hmac(handle, Digest_Message, Digest_Message.Length, Digest_Device);

            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("get digest from device failed!  " + Status_t.ToString(), true);
                CloseDongle();
                return Status_t;
            }

            ConsoleTextAdd("get digest from device succeed!", true);
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Read a hmac digest computed locally by the authentication key
        /// </summary>
        /// <returns></returns>
        public static LC_Status GetDigestLocally()
        {
            Digest_Local = new byte[20];

            // This uses the same message as GetDigestFromDevice, so the two digests can only match
            // if Authenticate_Key equals the key stored in the device.
            int status = LC_hmac_software(Digest_Message, Digest_Message.Length, Authenticate_Key, Digest_Local);

            if (status != LC_SUCCESS)
            {
                LC_Status Status_t = IntToStatus(status);
                ConsoleTextAdd("get digest locally failed!  " + Status_t.ToString(), true);
                CloseDongle();
                return Status_t;
            }

            ConsoleTextAdd("get digest locally succeed!", true);
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Write a data block to the Enky dongle
        /// </summary>
        /// <param name="block">Number of the block to write (only 0 to 3 is allowed)</param>
        /// <param name="Buffer">data</param>
        /// <returns></returns>
        public static LC_Status WriteBlock(int block, byte[] Buffer)
        {
            if (block < 0 || block > 3)
            {
                return LC_Status.INVALID_BLOCK_NUMBER;
            }
            // This method opens and verifies on its own. A failure in either helper has already
            // been handled by that helper, so it returns straight away.
            LC_Status Status = OpenDongle();
            if (Status != LC_Status.SUCCESS)
            {
                return Status;
            }
            Status = VerifyPassWD();
            if (Status != LC_Status.SUCCESS)
            {
                return Status;
            }

            int status = LC_write(handle, block, Buffer);

            if (status != LC_SUCCESS)
            {
                Status = IntToStatus(status);
                ConsoleTextAdd("Write Block " + block.ToString() + " failed!  " + Status.ToString(), true);
                CloseDongle();
                return Status;
            }

            ConsoleTextAdd("Write Block " + block.ToString() + " succeed!", true);
            // After a successful write the dongle is closed too, so each WriteBlock call is a
            // complete open/verify/write/close cycle.
            CloseDongle();
            return LC_Status.SUCCESS;
        }

        /// <summary>
        /// Returns the current  license text
        /// </summary>
        public static string ConsoleText { get; private set; } = "";

        /// <summary>
        /// Appends next line of ConsoleText
        /// </summary>
        /// <param name="text"></param>
        /// <param name="Newline"></param>
        private static void ConsoleTextAdd(string text, bool Newline)
        {
            // The text grows with every call from every helper until ConsoleText_Clear is called.
            if (!Newline)
            {
                ConsoleText += text;
            }
            else
            {
                ConsoleText = ConsoleText + text + "\n";
            }
        }

        /// <summary>
        /// Clears the ConsoleText
        /// </summary>
        public static void ConsoleText_Clear()
        {
            ConsoleText = "";
        }

        /// <summary>
        /// Returns the expiration date of the the enky dongle
        /// </summary>
        /// <returns></returns>
        public static DateTime GetExpirationDate()
        {
            // Rebuilding from Ticks returns a value with Kind Unspecified.
            return new DateTime(EndDate.Ticks);
        }

        /// <summary>
        /// Returns the serial number of the license dongle
        /// </summary>
        /// <returns></returns>
        public static string GetSerialNumber()
        {
            if (info.serialNumber != null)
                return Encoding.Default.GetString(info.serialNumber);
            else
                return "";
        }

        /// <summary>
        /// Sets the user password to access the neccessary the regions of the enky dongle. Password must be 8 characters long.
        /// </summary>
        /// <param name="pw"></param>
        public static void SetPasswd(string pw)
        {
            // Other lengths are ignored silently, and the previous password is kept. Length counts
            // UTF-16 characters, not bytes, and a null argument throws.
            if (pw.Length != 8)
            {
                return;
            }

            passwd = Encoding.Default.GetBytes(pw);
        }

        /// <summary>
        /// Checks for presence of the dongle by reading the information which is burned into the dongle by the enky dongle manufactuer (only serial number is relveant).
        /// </summary>
        /// <returns>Returns SUCCESS if no error</returns>
        public static LC_Status Read_Hardware()
        {
            
            LC_Status status = LC_Status.SUCCESS;
            // The status is checked before each step, so a failed open skips the read and the
            // close. A failed hardware read closes the dongle inside ReadHardwareInfo.
            for (int i = 0; i < 3; i++)
            {
                if (status != LC_Status.SUCCESS)
                {
                    break;
                }
                switch (i)
                {
                    case 0:
                        status = OpenDongle();
                        break;
                    case 1:
                        status = ReadHardwareInfo();
                        break;
                    case 2:
                        status = CloseDongle();
                        break;
                }
            }

            if(status == LC_Status.SUCCESS)
            {
                ConsoleTextAdd("Read_Hardware succeed!", true);
                ConsoleTextAdd("\tdeveloper number : " + info.developerNumber.ToString("X8"), true);
                ConsoleTextAdd("\tserial number : " + Encoding.Default.GetString(info.serialNumber), true);
                // setDate is shown as a span of milliseconds, not as a calendar date.
                ConsoleTextAdd("\tset Date : " + TimeSpan.FromMilliseconds(info.setDate).ToString(), true);
                ConsoleTextAdd("\treservation : " + info.reservation.ToString(), true);
            }

            return status;
        }

        /// <summary>
        /// Checks the validity of the enky dongle by its password
        /// </summary>
        /// <returns></returns>
        public static bool CheckUserPasswordValidity()
        {
            LC_Status status = LC_Status.SUCCESS;

            // Returns false at the first failed step. A failed password check has already closed
            // the dongle.
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                        status = OpenDongle();
                        break;
                    case 1:
                        status = VerifyPassWD();
                        break;
                    case 2:
                        status = CloseDongle();
                        break;
                }
                if (status != LC_Status.SUCCESS)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check simply whether the Enky dongle is present by checking for the serial number
        /// </summary>
        /// <returns></returns>
        public static bool CheckForDonglePresence()
        {
            var status = Read_Hardware();
            if (status != LC_Status.SUCCESS)
            {
                // Clearing sets serialNumber to null, so GetSerialNumber returns an empty string
                // afterwards.
                info.Clear();
                return false;
            }
            if (info.serialNumber == null)
            {
                return false;
            }
            return true;
        }
        public static bool IsOpen { get; private set; } = false;

        /// <summary>
        /// This is the god function which authenticates the Enky dongle as valid. Call this to make sure that the enky dongle's license is valid
        /// The steps are: 1. check for presence of dongle
        /// 2. check for presence of serial number in the whitelist, if not present then check the attributes of the dongle: enddate, active software name
        /// </summary>
        /// <returns></returns>
        public static LC_Status CheckLicense()
        {
            LC_Status status = LC_Status.SUCCESS;

            if(CheckForDonglePresence())
            {
                // if serial number is present then check if it is in the whitelist array (If HW info is trusted and readable)
                if (info.serialNumber != null)
                {
                    string currentSerialNumber = GetSerialNumber();
                    // SetWhitelist must have been called before this runs with a dongle present,
                    // because Contains is called on the list. A match returns here and skips the
                    // password, block read, product and date checks below.
                    if (SerialWhiteList.Contains(currentSerialNumber))
                    {
                        IsValid = true;
                        return LC_Status.SUCCESS; // If serial id is named for development purposes in the WhiteList, no license is needeed and we can finish here
                    }
                    else
                    {
                        IsValid = false;
                    }
                }
            }
            else
            {
                IsValid = false;
            }

            // Steps run in this order and stop at the first failure. Steps 3 to 5 do nothing and
            // keep the status from step 2.
            for (int i = 0; i < 8; i++)
            {
                switch (i)
                {
                    case 0:
                        status = OpenDongle();
                        break;
                    case 1:
                        status = VerifyPassWD();
                        break;
                    case 2:
                        status = GetDataFromDevice();
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                    case 5:
                        break;
                    case 6:
                        // check if license is expired
                        #region check if the dongle license corresponds to this application (or EndDate is expired)
                        String appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.Replace(".exe", "");
                        // Both checks run, so a wrong product name and a passed end date give the
                        // same OTHER_ERROR. The product names are compared ignoring case through
                        // ToLower.
                        if (License.PRODUCTNAME.ToLower() != LicenseProductName.ToLower())
                        {
                            status = EnkyDongleLicense.LC_Status.OTHER_ERROR;
                        }
                        // EndDate parsed from "dd.MM.yyyy" is midnight at the start of that day,
                        // so the license fails from the first moment of the end day itself.
                        if (EndDate < DateTime.Now)
                        {
                            status = EnkyDongleLicense.LC_Status.OTHER_ERROR;
                        }
                        #endregion
                        break;
                    case 7:
                        status = CloseDongle();
                        break;
                }

                if (status != LC_Status.SUCCESS)
                {
                    ConsoleTextAdd("Error in CheckLicense", true);
                    // The helpers that fail after opening already call CloseDongle, which clears
                    // IsOpen, so this guard keeps the device from being closed twice.
                    if (IsOpen)
                    {
                        CloseDongle();
                    }
                    IsValid = false;
                    return status;
                }
            }

            IsValid = true;
            return status;
        }

        private static String[] SerialWhiteList;
        /// <summary>
        /// Set the list of serial numbers which are in the white list, which if the enky dongle serial number is present then there is no need for other checks
        /// </summary>
        /// <param name="value"></param>
        public static void SetWhitelist(string[] value)
        {
            SerialWhiteList = value;
        }

        /// <summary>
        /// Set the enddate of the license
        /// </summary>
        /// <param name="end"></param>
        private static void SetEndDate(DateTime end)
        {
            EndDate = end;
        }

        /// <summary>
        /// Read all four blocks of data from the Enky Dongle
        /// </summary>
        /// <returns></returns>
        private static LC_Status ReadAllBlocks()
        {
            LC_Status status = LC_Status.SUCCESS;
            for (int i = 0; i < 4; i++)
            {
                status = ReadBlock(i);
                // Stops at the first failing block. Blocks read before it keep their new data, and
                // ReadBlock has already closed the dongle.
                if (status != LC_Status.SUCCESS)
                {
                    ConsoleTextAdd("Error in ReadAllBlocks", true);
                    return status;
                }
            }
            return status;
        }

        /// <summary>
        /// Read the data from the Enky dongle
        /// </summary>
        /// <returns></returns>
        private static LC_Status GetDataFromDevice()
        {
            // Reading needs an open handle. With no handle the call returns SYN_ERROR without
            // touching the device.
            if (!IsOpen)
            {
                return LC_Status.SYN_ERROR;
            }

            // the license contents are in Block 1, so we can just read block 1
            // however, read all blocks to know the details of the license values of EndDate, ProductName etc directly from each block.
            LC_Status status = ReadAllBlocks();
            if (status != LC_Status.SUCCESS)
            {
                return status;
            }
            // Block1 is read as NUL-separated "field:value" entries. Entries with no colon or with
            // more than one colon are ignored, and a later entry with the same field overwrites an
            // earlier one.
            foreach (String str in Encoding.Default.GetString(Block1).Split('\0').Where(x => x.Length != 0).ToList())
            {
                string[] segments = str.Split(':');
                if (segments.Length == 2)
                {
                    string field = segments[0];
                    string value = segments[1];
                    // Fields match by case-insensitive substring, in this order, so a field name
                    // containing both "authenticate" and "enddate" only sets the password.
                    if (field.ToLower().Contains("authenticate"))
                    {
                        AuthenticationPwd = Encoding.Default.GetBytes(value);
                    }
                    else if (field.ToLower().Contains("enddate"))
                    {
                        // A malformed date throws FormatException out of this method instead of
                        // returning a status. If Block1 has no enddate entry, EndDate keeps its
                        // earlier value, which starts as DateTime.MinValue and so fails the expiry
                        // check.
                        EndDate = DateTime.ParseExact(value, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (field.ToLower().Contains("productname"))
                    {
                        LicenseProductName = value;
                    }
                }
            }
            return LC_Status.SUCCESS;
        }

        #region Digest checks
        /// <summary>
        /// Using the secret stored on the device
        /// </summary>
        static Byte[] Digest_Message = Encoding.Default.GetBytes("This is a test message for the digest check");
        /// <summary>
        /// Both digest buffers stay null until their Get methods have run.
        /// </summary>
        static Byte[] Digest_Device = null;
        static Byte[] Digest_Local = null;
        #endregion
    }
}
