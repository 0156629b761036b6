/*
 * Stands in for the printer wrapper csRXOPwrapNC and the printer behind it; no network traffic.
 * Each simulated device is a folder named by its address under RICOH_DEVICE_ROOT (default: the temp
 * folder's ricoh-devices), so a device outlives one run. It keeps the device's remote-install
 * password (password), which guards every call, and its admin password (adminPassword), which
 * ChangePwd changes and VerifyPwd checks; the first call to an address sets both. For each product
 * id it keeps the installed package (<productId>.zip), its state (<productId>.state) and its menu
 * settings (<productId>.menus). Failures are raised through wrapEvent and return -1.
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
            string device = Connect(address, remoteInstallPwd, adminPwd);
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
            string device = Connect(address, remoteInstallPwd, adminPwd);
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
            return Change(address, remoteInstallPwd, adminPwd, device =>
            {
                File.Delete(DeviceFile(device, "zip"));
                File.Delete(DeviceFile(device, "state"));
            });
        }

        public int Start(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Change(address, remoteInstallPwd, adminPwd, device => File.WriteAllText(DeviceFile(device, "state"), "active"));
        }

        public int Stop(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Change(address, remoteInstallPwd, adminPwd, device => File.WriteAllText(DeviceFile(device, "state"), "destroyed"));
        }

        public int CVMVersion(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd, ref string version)
        {
            if (Connect(address, remoteInstallPwd, adminPwd) == null)
            {
                return -1;
            }
            version = "csRXOPwrapNC stand-in on .NET " + Environment.Version;
            return 1;
        }

        public int UpdateMenus(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd, string drs, int drsPort, int refreshInterval, int enableTrace, int socketTimeout)
        {
            string device = Connect(address, remoteInstallPwd, adminPwd);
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
            string device = ConnectAsAdmin(address, remoteInstallPwd, adminPwd);
            if (device == null)
            {
                return -1;
            }
            if (string.IsNullOrEmpty(newPwd))
            {
                return Fail(address, "Password change failed: new password is empty");
            }
            File.WriteAllText(Path.Combine(device, "adminPassword"), newPwd);
            return 1;
        }

        /// <summary>
        /// Checks the device's admin password.
        /// </summary>
        public int VerifyPwd(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return ConnectAsAdmin(address, remoteInstallPwd, adminPwd) == null ? -1 : 1;
        }

        /// <summary>
        /// A reboot keeps every product's state as it was.
        /// </summary>
        public int Reboot(string certPath, string certName, string certPwd, bool tls, bool certless, int timeout, string address, string remoteInstallPwd, string adminUser, string adminPwd)
        {
            return Connect(address, remoteInstallPwd, adminPwd) == null ? -1 : 1;
        }

        /// <summary>
        /// Reaches the device: its folder, or null after raising the failure. The first call to an
        /// address sets the device's remote-install and admin passwords; every later call must give
        /// the same remote-install password.
        /// </summary>
        private static string Connect(string address, string remoteInstallPwd, string adminPwd)
        {
            if (Uri.CheckHostName(address) == UriHostNameType.Unknown)
            {
                Fail(address, "Device not reachable");
                return null;
            }
            string root = Environment.GetEnvironmentVariable("RICOH_DEVICE_ROOT");
            string device = Path.Combine(string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "ricoh-devices") : root, address);
            Directory.CreateDirectory(device);
            // Only ConnectAsAdmin checks the admin password; here it is only kept on the first call.
            Matches(device, "adminPassword", adminPwd);
            if (!Matches(device, "password", remoteInstallPwd))
            {
                Fail(address, "Authentication failed");
                return null;
            }
            return device;
        }

        /// <summary>
        /// Reaches the device as Connect does, then checks its admin password: the folder, or null
        /// after raising the failure.
        /// </summary>
        private static string ConnectAsAdmin(string address, string remoteInstallPwd, string adminPwd)
        {
            string device = Connect(address, remoteInstallPwd, adminPwd);
            if (device != null && !Matches(device, "adminPassword", adminPwd))
            {
                Fail(address, "Authentication failed");
                return null;
            }
            return device;
        }

        /// <summary>
        /// Whether the password matches the one kept in the device's file, which the first call
        /// writes (null counts as empty).
        /// </summary>
        private static bool Matches(string device, string file, string password)
        {
            string kept = Path.Combine(device, file);
            if (!File.Exists(kept))
            {
                File.WriteAllText(kept, password ?? "");
            }
            return File.ReadAllText(kept) == (password ?? "");
        }

        /// <summary>
        /// Changes an installed product: 1 when done, 0 when the product is not installed.
        /// </summary>
        private int Change(string address, string remoteInstallPwd, string adminPwd, Action<string> change)
        {
            string device = Connect(address, remoteInstallPwd, adminPwd);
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
