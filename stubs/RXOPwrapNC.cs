/*
 * Stands in for the printer wrapper csRXOPwrapNC and the printer behind it; no network traffic.
 * Each simulated device is a folder named by its address under RICOH_DEVICE_ROOT (default: the temp
 * folder's ricoh-devices), so a device outlives one run. It keeps the device's password, and for
 * each product id the installed package (<productId>.zip), its state (<productId>.state) and its
 * menu settings (<productId>.menus). Failures are raised through wrapEvent and return -1.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace csRXOPwrapNC
{
    public delegate void RXOPWrapEvent(int iThreadID, int iType, int iCode, string ip, string sErrMsg);

    public class RXOPwrapNC
    {
        public static event RXOPWrapEvent wrapEvent;

        private readonly string _productId;

        public RXOPwrapNC(string javaClassPath, string jarPath, string productId)
        {
            _productId = productId;
        }

        /// <summary>
        /// The stand-in holds nothing between calls, so there is nothing to release.
        /// </summary>
        public static void CloseRicohWrap()
        {
        }

        public int Refresh(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd, ref string xletName, ref string version, ref string autoRun, ref string runstate, ref string product)
        {
            string device = Connect(address, remoteInstallPwd);
            if (device == null)
            {
                return -1;
            }
            if (!Installed(device))
            {
                return 0;
            }
            XElement information;
            using (ZipArchive zip = ZipFile.OpenRead(DeviceFile(device, "zip")))
            {
                information = Information(zip);
            }
            xletName = (string)information.Element("title");
            version = (string)information.Element("application-ver");
            autoRun = runstate = File.ReadAllText(DeviceFile(device, "state"));
            product = _productId;
            return 1;
        }

        public int Install(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd, string package, bool start)
        {
            string device = Connect(address, remoteInstallPwd);
            if (device == null)
            {
                return -1;
            }
            string productId;
            using (ZipArchive zip = ZipFile.OpenRead(package))
            {
                productId = (string)Information(zip).Element("product-id");
            }
            if (productId != _productId)
            {
                return Fail(address, "Install failed: package is for product " + productId);
            }
            File.Copy(package, DeviceFile(device, "zip"), true);
            File.WriteAllText(DeviceFile(device, "state"), start ? "active" : "loaded");
            return 1;
        }

        public int Uninstall(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Change(address, remoteInstallPwd, device =>
            {
                File.Delete(DeviceFile(device, "zip"));
                File.Delete(DeviceFile(device, "state"));
            });
        }

        public int Start(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Change(address, remoteInstallPwd, device => File.WriteAllText(DeviceFile(device, "state"), "active"));
        }

        public int Stop(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Change(address, remoteInstallPwd, device => File.WriteAllText(DeviceFile(device, "state"), "destroyed"));
        }

        public int CVMVersion(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd, ref string version)
        {
            if (Connect(address, remoteInstallPwd) == null)
            {
                return -1;
            }
            version = "csRXOPwrapNC stand-in on .NET " + Environment.Version;
            return 1;
        }

        public int UpdateMenus(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd, string drs, int drsPort, int refreshInterval, int enableTrace, int socketTimeout)
        {
            string device = Connect(address, remoteInstallPwd);
            if (device == null)
            {
                return -1;
            }
            if (!Installed(device))
            {
                return Fail(address, "Product not installed");
            }
            File.WriteAllLines(DeviceFile(device, "menus"), new[]
            {
                "DRS=" + drs, "DRSPort=" + drsPort, "RefreshInterval=" + refreshInterval, "Trace=" + enableTrace, "SocketTimeout=" + socketTimeout
            });
            return 1;
        }

        public int ChangePwd(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd, string newPwd)
        {
            string device = Connect(address, remoteInstallPwd);
            if (device == null)
            {
                return -1;
            }
            if (string.IsNullOrEmpty(newPwd))
            {
                return Fail(address, "Password change failed: new password is empty");
            }
            File.WriteAllText(Path.Combine(device, "password"), newPwd);
            return 1;
        }

        /// <summary>
        /// The password check every call makes is the whole verification.
        /// </summary>
        public int VerifyPwd(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Connect(address, remoteInstallPwd) == null ? -1 : 1;
        }

        /// <summary>
        /// A reboot keeps every product's state as it was.
        /// </summary>
        public int Reboot(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Connect(address, remoteInstallPwd) == null ? -1 : 1;
        }

        /// <summary>
        /// Reaches the device: its folder, or null after raising the failure. The first call to an
        /// address sets the device's password; later calls must give the same one.
        /// </summary>
        private static string Connect(string address, string remoteInstallPwd)
        {
            if (Uri.CheckHostName(address) == UriHostNameType.Unknown)
            {
                Fail(address, "Device not reachable");
                return null;
            }
            string root = Environment.GetEnvironmentVariable("RICOH_DEVICE_ROOT");
            string device = Path.Combine(string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "ricoh-devices") : root, address);
            string password = Path.Combine(Directory.CreateDirectory(device).FullName, "password");
            if (!File.Exists(password))
            {
                File.WriteAllText(password, remoteInstallPwd ?? "");
            }
            else if (File.ReadAllText(password) != (remoteInstallPwd ?? ""))
            {
                Fail(address, "Authentication failed");
                return null;
            }
            return device;
        }

        /// <summary>
        /// Changes an installed product: 1 when done, 0 when the product is not installed.
        /// </summary>
        private int Change(string address, string remoteInstallPwd, Action<string> change)
        {
            string device = Connect(address, remoteInstallPwd);
            if (device == null)
            {
                return -1;
            }
            if (!Installed(device))
            {
                return 0;
            }
            change(device);
            return 1;
        }

        private static int Fail(string address, string message)
        {
            wrapEvent?.Invoke(Environment.CurrentManagedThreadId, 1, -1, address, message);
            return -1;
        }

        private bool Installed(string device)
        {
            return File.Exists(DeviceFile(device, "zip"));
        }

        private string DeviceFile(string device, string extension)
        {
            return Path.Combine(device, _productId + "." + extension);
        }

        /// <summary>
        /// The information element of the package's one descriptor (*.dalp).
        /// </summary>
        private static XElement Information(ZipArchive zip)
        {
            using (Stream dalp = zip.Entries.Single(e => e.Name.EndsWith(".dalp")).Open())
            {
                return XDocument.Load(dalp).Root.Element("information");
            }
        }
    }
}
