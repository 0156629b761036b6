/*
 * Tests through RicohEsaDevice as the example joins it: a console logger, Initialization, one
 * device and one profile from the setting defaults, packages made in a temp folder, and the
 * printer stand-in's devices kept in another. The plug-in's wrapper event and error dictionary
 * are static, so no test runs beside another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.Model;
using QuaveVio.DeviceManagement.Plugins.Ricoh;
using QuaveVio.Framework.Contracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaveVio.DeviceManagement.Plugins.Ricoh.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temp root, plugin,
    /// packages, device and profile, and Dispose removes them afterwards.
    /// </summary>
    public sealed class RicohEsaDeviceTests : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("ricoh-tests").FullName;
        private readonly RicohEsaDevice _plugin = new RicohEsaDevice { Logger = new ConsoleAppLog() };
        /// <summary>
        /// Package appends here in creation order, so client.zip comes first and sso.zip second.
        /// Packages added inside a test come after the device settings were already built from
        /// these two.
        /// </summary>
        private readonly List<IFolderItem> _items = new List<IFolderItem>();
        private readonly IDevice _device;
        private readonly IApplicationProfile _profile;

        public RicohEsaDeviceTests()
        {
            Environment.SetEnvironmentVariable("RICOH_DEVICE_ROOT", Path.Combine(_root, "devices"));
            _plugin.Initialization();
            Package("client.zip", "UnifiedEsaXlet.dalp", "33956098", "3.5.0");
            Package("sso.zip", "QuaveVioSsoProvider.dalp", "33956099SSO", "1.2.0");
            // The settings come only from the two packages above, so the client package setting
            // defaults to client.zip.
            List<IPropertyDefinition> definitions = _plugin.ProcessPropertyDefinitions(_items, _plugin.Properties.ToList());
            _device = new Device { Id = 7, Address = "printer-1", Properties = Settings(definitions) };
            _profile = new ApplicationProfile { Properties = Settings(_plugin.ApplicationDefinition.Properties) };
            // Every test starts with this registration server. Install expects it written into the
            // package as deviceRegServer=drs-1, and UpdateMenusWithoutRegistrationServer_Throws
            // clears it.
            Set("DRSServerIP", "drs-1");
        }

        public void Dispose()
        {
            // Dispose_StopsTakingWrapperEvents has already disposed the plugin, so this call then
            // runs a second time.
            _plugin.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void Loading_BuildsLocalizedActionsAndSettings()
        {
            // The names are compared as an ordered sequence, so reordering the actions breaks this
            // test. Refresh, GetVersion, ChangePassword and VerifyPassword are missing from the
            // list, yet other tests still perform them.
            Assert.Equal(new[] { "Start", "Stop", "Install", "Uninstall", "UpdateMenus", "Reboot", "InstallandStart", "InstallandReboot" }, _plugin.Actions.Select(a => a.Name));
            Assert.Equal("Install and start", _plugin.Actions.Single(a => a.Name == "InstallandStart").DisplayName);
            Assert.Equal("Device registration server address", _plugin.ApplicationDefinition.Properties.Single(p => p.Name == "DRSServerIP").DisplayName);
            Assert.Equal("8753", _plugin.ApplicationDefinition.Properties.Single(p => p.Name == "DRSServerPort").DefaultValue);
            // Reflection finds every non-public static string property of the resource class.
            // Adding or removing a string means changing the count of 101, and each one must
            // resolve to a non-empty text.
            IEnumerable<string> names = typeof(RicohEsaDevice).Assembly.GetType("QuaveVio.DeviceManagement.Plugins.Ricoh.Resources.Strings")
                .GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).Select(p => p.Name);
            Assert.Equal(101, names.Count());
            Assert.All(names, name => Assert.False(string.IsNullOrEmpty(_plugin.Resources.GetString(name)), name));
        }

        [Fact]
        public void Loading_WithoutTheSection_Throws()
        {
            string config = typeof(RicohEsaDevice).Assembly.Location + ".config";
            string kept = File.ReadAllText(config);
            try
            {
                // The whole configuration file is replaced and then restored in finally, so later
                // tests load normally. The throw comes from the constructor itself, before
                // Initialization.
                File.WriteAllText(config, "<configuration />");
                Assert.Equal("Ricoh -> Configuration for plugin stubs was not loaded", Assert.Throws<PluginException>(() => new RicohEsaDevice()).Message);
            }
            finally
            {
                File.WriteAllText(config, kept);
            }
        }

        [Fact]
        public void GetStatusAndRefresh_ReportTheStartedPackage()
        {
            Act("InstallandStart");
            IDeviceStatus status = _plugin.GetStatus(_device);
            Assert.Equal((300, true, "Ready", "3.5.0"), (status.Code, status.Success, status.Message, status.AdditionalInformation["MessageInsertions"]));
            IDeviceActionResult refresh = Act("Refresh");
            Assert.Equal((300, true, 7), (refresh.Code, refresh.Success, refresh.DeviceId));
        }

        [Fact]
        public void Install_RewritesThePackageAndInstallsSsoWhenEnabled()
        {
            // A capitalised True still yields deviceRegUseSsl=true. The port 8753 is the profile
            // default, and with the SSO provider off no SSO package reaches the device.
            Set("SecureCommunication", "True");
            Assert.Equal(200, Act("Install").Code);
            Assert.False(File.Exists(Kept("33956099SSO.zip")));
            using (ZipArchive zip = ZipFile.OpenRead(Kept("33956098.zip")))
            using (StreamReader reader = new StreamReader(zip.GetEntry("UnifiedEsaXlet.dalp").Open()))
            {
                string dalp = reader.ReadToEnd();
                Assert.Contains("<argument>deviceRegServer=drs-1</argument>", dalp);
                Assert.Contains("<argument>deviceRegPort=8753</argument>", dalp);
                Assert.Contains("<argument>deviceRegUseSsl=true</argument>", dalp);
            }
            Set("OMEnableSSOProvider", "true");
            Assert.Equal(300, Act("InstallandStart").Code);
            // Once the provider is enabled, InstallandStart also installs sso.zip under its own
            // product id and leaves it active.
            Assert.Equal("active", File.ReadAllText(Kept("33956099SSO.state")));
        }

        [Fact]
        public void InstallandRebootAndReboot_KeepTheApplicationRunning()
        {
            Assert.Equal(300, Act("InstallandReboot").Code);
            Assert.Equal(300, Act("Reboot").Code);
        }

        [Fact]
        public void Uninstall_RemovesTheApplication()
        {
            Act("Install");
            IDeviceActionResult result = Act("Uninstall");
            // Uninstall deletes the package, and GetStatus then gives 0, the same code a device
            // with nothing installed gives.
            Assert.Equal((0, true), (result.Code, result.Success));
            Assert.Equal(0, _plugin.GetStatus(_device).Code);
        }

        [Fact]
        public void StopAndStart_ReportTheNewState()
        {
            Act("Install");
            Assert.Equal(350, Act("Stop").Code);
            Assert.Equal(300, Act("Start").Code);
        }

        [Fact]
        public void UpdateMenus_SendsTheRegistrationServer()
        {
            Act("InstallandStart");
            Set("SecureCommunication", "true");
            Set("LogLevel", "Error");
            Assert.Equal(300, Act("UpdateMenus").Code);
            Assert.Equal(new[] { "DRS=https://drs-1", "DRSPort=8753", "RefreshInterval=60", "Trace=0", "SocketTimeout=180000" }, File.ReadAllLines(Kept("33956098.menus")));
        }

        [Fact]
        public void ChangePasswordThenVerifyPassword_OnlyTheNewOneIsAccepted()
        {
            Set("NewPassword", "secret");
            IDeviceActionResult changed = Act("ChangePassword");
            Assert.Equal((0, true), (changed.Code, changed.Success));
            IDeviceActionResult old = Act("VerifyPassword");
            Assert.Equal((502, false), (old.Code, old.Success));
            _device.Password = "secret";
            IDeviceActionResult verified = Act("VerifyPassword");
            Assert.Equal((0, true), (verified.Code, verified.Success));
        }

        [Fact]
        public void GetVersion_AddsTheVersion()
        {
            Assert.StartsWith("csRXOPwrapNC stand-in on .NET", Act("GetVersion").AdditionalInformation["Version"]);
        }

        [Fact]
        public void ProcessFolderItems_SortsPackagesAndKeepsMetadataOfValidOnes()
        {
            // Two invalid items follow the valid ones: other.zip, whose product id is not
            // accepted, and a file that is not a zip at all. Both land in Invalid packages with
            // empty Metadata.
            Package("other.zip", "UnifiedEsaXlet.dalp", "12345", "1.0");
            string text = Path.Combine(_root, "notes.txt");
            File.WriteAllText(text, "not a package");
            _items.Add(new FolderItem { FullPath = text });
            List<IFolderItem> sorted = _plugin.ProcessFolderItems(_items);
            Assert.Equal(new[] { "Client packages", "SSO packages", "Invalid packages", "Invalid packages" }, sorted.Select(i => i.Group));
            Assert.Equal("3.5.0", sorted[0].Metadata["Version"]);
            Assert.Equal("33956099SSO", sorted[1].Metadata["ProductId"]);
            Assert.Empty(sorted[2].Metadata);
            Assert.Empty(sorted[3].Metadata);
        }

        [Fact]
        public void ProcessPropertyDefinitions_OffersValidPackagesPerKind()
        {
            // other.zip is put first in the list, yet it never shows up among the options. The
            // options follow the order of the valid items, and each is shown as file - title
            // (version).
            _items.Insert(0, Package("other.zip", "UnifiedEsaXlet.dalp", "12345", "1.0"));
            Package("client-4.zip", "UnifiedEsaXlet.dalp", "33956098", "4.0.0");
            List<IPropertyDefinition> definitions = _plugin.ProcessPropertyDefinitions(_items, _plugin.Properties.ToList());
            IPropertyDefinition client = definitions.Single(d => d.Name == "DeviceClientPackage");
            Assert.Equal(new[] { "client.zip - Unified ESA (3.5.0)", "client-4.zip - Unified ESA (4.0.0)" }, client.SelectOptions.Select(o => o.DisplayName));
            // The default is the first valid client package, client.zip, not the newer
            // client-4.zip. The SSO option names are full paths.
            Assert.Equal(Path.Combine(_root, "client.zip"), client.DefaultValue);
            Assert.Equal(new[] { Path.Combine(_root, "sso.zip") }, definitions.Single(d => d.Name == "DeviceSSOPackage").SelectOptions.Select(o => o.Name));
        }

        [Fact]
        public void OnEditDevice_HidesSettingsThatDoNotApply()
        {
            // With both AutoStore fields empty, the AutoStore settings are hidden. The SNMP
            // context is hidden while SNMPv3 is off, and the SSO package is hidden while the
            // provider is disabled.
            Set("AutoStoreServerIP", "");
            Set("AutoStoreServerPort", "");
            Assert.Equal(new[] { "ASApplicationName", "ASStatusRefreshInterval", "ASBatchScanTimeout", "SNMPContextName", "DeviceSSOPackage" },
                _plugin.OnEditDevice(_device, _profile).Where(p => p.Hidden).Select(p => p.Name));
            // Hidden is reset here, as the example does, because the second check must not see
            // flags left over from the first call.
            foreach (IProperty property in _device.Properties)
            {
                property.Hidden = false;
            }
            // A port alone, with the address still empty, is enough to show the AutoStore
            // settings, and the uppercase TRUE is accepted.
            Set("AutoStoreServerPort", "8084");
            Set("UseSNMP3", "TRUE");
            Set("OMEnableSSOProvider", "true");
            Assert.DoesNotContain(_plugin.OnEditDevice(_device, _profile), p => p.Hidden);
        }

        [Fact]
        public void UnreachableDevice_Gives503WithItsMessage()
        {
            _device.Address = "bad address";
            IDeviceStatus status = _plugin.GetStatus(_device);
            Assert.Equal((503, false, "Device not reachable"), (status.Code, status.Success, status.Message));
        }

        [Fact]
        public void UpdateMenusBeforeInstall_Gives501()
        {
            IDeviceActionResult result = Act("UpdateMenus");
            Assert.Equal((501, false), (result.Code, result.Success));
        }

        [Fact]
        public void InstallOfMissingPackage_Throws()
        {
            Set("DeviceClientPackage", Path.Combine(_root, "missing.zip"));
            // The failure arrives as a PluginException, and the reason sits in its inner
            // exception.
            Assert.StartsWith("Xlet file is not found", Assert.Throws<PluginException>(() => Act("Install")).InnerException.Message);
        }

        [Fact]
        public void UpdateMenusWithoutRegistrationServer_Throws()
        {
            Act("Install");
            Set("DRSServerIP", "");
            Assert.StartsWith("Device Registration Server Address", Assert.Throws<PluginException>(() => Act("UpdateMenus")).InnerException.Message);
        }

        [Fact]
        public void Dispose_StopsTakingWrapperEvents()
        {
            // With the same bad address as UnreachableDevice_Gives503WithItsMessage, the code
            // becomes 500 instead of 503 once the plugin is disposed.
            _plugin.Dispose();
            _device.Address = "bad address";
            Assert.Equal(500, _plugin.GetStatus(_device).Code);
        }

        private IDeviceActionResult Act(string action)
        {
            // No progress callback is passed, just as in the example.
            return _plugin.PerformAction(new DeviceAction { Name = action }, _device, _profile, null);
        }

        private void Set(string name, string value)
        {
            // Single throws when the name is missing or appears in both the device and the
            // profile, so a renamed setting fails the test at once instead of being skipped.
            _device.Properties.Concat(_profile.Properties).Single(p => p.Name == name).Value = value;
        }

        private string Kept(string file)
        {
            return Path.Combine(_root, "devices", "printer-1", file);
        }

        private static List<IProperty> Settings(IEnumerable<IPropertyDefinition> definitions)
        {
            return definitions.Select(d => (IProperty)new Property { Name = d.Name, Value = d.DefaultValue, Definition = d }).ToList();
        }

        /// <summary>
        /// Makes a package holding one descriptor and lists it among the folder items.
        /// </summary>
        private IFolderItem Package(string file, string dalp, string productId, string version)
        {
            string path = Path.Combine(_root, file);
            // ZipArchiveMode.Create refuses an existing file, so each test must give every package
            // it makes a distinct name.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(dalp).Open()))
            {
                writer.Write($"<dalp><information><product-id>{productId}</product-id><title>Unified ESA</title><description>Test</description><application-ver>{version}</application-ver></information>"
                    + "<application-desc><argument>deviceRegServer=</argument><argument>deviceRegPort=</argument><argument>deviceRegUseSsl=</argument></application-desc></dalp>");
            }
            IFolderItem item = new FolderItem { FullPath = path };
            _items.Add(item);
            return item;
        }
    }
}
