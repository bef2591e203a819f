/*
 * Wraps exports of the native License.dll for the installer, each a cdecl call with strings
 * marshalled as UTF-16. Input calls pass their strings straight through. Output calls give the
 * native side a StringBuilder of fixed capacity to fill, then copy its text into the ref
 * parameter. Every wrapper returns the native result unchanged.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace InstallerBootstrapperApplication
{
    public class LicenseInterface
    {
        /// <summary>
        /// Each extern is bound by its export name ("C", "J", "K", "X" or "Y"), so renaming a
        /// managed method does not change which export it calls.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "C", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetLicenseLockTypeNative(
          string data);
        public static int GetLicenseLockType(string LicensePath)
        {
            return GetLicenseLockTypeNative(LicensePath);
        }

        /// <summary>
        /// Without MarshalAs, a bool return is marshalled as a 4-byte Win32 BOOL, so any nonzero
        /// native value reads as true.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "J", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool InitLicensingNative(
          string data1,
          string data2);
        public static bool InitLicensing(
          string RegSection,
          string AppRegSection)
        {
            return LicenseInterface.InitLicensingNative(RegSection, AppRegSection);
        }

        [DllImport("License.dll", EntryPoint = "K", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetLicensePathNative(StringBuilder data);
        public static bool GetLicensePath(ref string LicensePath)
        {
            // The 256-character capacity is all the native side may write into. The text is copied
            // out whether or not the call succeeds, so on false LicensePath holds whatever the
            // buffer contains, possibly an empty string.
            StringBuilder stringBuilder = new StringBuilder(256);
            bool flag = LicenseInterface.GetLicensePathNative(stringBuilder);
            LicensePath = stringBuilder.ToString();
            return flag;
        }

        [DllImport("License.dll", EntryPoint = "X", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetCompanyNameNative(StringBuilder data);
        public static bool GetCompanyName(ref string CompanyName)
        {
            // Works like GetLicensePath but with a 1024-character buffer, as does GetUserName
            // below.
            StringBuilder stringBuilder = new StringBuilder(1024);
            bool flag = LicenseInterface.GetCompanyNameNative(stringBuilder);
            CompanyName = stringBuilder.ToString();
            return flag;
        }

        [DllImport("License.dll", EntryPoint = "Y", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetUserNameNative(StringBuilder data);
        public static bool GetUserName(ref string Username)
        {
            StringBuilder stringBuilder = new StringBuilder(1024);
            bool flag = LicenseInterface.GetUserNameNative(stringBuilder);
            Username = stringBuilder.ToString();
            return flag;
        }
    }
}
