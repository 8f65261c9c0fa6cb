/*
 * Manages licence data for the application: a licence key, an email address, an expiry date, a
 * trial flag and a hardware fingerprint. Each value is stored Triple DES encrypted and Base64
 * encoded in one hashtable, which AppStorageMachine loads once under a fixed name and rewrites
 * after every change. Register methods encrypt and store a value, and the matching Get methods
 * read it back and decrypt it with the same key. MachineInfo builds the fingerprint by querying
 * WMI hardware classes and reducing the text to an eight-digit checksum. Encrypt is separate: it
 * is a one-way MD5 digest written as four five-character groups.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using CustomControlLibrary;

namespace MySecurity
{
    public class Encryption
    {
        /// <summary>
        /// Loaded once, when the class is first used, from the same storage name that SaveRegistry
        /// writes back to. All stored values are strings.
        /// </summary>
        private static Hashtable rkeys = AppStorageMachine.GetHashtable("Xgf67LaSsi37");

        /// <summary>
        /// One-way: nothing reverses this result, so a value can only be checked by hashing it
        /// again with the same key and comparing.
        /// </summary>
        public static string Encrypt(string cleanString, string key)
        {
            // Null or empty input returns "" without hashing, so all such inputs map to the same
            // result.
            if (String.IsNullOrEmpty(cleanString)) return "";
            // UnicodeEncoding is UTF-16, so each character adds two bytes to the hashed input, and
            // fixed text surrounds the value and key.
            byte[] clearBytes = new UnicodeEncoding().GetBytes("Nadia" + cleanString + key + "Tomas");
            byte[] hashedBytes = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(clearBytes);
            string hashs = System.BitConverter.ToString(hashedBytes);
            // BitConverter gives "XX-XX-..." with a dash after each byte, so each byte sits at
            // index 3*i. The picks take the first 10 bytes (20 hex digits) and regroup them by
            // fives. For example, bytes 01 23 45 67 89 AB CD EF 01 23 give
            // "01234-56789-ABCDE-F0123", which is always 23 characters.
            string hash = hashs.Substring(0, 2) + hashs.Substring(3, 2) + hashs.Substring(6, 1) + "-" + hashs.Substring(7, 1) + hashs.Substring(9, 2) + hashs.Substring(12, 2) + "-" + hashs.Substring(15, 2) + hashs.Substring(18, 2) + hashs.Substring(21, 1) + "-" + hashs.Substring(22, 1) + hashs.Substring(24, 2) + hashs.Substring(27, 2);
            return hash;
        }

        /// <summary>
        /// Reversible counterpart of TwoWayDecrypt. The output is Base64 of the cipher bytes, and
        /// PKCS7 pads to the next 8-byte block. For example, the 6-byte "311224" becomes 8 bytes,
        /// which is 12 Base64 characters.
        /// </summary>
        public static string TwoWayEncrypt(string input, string key)
        {
            if (String.IsNullOrEmpty(input)) return "";
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            // Triple DES accepts only 16- or 24-byte keys, so the key must encode to one of those
            // lengths in UTF-8, otherwise setting Key throws.
            tdes.Key = System.Text.Encoding.UTF8.GetBytes(key);
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform transform = tdes.CreateEncryptor();
            byte[] encoded = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
            tdes.Clear();

            return Convert.ToBase64String(encoded, 0, encoded.Length);
        }

        /// <summary>
        /// Exact inverse of TwoWayEncrypt and needs the same key. Input that is not Base64 throws
        /// FormatException, and callers here either let it propagate or catch it.
        /// </summary>
        public static string TwoWayDecrypt(string input, string key)
        {
            if (String.IsNullOrEmpty(input)) return "";
            byte[] inputBytes = Convert.FromBase64String(input);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = System.Text.Encoding.UTF8.GetBytes(key);
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform transform = tdes.CreateDecryptor();
            byte[] decoded = transform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
            tdes.Clear();

            return System.Text.Encoding.UTF8.GetString(decoded);

        }

        private static long hextolong(string hex1)
        {
            // AllowHexSpecifier takes bare hex digits with no "0x" prefix, so "FF" gives 255.
            return Int64.Parse(hex1, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        private static int hextoint(string hex1)
        {
            return Int32.Parse(hex1, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        private static string inttohex(int intval)
        {
            // Uppercase with no padding, so 255 gives "FF".
            return intval.ToString("X");
        }

        private static string longtohex(long longval)
        {
            return longval.ToString("X");
        }


        /// <summary>
        /// Writes only when no machine ID is stored yet, so the first fingerprint recorded is kept
        /// even if the hardware later changes.
        /// </summary>
        public static void RegisterMachineID()
        {
            string currbox = RegistryGetValue("MacID", "").ToString();
            if (String.IsNullOrEmpty(currbox))
            {

                string box = MachineInfo.FullFingerPrint();
                string enc = TwoWayEncrypt(box, "REPLACE_WITH_24_CHAR_KEY");
                RegistrySetValue("MacID", enc);
            }
        }

        /// <summary>
        /// expDate is expected as DDMMYY, the layout GetExpiry parses. Type 0 is written only if no
        /// expiry exists yet, so calling it again cannot move the date. Positive types always
        /// overwrite, and negative types change nothing.
        /// </summary>
        public static void RegisterExpiry(int expType, string expDate)
        {

            string currexp = RegistryGetValue("Exp", "").ToString();

            if (expType == 0 && String.IsNullOrEmpty(currexp))
            {
                //expiry date
                string enexp = TwoWayEncrypt(expDate, "REPLACE_WITH_24_CHAR_KEY");
                RegistrySetValue("Exp", enexp);
                // Ttype "0" is what GetTrialMode reports as trial mode.
                RegistrySetValue("Ttype", "0");

            }
            else if (expType > 0)
            {
                string newexp;
                if (expType == 1)
                {
                    newexp = expDate;
                }
                else if (expType == 2)
                {
                    newexp = expDate;
                }
                else
                {
                    // Any type above 2 stores a fixed past date, so GetExpiry returns a date
                    // already gone.
                    newexp = "010100"; //1 jan 2000 = expired 
                }
                string enexp = TwoWayEncrypt(newexp, "REPLACE_WITH_24_CHAR_KEY");
                RegistrySetValue("Exp", enexp);
                RegistrySetValue("Ttype", expType.ToString());
            }
        }

        public static void RegisterKey(string LicKey)
        {
            string enexp = TwoWayEncrypt(LicKey, "REPLACE_WITH_24_CHAR_KEY");
            RegistrySetValue("Key", enexp);
        }

        public static void RegisterEmail(string email)
        {
            string enexp = TwoWayEncrypt(email, "REPLACE_WITH_24_CHAR_KEY");
            RegistrySetValue("Em", enexp);
        }

        public static string GetKey()
        {
            // The empty check avoids decrypting when nothing is stored and returns "" instead.
            string cipher = RegistryGetValue("Key", "").ToString();
            if (cipher == "")
            {
                return "";
            }
            return TwoWayDecrypt(cipher, "REPLACE_WITH_24_CHAR_KEY");
        }

        public static string GetEmail()
        {
            string cipher = RegistryGetValue("Em", "").ToString();
            if (cipher == "")
            {
                return "";
            }
            return TwoWayDecrypt(cipher, "REPLACE_WITH_24_CHAR_KEY");
        }

        public static string GetMachineID()
        {
            string cipher = RegistryGetValue("MacID", "").ToString();
            // No empty check is needed here because TwoWayDecrypt already returns "" for empty
            // input.
            return TwoWayDecrypt(cipher, "REPLACE_WITH_24_CHAR_KEY");
        }

        public static string GetExpiryString()
        {

            try
            {
                string cipher = RegistryGetValue("Exp", "").ToString();

                if (cipher == "")
                {
                    // Thrown only to reach the catch, so a missing value and a failed decryption
                    // both yield "".
                    throw new Exception("no expiry!");
                }
                string plain = TwoWayDecrypt(cipher, "REPLACE_WITH_24_CHAR_KEY");
                return plain;
            }
            catch
            {
                return "";
            }
        }

        public static DateTime GetExpiry()
        {

            try
            {
                string cipher = RegistryGetValue("Exp", "").ToString();

                if (cipher == "")
                {
                    throw new Exception("no expiry!");
                }
                string plain = TwoWayDecrypt(cipher, "REPLACE_WITH_24_CHAR_KEY");
                // Plain text is DDMMYY. For example, "311224" gives day 31, month 12 and year
                // 2000+24=2024, so years range from 2000 to 2099.
                string day = plain.Substring(0, 2);
                string month = plain.Substring(2, 2);
                string year = plain.Substring(4, 2);

                DateTime result = new DateTime(2000 + Int32.Parse(year), Int32.Parse(month), Int32.Parse(day));
                return result;
            }
            catch
            {
                // Any missing, undecryptable or invalid date (such as month 13) gives
                // DateTime.MinValue.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// True only when Ttype is exactly "0". A missing Ttype reads as "" and gives false, while
        /// an exception gives true.
        /// </summary>
        public static bool GetTrialMode()
        {
            try
            {
                string plain = RegistryGetValue("Ttype", "").ToString();
                if (plain == "0")
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return true;
            }
        }


        private static string RegistryGetValue(string key, string defaultValue)
        {
            if (rkeys.ContainsKey(key))
            {
                return rkeys[key].ToString();
            }
            return defaultValue;
        }

        /// <summary>
        /// Every write saves the whole table at once, so several Register calls each rewrite
        /// storage.
        /// </summary>
        private static void RegistrySetValue(string key, string value)
        {
            if (rkeys.ContainsKey(key))
            {
                rkeys[key] = value;
            }
            else
            {
                rkeys.Add(key, value);
            }
            SaveRegistry();
        }


        private static void SaveRegistry()
        {
            AppStorageMachine.SetHashtable("Xgf67LaSsi37", rkeys);
        }

    }

    public class MachineInfo
    {
        /// <summary>
        /// Joins five hardware sources and falls back to the video controller, then to fixed text,
        /// when all are empty. Any exception, such as a WMI failure, gives the checksum of a
        /// different fixed text. The result is the eight-character pack value.
        /// </summary>
        public static string FullFingerPrint()
        {
            string fp;
            try
            {
                //get all 5
                fp = (macId() + motherboardId() + biosId() + cpuId() + diskId()).Trim();
                if (fp == "") { fp = videoId(); }
                if (fp == "") { fp = "GENERIC FINGERPRINT normal"; }


                fp = pack(fp);
            }
            catch
            {
                fp = pack("GENERIC FINGERPRINT exception");
            }
            return fp;

        }

        /// <summary>
        /// Takes only the first non-empty source in the order below, so reordering the checks
        /// changes the value for the same machine. The result is "9" followed by the
        /// eight-character pack, making nine characters.
        /// </summary>
        public static string FingerPrint()    //do not change this function
        {
            string fp = motherboardId();
            if (fp == "") { fp = macId(); }
            if (fp == "") { fp = biosId(); }
            if (fp == "") {fp = cpuId();}
            if (fp == "") {fp =diskId();}
            if (fp == "") { fp = videoId(); }
            if (fp == "") { fp = "GENERIC FINGERPRINT";}
            
            return "9" + pack(fp);
        }

        /// <summary>
        /// Returns the first instance whose wmiMustBeTrue property reads "True" and whose
        /// wmiProperty can be read. An instance whose property is null makes ToString throw, which
        /// the empty catch skips, moving on to the next one.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
        {
            string result = "";
            System.Management.ManagementClass mc = new System.Management.ManagementClass(wmiClass);
            System.Management.ManagementObjectCollection moc = mc.GetInstances();
            foreach (System.Management.ManagementObject mo in moc)
            {
                //Only get the first one
                if (result == "")
                {
                    if (mo[wmiMustBeTrue].ToString() == "True")
                    {
                        //Add the first instance with a value.
                        try
                        {
                            result = mo[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return result.Trim();
        }

        /// <summary>
        /// Same as the overload above but with no filter, so it returns the first instance with a
        /// readable property, or "".
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty)
        {
            string result = "";
            System.Management.ManagementClass mc = new System.Management.ManagementClass(wmiClass);
            System.Management.ManagementObjectCollection moc = mc.GetInstances();
            foreach (System.Management.ManagementObject mo in moc)
            {
                //Only get the first one
                if (result == "")
                {
                    //Add the first instance with a value.
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result.Trim();
        }

        private static string cpuId()
        {
            //Uses first CPU identifier available in order of preference
            //Don't get all identifiers, as very time consuming
            string retVal = identifier("Win32_Processor", "UniqueId");
            if (retVal == "") //If no UniqueID, use ProcessorID
            {
                retVal = identifier("Win32_Processor", "ProcessorId");
                if (retVal == "") //If no ProcessorId, use Name
                {
                    retVal = identifier("Win32_Processor", "Name");
                    if (retVal == "") //If no Name, use Manufacturer
                    {
                        retVal = identifier("Win32_Processor", "Manufacturer");
                    }
                    //Add clock speed for extra security
                    retVal +=identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            return retVal.Trim();
        }

        //BIOS Identifier
        private static string biosId()
        {
            string a = identifier("Win32_BIOS", "IdentificationCode");
            string b = identifier("Win32_BIOS", "SerialNumber");
            // Plain concatenation, so an empty part simply drops out.
            return a + b;
        }

        //Main physical hard drive ID
        private static string diskId()
        {
            return identifier("Win32_DiskDrive", "Model")
            + identifier("Win32_DiskDrive", "Manufacturer")
            + identifier("Win32_DiskDrive", "Signature");
            
        }

        //Motherboard ID
        private static string motherboardId()
        {
            return identifier("Win32_BaseBoard", "Model")
            + identifier("Win32_BaseBoard", "Manufacturer")
            + identifier("Win32_BaseBoard", "Name");
        }

        //Primary video controller ID
        private static string videoId()
        {
            return identifier("Win32_VideoController", "DriverVersion")
            + identifier("Win32_VideoController", "Name").Trim();
        }

        //First enabled network card ID / mac address
        private static string macId()
        {
            // Only network adapters with IPEnabled reading "True" count, and the first such
            // adapter's MAC address is used.
            return identifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled").Trim();
        }


        /// <summary>
        /// Weighted character sum with weights starting at 2. For example, "AB" gives 65*2 + 66*3 =
        /// 328, which becomes "00000328". Sums over eight digits keep their first eight, so
        /// 123456789 gives "12345678".
        /// </summary>
        private static string pack(string text)
        {
            string pack;
            int integrity = 0;
            int count = 1;
            foreach (char c in text)
            {
                count++;
                // Long text can overflow int, and it wraps because arithmetic here is unchecked. A
                // negative sum keeps its minus sign as the first of the eight characters.
                integrity = integrity + c * count;
            }
            pack = integrity.ToString("00000000").Substring(0, 8);
            return pack;
        }



    }

    /// <summary>
    /// Process-wide licence state as public static fields, starting as unlicensed with no key or
    /// email.
    /// </summary>
    public static class Licence
    {
        public static string LicenceKey = null;
        public static string Email = null;
        public static bool Licenced = false;
    }

}
