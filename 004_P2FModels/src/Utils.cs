/*
 * Static helpers: registry and OS probes, a text-to-Base64 encrypt/decrypt pair, string checks and
 * cleanup of fax page files. Encrypt_Obsolete and Decrypt_Obsolete get their algorithm from
 * GetSymetricAlgorithm, which consults FIPSEnabled. Both rebuild the key and IV from the hash and
 * salt fields, so changing either field breaks values stored earlier. CleanupFiles hands folders
 * to DeleteDirectory, which recurses through DeleteAllContentsInDirectory and logs failures
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Text;
using log4net;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Threading;

namespace P2FModels
{
    public static class Utils
    {
        /// <summary>
        /// Fixed salt and, below, a fixed password for key derivation, so the same key and IV come
        /// out on every machine.
        /// </summary>
        static readonly byte[] salt = { (byte)'S', (byte)'A', (byte)'L', (byte)'T', (byte)'_', (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E', (byte)'H' };
        private const string hash = "HASH_PLACEHOLDER";
        /// <summary>
        /// Anchored and case-insensitive, so the whole input must match: allowed symbols with
        /// single dots between runs, an @, then dot-separated labels that start and end with a
        /// letter or digit. Doubled or leading dots, surrounding spaces or a domain without a dot
        /// all fail.
        /// </summary>
        private static Regex emailAddressRegex = new Regex("^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly ILog log = LogManager.GetLogger(typeof(Utils));

        /// <summary>
        /// Gets Product name from Assembly data returns blank if it cannot find
        /// </summary>
        public static string AssemblyProduct
        {
            get
            {
                // GetExecutingAssembly is the assembly that contains Utils, so this reports that
                // assembly's product, not the calling application's; inherited attributes are not
                // searched.
                object[] c = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (c.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)c[0]).Product;
            }
        }

        /// <summary>
        /// Gets the Symetric Algoritm used for encryption
        /// depends om if we are in FIPS mode or not
        /// </summary>
        /// <returns></returns>
        public static SymmetricAlgorithm GetSymetricAlgorithm()
        {
            // Under FIPS policy .NET Framework refuses to create the managed RijndaelManaged, so
            // the CSP-based AES class is returned instead; each call builds a new instance.
            if (FIPSEnabled())
            {
                return new AesCryptoServiceProvider();
            }
            else
            {
                return new RijndaelManaged();
            }
        }
        /// <summary>
        /// Checks the Registry in the machine to see if FIPS are enabled on the Environment
        /// </summary>
        /// <returns></returns>
        public static bool FIPSEnabled()
        {
            try
            {
                // The FipsAlgorithmPolicy subkey with its Enabled value is tried first; only when
                // that subkey is absent is the FIPSAlgorithmPolicy value under Lsa read.
                RegistryKey registry = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy");
                if (registry != null)
                {
                    // A missing value reads as 0, so false; a non-DWORD value makes the int cast
                    // throw, and the catch below turns that, or any registry error, into false.
                    using (registry)
                        return ((int)registry.GetValue("Enabled", 0) == 1);
                }
                else
                {
                    registry = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa");
                    if (registry == null)
                    {
                        return false;
                    }
                    else
                    {
                        using (registry)
                            return ((int)registry.GetValue("FIPSAlgorithmPolicy", 0) == 1);
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This method should only be used to decrypt 
        /// a password that was encrypted with the Obsoleted
        /// Encrypt_Obsolete method
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Decrypt_Obsolete(string value)
        {
            SymmetricAlgorithm algorithm = GetSymetricAlgorithm();
            byte[] encryptedBytes = Convert.FromBase64String(value);
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(hash, salt);
            // Key bytes are drawn before IV bytes from one derivation stream: with a 256-bit key
            // and 128-bit block, bytes 0-31 form the key and 32-47 the IV. Encrypt_Obsolete draws
            // them in the same order, which is what lets the two match.
            algorithm.Key = pdb.GetBytes(algorithm.KeySize / 8);
            algorithm.IV = pdb.GetBytes(algorithm.BlockSize / 8);
            using (MemoryStream msDecrypt = new MemoryStream())
            {
                // Disposing the CryptoStream at the end of this using flushes the final block and
                // strips padding, so ToArray must follow it; a wrong key or damaged data throws
                // CryptographicException there.
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, algorithm.CreateDecryptor(), CryptoStreamMode.Write))
                    csDecrypt.Write(encryptedBytes, 0, encryptedBytes.Length);
                byte[] decrypted = msDecrypt.ToArray();
                return Encoding.UTF8.GetString(decrypted);
            }
        }

        /// <summary>
        /// This Encryption Method should be only used 
        /// to keep backwards compatibility with Older
        /// P2F versions that do not support FIPS 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Encrypt_Obsolete(string value)
        {
            SymmetricAlgorithm algorithm = GetSymetricAlgorithm();
            byte[] plainBytes = Encoding.UTF8.GetBytes(value);

            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(hash, salt);
            algorithm.Key = pdb.GetBytes(algorithm.KeySize / 8);
            algorithm.IV = pdb.GetBytes(algorithm.BlockSize / 8);
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
                    csEncrypt.Write(plainBytes, 0, plainBytes.Length);
                    // Despite the indentation, this runs after the CryptoStream is disposed,
                    // because its using covers only the Write; the padded final block is therefore
                    // already in msEncrypt.
                    byte[] encrypted = msEncrypt.ToArray();
                    return Convert.ToBase64String(encrypted);
            }
        }

        /// <summary>
        /// Returns the Registry String Locations for the Office Outlook 
        /// Clients on Windows and Windows 64bit enviornment
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetOutlook6432Versions()
        {
            // Paths carry no hive, so the caller picks the hive and registry view; a fresh
            // dictionary is returned on each call.
            return new Dictionary<string, string> {

                    {"Outlook.Application.15", @"SOFTWARE\Microsoft\Office\15.0\Outlook"},
                    {"Outlook.Application.14", @"SOFTWARE\Microsoft\Office\14.0\Outlook"},
                    {"Outlook.Application.12", @"SOFTWARE\Microsoft\Office\12.0\Outlook"}
                };
        }

        /// <summary>
        /// Wether is Windows vista or Higher
        /// </summary>
        /// <returns></returns>
        public static bool IsVista()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            // Any NT release with major version 6 or above, Vista and later, returns true.
            if (PlatformID.Win32NT == osInfo.Platform &&
                osInfo.Version.Major >= 6)
                return true;

            return false;
        }

        /// <summary>
        /// The old default outlook profiles that Windows uses
        /// </summary>
        /// <returns></returns>
        public static List<string> GetOutlookProfileLocations()
        {
            // Highest Office version comes first and the Windows Messaging Subsystem path last, so
            // callers walking in order find newer profile locations first.
            return new List<string> {
                
                    @"Software\Microsoft\Office\18.0\Outlook\Profiles",
                    @"Software\Microsoft\Office\17.0\Outlook\Profiles",
                    @"Software\Microsoft\Office\16.0\Outlook\Profiles",
                    @"Software\Microsoft\Office\15.0\Outlook\Profiles",
                    @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles"
                };
        }

        /// <summary>
        /// Checks if the Email pass in is a valid Email
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <returns></returns>
        public static bool IsValidEmail(string emailAddress)
        {
            // A null address throws ArgumentNullException from Regex.IsMatch rather than returning
            // false.
            return emailAddressRegex.IsMatch(emailAddress);
        }

        /// <summary>
        /// Parses through the string and returns ONLY numeric values
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string NumericOnly(string value)
        {
            if (value == null)
                return string.Empty;

            // Each run of non-digit characters is removed and digits keep their order: "+1 (800)
            // 12-34" becomes "18001234", and a string with no digits becomes empty.
            string result = Regex.Replace(value, "[^0-9]+", string.Empty, RegexOptions.IgnoreCase);

            return result ?? "";
        }

        /// <summary>
        /// Cleans the TIFF Files and Group Files
        /// from the print2Fax Installation Directory
        /// </summary>
        /// <param name="fileList"></param>
        public static void CleanupFiles(List<string> fileList)
        {
            // Only a null list throws; failures on single files are logged and the loop moves on
            // to the next entry.
            if (fileList == null)
            {
                throw new ArgumentNullException("fileList");
            }

            foreach (var faxPageFile in fileList)
            {
                try
                {
                    log.InfoFormat("Cleaning up TIFF file {0}", faxPageFile);
                    File.Delete(faxPageFile);
                }
                catch (Exception ex)
                {
                    log.Error("Error cleaning up tiff file: " + faxPageFile, ex);
                }
                string directoryName = Path.GetDirectoryName(faxPageFile) + "\\";
                // The group file sits beside the page file with the same base name and a .grp
                // extension, so C:\Fax\job12-3.tif pairs with C:\Fax\job12-3.grp.
                var filename = directoryName + Path.GetFileNameWithoutExtension(faxPageFile) + ".grp";
                log.InfoFormat("Checking for existence of group file {0}", filename);

                if (!File.Exists(filename))
                {
                    log.InfoFormat("Could not find group file {0}", filename);
                    string baseFileName = Path.GetFileNameWithoutExtension(faxPageFile);
                    int dashIndex = baseFileName.LastIndexOf("-");
                    // The fallback drops everything from the last dash, so job12-3 looks for
                    // job12.grp; without a dash the name is unchanged and the same missing file is
                    // checked again.
                    filename = directoryName + (dashIndex >= 0 ? baseFileName.Substring(0, dashIndex) : baseFileName) + ".grp";
                    log.InfoFormat("Checking for alternate group file {0}", filename);

                    if (!File.Exists(filename))
                    {
                        log.WarnFormat("Could not find group file {0}", filename);
                        // When neither group file exists, the folder step below is also skipped
                        // for this page file.
                        continue;
                    }
                }

                try
                {
                    log.InfoFormat("Cleaning up group file {0}", filename);
                    File.Delete(filename);
                }
                catch (Exception ex)
                {
                    log.Error("Error cleaning up group file: " + filename, ex);
                }

                // The working folder is named after the full base name of the page file, dash part
                // included, e.g. C:\Fax\job12-3, not the shortened group name.
                string folderPath = directoryName + Path.GetFileNameWithoutExtension(faxPageFile);
                if (Directory.Exists(folderPath))
                {
                    //The "DeleteDirectory" method will not be executed if the Thread is not stopped for a moment. 
                    Thread.Sleep(1000);
                    // DeleteDirectory logs its own failures and never throws, so the loop
                    // continues.
                    Utils.DeleteDirectory(folderPath);
                    log.InfoFormat("Deleting the Directory {0}", folderPath);
                }
            }
        }

        /// <summary>
        /// With DeleteAllContentsInDirectory this recurses depth-first: contents are cleared, then
        /// the folder is removed non-recursively, which fails if anything remains; that failure is
        /// only logged as a warning.
        /// </summary>
        private static void DeleteDirectory(string targetDirectory)
        {
            try
            {
                DeleteAllContentsInDirectory(targetDirectory);

                Directory.Delete(targetDirectory, false);
            }
            catch (Exception ex)
            {
                log.Warn("Error while deleting " + targetDirectory, ex);
            }

        }

        private static void DeleteAllContentsInDirectory(string targetDirectory)
        {
            try
            {
                log.Info("Trying to delete Print2Fax ProgramData files...");
                // Both lists are taken before any deletion; if the folder cannot be listed, the
                // outer catch logs it and nothing inside is removed.
                string[] files = Directory.GetFiles(targetDirectory);
                string[] directories = Directory.GetDirectories(targetDirectory);

                foreach (string file in files)
                {
                    try
                    {
                        // Resetting attributes clears read-only and similar flags, without which
                        // File.Delete would refuse read-only files.
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                        log.Info(file + " deleted from " + targetDirectory);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to delete " + file + " from " + targetDirectory, ex);
                    }
                }

                foreach (string directory in directories)
                {
                    try
                    {
                        DeleteDirectory(directory);
                        log.Info("Directory " + directory + " deleted");
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to delete directory " + directory, ex);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Exception Details:", ex);
            }
        }


        /// <summary>
        /// Trims the string and if they string is empty returns true otherwise false
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsTrimStringNullOrEmpty(string value)
        {
            if (value == null)
            {
                return true;
            }

            // Whitespace-only input such as "   " trims to length zero and counts as empty.
            value = value.Trim();
            if (value.Length == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes and Object value parameter and converts it to a String.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static String ToString(object value, String defaultValue)
        {
            if (value == DBNull.Value || value == null)
            {
                return defaultValue;
            }

            // Blank or whitespace-only strings also give the default; non-blank strings are
            // returned untrimmed.
            if (value is string && Utils.IsTrimStringNullOrEmpty(value.ToString()))
            {
                return defaultValue;
            }
            try
            {
                // Invariant culture keeps output independent of machine settings: 1.5 becomes
                // "1.5" even where the local decimal separator is a comma. If the conversion
                // throws, a warning is logged and the default is returned.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                log.WarnFormat("Error converting value to STRING: {0}", value);
                log.WarnFormat("Will return default STRING value: {0}", defaultValue);
            }

            return defaultValue;
        }
    }
}
