/*
 * Prepares the application at startup by making sure its working folders exist, pointing native
 * DLL loading at the CadEx folder and activating the CadEx license. It then checks a local key
 * file against a value derived from this machine's hardware. Identifiers read through WMI are
 * concatenated, hashed with SHA-256 and encrypted with TripleDES in ECB mode. The result is
 * Base64-encoded and hashed again, and the hex text must equal Key.txt. A missing key file or a
 * failed CadEx activation calls Shutdown, while a key mismatch only sets
 * C_Program.LicenseActivated to false.
 */
using MoonSharp.Interpreter;

using MyCAM.Classes;

using Microsoft.Win32;

using System;



using System.Data;

using System.IO;


using System.Runtime.InteropServices;

using System.Security.Cryptography;

using System.Text;


using System.Windows;

using System.Management;





namespace MyCAM{
    /// <summary>

    /// Interaction logic for App.xaml

    /// </summary>

    public partial class App : System.Windows.Application {

        /// <summary>
        /// The Win32 SetDllDirectory adds the given folder to the process's DLL search path, so it
        /// has to run before the first CadEx call loads its native libraries.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDllDirectory(string lpPathName);

        public App()
        {
            /*
             * Create directories if they don't exists
             * 
             */

            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathLicense))
            {
                // Directory.CreateDirectory also creates any missing parent folders, so these
                // checks work in any order.
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathLicense);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathSystem))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathSystem);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathProcessor))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathProcessor);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathSettings))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathSettings);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathProjects))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathProjects);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathProfiles))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathProfiles);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathPreforms))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathPreforms);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathGCodes))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathGCodes);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathMacros))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathMacros);
            }
            if (!System.IO.Directory.Exists(MyCAM.Classes.C_Program.PathImport))
            {
                System.IO.Directory.CreateDirectory(MyCAM.Classes.C_Program.PathImport);
            }
            /*
             *
             * Seteo la ruta de las Dll de CadEx 
             * 
             */
            SetDllDirectory(MyCAM.Classes.C_Program.PathCadEx);

            #region Verificacion de licencia CadEx

            // The CadEx key comes from cadex.LicenseKey.Value.
            string Licencia = cadex.LicenseKey.Value();
            if (!cadex.LicenseManager.Activate(Licencia))
            {
                System.Windows.MessageBox.Show("Failed to activate license [CE]");
                // Shutdown only asks the application to end and does not leave the constructor, so
                // without a return the local license check below still runs.
                Shutdown();
            }

            #endregion

            #region Verificacion de licencia localcad

            /*
             * Verifico que exista la licencia en la ruta
             * 
             */

            string Path_ = System.IO.Path.Combine(MyCAM.Classes.C_Program.PathLicense, "Key.txt");

            // Here the return stops the constructor before any WMI query, so LicenseActivated
            // keeps whatever value it had.
            if (!System.IO.File.Exists(Path_))
            {
                System.Windows.MessageBox.Show("Key.txt don't found");
                Shutdown();
                return;
            }

            /*
             * Obtengo la informacion de hardware necesaria para la clave de activacion
             * 
             */
            string idHardware = "";
            // The UUID of every product record is appended, and a null property adds nothing
            // because of the ?. and string concatenation with null.
            ManagementObjectSearcher mos1 = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct");

            foreach (ManagementObject info in mos1.Get())
            {
                idHardware += info["UUID"]?.ToString();
            }

            mos1 = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter");
            // Only the first adapter in WMI enumeration order that has a non-null GUID
            // contributes, because the break ends the loop.
            foreach (ManagementObject info in mos1.Get())
            {
                if (info["GUID"] != null)
                {
                    idHardware += info["GUID"]?.ToString();
                    break;
                }
            }
            // BIOS and then baseboard serial numbers are appended; changing the order of these
            // sources changes the final hash.
            mos1 = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
            foreach (ManagementObject info in mos1.Get())
            {
                idHardware += info["SerialNumber"]?.ToString();
            }
            mos1 = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            foreach (ManagementObject info in mos1.Get())
            {
                idHardware += info["SerialNumber"]?.ToString();
            }

            byte[] bytes;
            System.Security.Cryptography.SHA256 shaM = System.Security.Cryptography.SHA256.Create();
            ASCIIEncoding encoder = new ASCIIEncoding();
            // ASCIIEncoding turns any non-ASCII character into '?' before hashing.
            bytes = shaM.ComputeHash(encoder.GetBytes(idHardware));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so the 32-byte digest gives a
                // 64-character string.
                sb.AppendFormat("{0:x2}", bytes[i]);
            }
            string hash = sb.ToString();

            byte[] MessageBytes = System.Text.UTF8Encoding.UTF8.GetBytes(hash);
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            TripleDES tdes = System.Security.Cryptography.TripleDES.Create();
            // The TripleDES key is the 16-byte MD5 digest of a fixed string. With the default
            // PKCS7 padding, the 64 input bytes fill 8 blocks plus one full padding block, giving
            // 72 bytes and 96 Base64 characters.
            tdes.Key = md5.ComputeHash(System.Text.UTF8Encoding.UTF8.GetBytes("LICENSE_SALT_PLACEHOLDER"));
            tdes.Mode = CipherMode.ECB;
            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] ResultBytes = cTransform.TransformFinalBlock(MessageBytes, 0, MessageBytes.Length);
            string Base64String = Convert.ToBase64String(ResultBytes);
            // A second SHA-256 over the Base64 text produces the 64-character lowercase hex value
            // that is compared with the file.
            shaM = System.Security.Cryptography.SHA256.Create();
            encoder = new ASCIIEncoding();
            bytes = shaM.ComputeHash(encoder.GetBytes(Base64String));
            sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.AppendFormat("{0:x2}", bytes[i]);
            }
            string Resultado = sb.ToString();
            // ReadAllText keeps the file content exactly, so a trailing newline or uppercase hex
            // in Key.txt fails the case-sensitive comparison.
            string key = System.IO.File.ReadAllText(Path_);


            // A mismatch does not close the application; it only records the result for other code
            // to read.
            if (Resultado != key)
            {
                C_Program.LicenseActivated = false;
            }
            else
            {
                C_Program.LicenseActivated = true;
            }

            #endregion
        }

    }

}
