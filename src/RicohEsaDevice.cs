/*
 * Deploys, runs and monitors a printer application through the RXOPwrapNC wrapper. For each host
 * call to PerformAction or GetStatus, the host's device and profile objects are turned into a
 * DeviceContext and an ApplicationContext. Then the main wrapper is called, plus a second wrapper
 * built for the SSO product id when the device has OMEnableSSOProvider on. Wrapper return codes
 * become StatusType codes, and anything below 500 counts as success. Negative codes raised through
 * the static wrapper event are stored per device address in a shared dictionary, which
 * GetErrorCode reads and PerformAction and GetStatus clear. The constructor must load
 * configuration before the settings are built, and Initialization must run before any action
 * because it creates the wrappers and that dictionary.
 */
using csRXOPwrapNC;
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.Model;
using QuaveVio.DeviceManagement.Plugins.NEUF;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using res = QuaveVio.DeviceManagement.Plugins.Ricoh.Resources.Strings;

namespace QuaveVio.DeviceManagement.Plugins.Ricoh
{
    /// <summary>
    /// Holds one device type's action list, setting definitions and profile settings. Configuration
    /// values, the TLS flag and the dictionary of wrapper messages are static, so every instance
    /// shares them. The two wrappers belong to the instance whose Initialization created them.
    /// </summary>
    public class RicohEsaDevice : IHavePropertyChangeEvents, IPlugin, IDeviceType, IDisposable, IHaveFileManagementEvents
    {
        /// <summary>
        /// These codes serve as both status and action result Code values. GetStatus, PerformAction
        /// and Refresh treat anything under Error (500) as success. GetErrorCode picks 501 to 503
        /// from wrapper messages, and the numbers are cast back to members.
        /// </summary>
        private enum StatusType
        {
            Installed = 100,
            NotInstalled = 0,
            Initializing = 200,
            Ready = 300,
            Stopped = 350,
            Paused = 370,
            Inactive = 390,
            Error = 500,
            ErrorProductNotInstalled = 501,
            ErrorAuthenticationFailed = 502,
            ErrorDeviceNotReachable = 503,
        }

        private static string BinPath { get; set; }

        /// <summary>
        /// Folder of Java classes handed to both wrapper constructors, built from the assembly
        /// folder plus the configured relative directory.
        /// </summary>
        private static string JavaClassPath { get; set; }

        private static string QuaveVioJarPath { get; set; }

        /// <summary>
        /// The certificate folder, name and password are passed on every wrapper call; the folder
        /// is the assembly's own folder.
        /// </summary>
        private static string RicohCertPath { get; set; }

        private static string RicohCertName { get; set; }

        private static string RicohCertPWD { get; set; }

        /// <summary>
        /// Passed unchanged to the UpdateMenus wrapper call; no unit conversion is done on it here.
        /// </summary>
        private static int RefreshInterval { get; set; }

        /// <summary>
        /// Held in milliseconds: a configured value of 30 becomes 30000 before it is sent with
        /// UpdateMenus.
        /// </summary>
        private static int XletSocketTimeout { get; set; }

        /// <summary>
        /// Held in milliseconds and sent as the timeout argument on every wrapper call, including
        /// status queries.
        /// </summary>
        private static int ApplicationTimeout { get; set; }

        /// <summary>
        /// Nothing in the shown code reassigns this, so every Install, Uninstall, Start, Stop and
        /// other action call gets true. The per-device SecureCommunication setting does not feed
        /// it; that setting only sets the registration URL scheme and the package's deviceRegUseSsl
        /// argument.
        /// </summary>
        private static bool deviceSSL = true;

        /// <summary>
        /// The constructor reads this to choose the SmartPanelCompatibilityMode scope, so it must
        /// be loaded before Properties is built. True gives Both; false gives Device only.
        /// </summary>
        private static bool ShowSmartPanelCompatibilityMode;


        /// <summary>
        /// Keyed by device address. The wrapper event fills it with negative codes and their
        /// messages, GetErrorCode reads it, and PerformAction removes one address when an action
        /// ends. Initialization replaces it with a new empty dictionary.
        /// </summary>
        private static ConcurrentDictionary<string, DeviceHashInfo> hashTable;

        /// <summary>
        /// Main application wrapper, built for the configured main product id; it stays null until
        /// Initialization succeeds.
        /// </summary>
        private RXOPwrapNC _ricohWrapper = null;

        /// <summary>
        /// Wrapper for the SSO provider product id; it is only called when the device has
        /// OMEnableSSOProvider set to true.
        /// </summary>
        private RXOPwrapNC _ssoWrapper = null;


        /// <summary>
        /// Kept after loading so Initialization and the package checks can read the two product
        /// ids.
        /// </summary>
        private RicohEsaPluginConfiguration _configSection;

        public int Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Organization { get; set; }

        public bool Enabled { get; set; }

        public IEnumerable<IDeviceAction> Actions { get; set; }

        public IEnumerable<IPropertyDefinition> Properties { get; set; }

        public IApplicationProfileType Profile { get; set; }

        public QuaveVio.Framework.Contracts.IAppLog Logger { get; set; }

        public string Timestamp { get; set; }

        public byte[] Icon { get; set; }

        public byte[] GroupIcon { get; set; }

        public IApplicationProfileType ApplicationDefinition { get; set; }

        public ResourceManager Resources => res.ResourceManager;

        /// <summary>
        /// FilterProperties hides these settings together when the profile has both
        /// AutoStoreServerIP and AutoStoreServerPort present and empty.
        /// </summary>
        private static readonly List<string> ASprops = new List<string> { "ASBatchScanTimeout", "ASApplicationName", "ASStatusRefreshInterval" };

        /// <summary>
        /// Builds the action list, the device and group settings, and the profile settings that the
        /// host shows and stores.
        /// </summary>
        public RicohEsaDevice()
        {
            Id = 0;
            Name = "RicohESA";
            Organization = "Ricoh";

            // Runs first because it throws PluginException when the section is missing, which ends
            // construction. It also sets ShowSmartPanelCompatibilityMode, which the settings below
            // read.
            PopulateFromConfiguration();

            // These names are the keys PerformAction switches on. PerformAction also accepts
            // ChangePassword, VerifyPassword, GetVersion and Refresh, which are not offered here.
            Actions = new List<DeviceAction>
            {
                new DeviceAction
                {
                    Name = "Start",
                    DisplayName = res.Start,
                    SupportsAsynchronous = true,
                },
                new DeviceAction
                {
                    Name = "Stop",
                    DisplayName = res.Stop,
                    SupportsAsynchronous = true,
                },
                new DeviceAction
                {
                    Name = "Install",
                    DisplayName = res.Install,
                    SupportsAsynchronous = true,
                },
                new DeviceAction
                {
                    Name = "Uninstall",
                    DisplayName = res.Uninstall,
                    SupportsAsynchronous = true,
                },new DeviceAction
                {
                    Name = "UpdateMenus",
                    DisplayName = res.UpdateMenus,
                    SupportsAsynchronous = true,
                },new DeviceAction
                {
                    Name = "Reboot",
                    DisplayName = res.Reboot,
                    SupportsAsynchronous = true,
                },new DeviceAction
                {
                    Name = "InstallandStart",
                    DisplayName = res.InstallandStart,
                    SupportsAsynchronous = true,
                },new DeviceAction
                {
                    Name = "InstallandReboot",
                    DisplayName = res.InstallandReboot,
                    SupportsAsynchronous = true,
                }
            };
            // Each Name is matched as a literal string in ParseDevice or FilterProperties, so
            // renaming a setting silently stops it from being read or hidden.
            Properties = new List<IPropertyDefinition>
            {
                new PropertyDefinition
                {
                    // Disabled and device-scoped; ParseDevice copies its value into NewPWD, which
                    // ChangePassword sends to the wrapper.
                    Name = "NewPassword",
                    DisplayName = res.NewPassword,
                    DataType = DataType.String,
                    DefaultValue = "",
                    Scope = ScopeType.Device,
                    Enabled = false,
                    Required = false
                },
                new PropertyDefinition
                {
                    Name = "RemoteInstallPassword",
                    DataType = DataType.String,
                    DefaultValue = "ricoh",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true,
                    UIHint = UIHintType.Password
                },
                new PropertyDefinition
                {
                    Name = "EnablePrintRelease",
                    DisplayName = res.EnablePrintRelease,
                    DataType = DataType.Bool,
                    DefaultValue = "true",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true
                },
                new PropertyDefinition
                {
                    Name = "EnableScan",
                    DisplayName = res.EnableScan,
                    DataType = DataType.Bool,
                    DefaultValue = "true",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true
                },
                 new PropertyDefinition
                {
                    Name = "DefaultFunctionality",
                    DisplayName = res.DefaultFunctionality,
                    DataType = DataType.String,
                    DefaultValue = "AutoStore",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true,
                    SelectOptions=new List<IPropertyOption>(){
                        new PropertyOption{
                            // The option Name is the stored value and DisplayName is only the
                            // localized label, so stored data depends on the Name.
                            Name="AutoStore",
                            DisplayName=res.AutoStore
                        },
                        new PropertyOption{
                            Name="OutputManager",
                            DisplayName=res.OutputManager
                        }
                    },
                    HasChangeEvent=true
                },
                new PropertyDefinition
                {
                    Name = "Authentication",
                    DisplayName = res.OMManageLogin,
                    DataType = DataType.String,
                    DefaultValue = "OM Authentication",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true,
                    SelectOptions=new List<IPropertyOption>(){
                        new PropertyOption("OM Authentication with Device Access Control"),
                        new PropertyOption("OM Authentication"),
                        new PropertyOption("Device Authentication"),
                        new PropertyOption("AutoStore Authentication"),
                        new PropertyOption("External AAA Provider"),
                        new PropertyOption("CAP")
                    }
                },
                new PropertyDefinition
                {
                    Name = "SecureCommunication",
                    DisplayName = res.SecureCommunication,
                    DataType = DataType.Bool,
                    DefaultValue = "false",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "LogLevel",
                    DisplayName = res.LogLevel,
                    DataType = DataType.String,
                    DefaultValue = "Debug",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true,
                    SelectOptions=new List<IPropertyOption>(){
                        new PropertyOption("Debug"),
                        new PropertyOption("Information"),
                        new PropertyOption("Warning"),
                        new PropertyOption("Error")
                    }
                },
                new PropertyDefinition
                {
                    Name = "SmartPanelCompatibilityMode",
                    DisplayName = res.SmartPanelCompatibilityMode,
                    DataType = DataType.Bool,
                    DefaultValue = "false",
                    Scope = ShowSmartPanelCompatibilityMode ? ScopeType.Both : ScopeType.Device,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "OMDateFormat",
                    DisplayName = res.OMDateFormat,
                    DataType = DataType.String,
                    DefaultValue = "M/d/yyyy",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "OMDateTimeFormat",
                    DisplayName = res.OMDateTimeFormat,
                    DataType = DataType.String,
                    DefaultValue = "M/d/yyyy hh:mm aa",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "ASApplicationName",
                    DisplayName = res.ASApplicationName,
                    DataType = DataType.String,
                    DefaultValue = "AUTOSTORE workflow",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "ASStatusRefreshInterval",
                    DisplayName = res.ASStatusRefreshInterval,
                    DataType = DataType.Int,
                    DefaultValue = "60",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "ASBatchScanTimeout",
                    DisplayName = res.ASBatchScanTimeout,
                    DataType = DataType.Int,
                    DefaultValue = "60",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "OMApplicationTimeout",
                    DisplayName = res.OMApplicationTimeout,
                    DataType = DataType.Int,
                    DefaultValue = "300",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "OMDestinationSpecificPrint",
                    DisplayName = res.OMDestinationSpecificPrint,
                    DataType = DataType.Bool,
                    DefaultValue = "false",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "OMEnableSSOProvider",
                    DisplayName = res.OMEnableSSOProvider,
                    DataType = DataType.Bool,
                    DefaultValue = "false",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                    HasChangeEvent = true
                },
                new PropertyDefinition
                {
                    Name = "UseSNMP3",
                    DisplayName = res.UseSNMP3,
                    DataType = DataType.Bool,
                    DefaultValue = "false",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                    HasChangeEvent = true
                },
                new PropertyDefinition
                {
                    Name = "SNMPContextName",
                    DisplayName = res.SNMPContextName,
                    DataType = DataType.String,
                    DefaultValue = "",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "AccountName",
                    DisplayName = res.AccountName,
                    DataType = DataType.String,
                    DefaultValue = "",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "AuthenticationPassword",
                    DisplayName = res.AuthenticationPassword,
                    DataType = DataType.String,
                    UIHint = UIHintType.Password,
                    DefaultValue = "",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "EncryptionPassword",
                    DisplayName = res.EncryptionPassword,
                    DataType = DataType.String,
                    UIHint = UIHintType.Password,
                    DefaultValue = "",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = false,
                },
                new PropertyDefinition
                {
                    Name = "AuthenticationAlgorithm",
                    DisplayName = res.AuthenticationAlgorithm,
                    DataType = DataType.String,
                    DefaultValue = "SHA1",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true,
                    SelectOptions=new List<IPropertyOption>(){
                        new PropertyOption("SHA1"),
                        new PropertyOption("MD5")
                    }
                },
                new PropertyDefinition
                {
                    Name = "EncryptionAlgorithm",
                    DisplayName = res.EncryptionAlgorithm,
                    DataType = DataType.String,
                    DefaultValue = "DES",
                    Scope = ScopeType.Both,
                    Enabled = true,
                    Required = true,
                    SelectOptions=new List<IPropertyOption>(){
                        new PropertyOption("AES"),
                        new PropertyOption("AES192"),
                        new PropertyOption("AES256"),
                        new PropertyOption("DES")
                    }
                },
                new PropertyDefinition
                {
                    Name = "DeviceClientPackage",
                    DisplayName = res.DeviceClientPackage,
                    Required = true,
                    Scope = ScopeType.Both,
                    DataType = DataType.String,
                    DefaultValue = "",
                    UIHint = UIHintType.Folder,
                    SelectOptions = new List<IPropertyOption>()
                },
                   new PropertyDefinition
                {
                    Name = "DeviceSSOPackage",
                    DisplayName = res.DeviceSSOPackage,
                    Required = true,
                    Scope = ScopeType.Both,
                    DataType = DataType.String,
                    DefaultValue = "",
                    UIHint = UIHintType.Folder,
                    SelectOptions = new List<IPropertyOption>()
                }
            };

            // ParseApplicationProfile reads only DRSServerIP and DRSServerPort from these, while
            // FilterProperties reads AutoStoreServerIP and AutoStoreServerPort.
            ApplicationDefinition = new ApplicationProfileType
            {
                Name = "RicohESA",
                Properties = new List<PropertyDefinition>
                {
                    new PropertyDefinition
                    {
                        // The default comes from GetLocalIpAddress, which resolves the host name
                        // again on each of its three calls here. It is empty when the host has no
                        // IPv4 address or lookup fails.
                        Name = "AutoStoreServerIP",
                        DisplayName = res.AutoStoreServerIP,
                        DataType = DataType.String,
                        DefaultValue = GetLocalIpAddress(),
                        Scope = ScopeType.Both,
                        Enabled = true,
                        Required = false,
                        UIHint = UIHintType.IpAddress
                    },
                    new PropertyDefinition
                    {
                        Name = "AutoStoreServerPort",
                        DisplayName = res.AutoStoreServerPort,
                        DataType = DataType.Int,
                        DefaultValue = "8084",
                        Scope = ScopeType.Both,
                        Enabled = true,
                        Required = false,
                    },
                    new PropertyDefinition
                    {
                        Name = "ActivePrintManager",
                        DisplayName = res.ActivePrintManager,
                        DataType = DataType.String,
                        DefaultValue = "OM",
                        Scope = ScopeType.Both,
                        Enabled = true,
                        Required = true,
                        SelectOptions=new List<IPropertyOption>(){
                            new PropertyOption{
                                Name="OM",
                                DisplayName=res.OM
                            },
                            new PropertyOption{
                                Name="Equitrac",
                                DisplayName=res.Equitrac
                            }
                        }
                    },
                    new PropertyDefinition
                    {
                        Name = "DBMServerIP",
                        DisplayName = res.DBMServerIP,
                        DataType = DataType.String,
                        DefaultValue = GetLocalIpAddress(),
                        Scope = ScopeType.Both,
                        Enabled = true,
                        Required = false,
                        UIHint = UIHintType.IpAddress
                    },
                    new PropertyDefinition
                    {
                        Name = "DBMServerPort",
                        DisplayName = res.DBMServerPort,
                        DataType = DataType.Int,
                        DefaultValue = "8068",
                        Scope = ScopeType.Both,
                        Enabled = true,
                        Required = false,
                    },
                    new PropertyDefinition
                    {
                        Name = "DRSServerIP",
                        DisplayName = res.DRSServerIP,
                        DataType = DataType.String,
                        DefaultValue = GetLocalIpAddress(),
                        Scope = ScopeType.Both,
                        Enabled = true,
                        Required = true,
                        UIHint = UIHintType.IpAddress
                    },
                    new PropertyDefinition
                    {
                        Name = "DRSServerPort",
                        DisplayName = res.DRSServerPort,
                        DataType = DataType.Int,
                        DefaultValue = "8753",
                        Scope = ScopeType.Both,
                        Enabled = true,
                        Required = true,
                    },
                    new PropertyDefinition
                    {
                        Name = "OMEnableGlobalScanSSO",
                        DisplayName = res.OMEnableGlobalScanSSO,
                        DataType = DataType.Bool,
                        DefaultValue = "false",
                        Scope = ScopeType.Both,
                        Enabled = false,
                        Required = false,
                    },
                }
            };
        }

        /// <summary>
        /// returns the local ip address
        /// </summary>
        private static string GetLocalIpAddress()
        {
            // Any lookup error yields an empty string instead of an exception, so building the
            // settings cannot fail on name resolution.
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                // Only IPv4 addresses are kept and the first one listed wins; a host with only
                // IPv6 addresses gives an empty string.
                return (from ip in host.AddressList
                        where ip.AddressFamily == AddressFamily.InterNetwork
                        select ip.ToString()).FirstOrDefault() ?? "";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Populates the instanct properties from the configuration file
        /// </summary>
        private void PopulateFromConfiguration()
        {
            // Loads the configuration tied to this plugin's type and casts its section. A missing
            // section, or one of another type, leaves _configSection null.
            Configuration config = ConfigurationHelper.GetPluginConfiguration(typeof(RicohEsaDevice));
            _configSection = config.GetSection("ricohPluginConfiguration") as RicohEsaPluginConfiguration;

            if (_configSection == null)
            {
                throw new PluginException("Ricoh -> Configuration for plugin stubs was not loaded");
            }

            BinPath = _configSection.binPath;
            // The folder of the running assembly is the effective base for the Java class path,
            // the jar path and the certificate folder.
            BinPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            JavaClassPath = Path.Combine(BinPath, _configSection.JavaClassPathDirectory);
            QuaveVioJarPath = BinPath;
            RicohCertPath = BinPath;
            RicohCertName = _configSection.RicohCertificationName;
            RicohCertPWD = _configSection.RicohCertificationPassword;
            RefreshInterval = _configSection.RefreshInterval;
            XletSocketTimeout = _configSection.XletSocketTimeout * 1000;                //XletSocketTimeout parameter should be sent as milliseconds
            ApplicationTimeout = _configSection.ApplicationTimeout * 1000;              //ApplicationTimeout parameter should be sent as milliseconds
            ShowSmartPanelCompatibilityMode = _configSection.ShowSmartPanelCompatibilityMode;
        }

        /// <summary>
        /// Parses the application profile and populates ApplicationContext
        /// </summary>
        private ApplicationContext ParseApplicationProfile(IApplicationProfile applicationProfile)
        {
            // A null profile or a null property list returns an empty context. In that case
            // DRSPort stays 0, which UpdateMenus rejects.
            ApplicationContext app = new ApplicationContext();
            if (applicationProfile != null)
            {
                if (applicationProfile.Properties != null)
                {
                    foreach (var prop in applicationProfile.Properties)
                    {
                        switch (prop.Name)
                        {
                            // Only these two names are read; every other profile setting is
                            // ignored by device actions.
                            case "DRSServerIP":
                                app.DRSServerAddress = prop.Value;
                                break;
                            case "DRSServerPort":
                                // An empty port becomes 0. Text that is not a number makes
                                // Convert.ToInt32 throw FormatException, which PerformAction wraps
                                // in PluginException.
                                app.DRSPort = string.IsNullOrEmpty(prop.Value) ? 0 : Convert.ToInt32(prop.Value);
                                break;
                        }
                    }
                }
            }
            return app;
        }

        /// <summary>
        /// Parses the device and populates DeviceContext
        /// </summary>
        private DeviceContext ParseDevice(IDevice device)
        {
            // Certless is set to true for every device and passed unchanged to each wrapper call.
            // The credentials come straight from the device record.
            DeviceContext deviceContext = new DeviceContext()
            {
                Address = device.Address,
                AdminUserName = device.Username,
                AdminPassword = device.Password,
                Id = device.Id,
                Certless = true
            };

            //Get all the properties and populate the context.
            IEnumerable<IProperty> properties = device.Properties;

            // With no property list, the context keeps only address, credentials and id, with SSL
            // and the SSO flag false and no package paths.
            if (properties != null)
            {
                foreach (var prop in properties)
                {
                    switch (prop.Name)
                    {
                        case "SecureCommunication":
                            // Any value that contains "true" once lower-cased counts, so "True"
                            // enables SSL, while an empty or null value gives false.
                            deviceContext.SSL = !string.IsNullOrEmpty(prop.Value) ? prop.Value.ToLower().Contains("true") : false;
                            break;
                        case "NewPassword":
                            deviceContext.NewPWD = prop.Value;
                            break;
                        case "OMEnableSSOProvider":
                            // Uses the same text test as SSL; it decides whether Install,
                            // Uninstall, Start and Stop also call the SSO wrapper.
                            deviceContext.EnableSSOProvider = !string.IsNullOrEmpty(prop.Value) ? prop.Value.ToLower().Contains("true") : false;
                            break;
                        case "LogLevel":
                            // The trace level is 0 when the text is empty or contains "error", and
                            // 1 otherwise. So Debug, Information and Warning give 1, and Error
                            // gives 0.
                            deviceContext.EnableTrace = !string.IsNullOrEmpty(prop.Value) ? (prop.Value.ToLower().Contains("error") ? 0 : 1) : 0;
                            break;
                        case "RemoteInstallPassword":
                            deviceContext.RemoteInstallPassword = prop.Value;
                            break;
                        // The value is the full path chosen from the options that
                        // ProcessPropertyDefinitions builds, and Install checks that the file
                        // exists.
                        case "DeviceClientPackage":
                            deviceContext.ClientPackage = prop.Value;
                            break;
                        case "DeviceSSOPackage":
                            deviceContext.SSOPackage = prop.Value;
                            break;
                    }
                }
            }
            return deviceContext;
        }

        /// <summary>
        /// GetStatus
        /// </summary>
        public IDeviceStatus GetStatus(IDevice device)
        {
            // Checked before the try, so a null device throws to the caller, while later failures
            // are only logged.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            IDeviceStatus idevstatus = null;
            try
            {
                DeviceContext deviceContext = ParseDevice(device);
                Logger.LogVerbose(string.Format("Current Device : {0} Thread Id : {1}", device.Address, Thread.CurrentThread.ManagedThreadId));
                string version;
                // Queries the device. A negative wrapper result is refined by GetErrorCode into
                // 500 to 503, so the message can name the cause.
                int statusCode = GetDeviceStatusWithVersion(deviceContext, out version);

                // Success follows the 500 boundary: Ready (300) succeeds and
                // ErrorDeviceNotReachable (503) fails. The code is cast back to the member that
                // picks the localized message.
                idevstatus = new DeviceStatus
                {
                    Code = statusCode,
                    Message = GetLocalizedStatus((StatusType)statusCode),
                    Success = statusCode < (int)StatusType.Error
                };
                // Stores the version, or "-" when it is empty, under MessageInsertions.
                idevstatus.AdditionalInformation.Add("MessageInsertions", (!string.IsNullOrEmpty(version)) ? version : "-");
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so callers receive null when the query or the
                // mapping fails.
                Logger.LogError(string.Format("Cannot get Status on device : {0} ", device.Address), ex);
            }
            // Clears the messages gathered for this address during the query, as PerformAction does.
            RemoveHashedDeviceInfo(device.Address);
            return idevstatus;
        }

        /// <summary>
        /// Get Device Status with Version
        /// </summary>
        private int GetDeviceStatusWithVersion(DeviceContext deviceContext, out String Version)
        {
            // C# requires ref arguments to be definitely assigned, so each buffer starts empty
            // before the wrapper fills it.
            String xletName = "";
            String autoRun = "";
            String runstate = "";
            String product = "";
            Version = "";
            Logger.LogVerbose(string.Format("Ricoh -> Getting Status on Device Addr {0}, TLS : {1}, Certification Less: {2}", deviceContext.Address, deviceSSL, deviceContext.Certless));

            // Refresh fills the name, version, autorun text, run state and product by reference.
            // Only the returned count and autoRun decide the status below, and TLS is passed as a
            // literal true.
            int status = _ricohWrapper.Refresh(RicohCertPath, RicohCertName, RicohCertPWD, true, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword, ref xletName, ref Version, ref autoRun, ref runstate, ref product);
            Logger.LogInformation("Ricoh -> Status on Device: {0}, Name: {1}, Version : {2}, AutoRun : {3}, Product :{5}", deviceContext.Address, xletName, Version, autoRun, runstate, product);

            // Stopped is the fallback, so an installed xlet whose autorun text matches no case
            // below is reported as 350.
            var returnStatus = StatusType.Stopped;

            //If status is greater than 0, xlet is installed
            if (status >= 1)
            {
                // The match is exact and case-sensitive: "active" gives Ready (300), "pause" gives
                // Paused (370) and "loaded" gives Initializing (200).
                switch (autoRun)
                {
                    case "loaded":
                        returnStatus = StatusType.Initializing;
                        break;
                    case "pause":
                        returnStatus = StatusType.Paused;
                        break;
                    case "active":
                        returnStatus = StatusType.Ready;
                        break;
                    case "destroyed":
                        returnStatus = StatusType.Stopped;
                        break;
                    case "inactive":
                        returnStatus = StatusType.Inactive;
                        break;
                }
            }
            else if (status == 0)
            {
                returnStatus = StatusType.NotInstalled;
            }
            else
            {
                // Uses the messages the wrapper event stored for this address during the call. A
                // recognised phrase gives 501, 502 or 503, and anything else gives 500.
                int errorCode = GetErrorCode(deviceContext.Address);
                returnStatus = (StatusType)errorCode;
            }
            return (int)returnStatus;
        }

        /// <summary>
        /// Retrieves the device status
        /// </summary>
        private int GetDeviceStatus(DeviceContext deviceContext)
        {
            // Same query as GetDeviceStatusWithVersion but without the version. The action methods
            // use it to read back the live state after a successful wrapper call.
            String xletName = "";
            String version = "";
            String autoRun = "";
            String runstate = "";
            String product = "";
            Logger.LogVerbose(string.Format("Ricoh -> Getting Status on Device Addr {0}, TLS : {1}, Certification Less: {2}", deviceContext.Address, deviceSSL, deviceContext.Certless));

            int status = _ricohWrapper.Refresh(RicohCertPath, RicohCertName, RicohCertPWD, true, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword, ref xletName, ref version, ref autoRun, ref runstate, ref product);
            Logger.LogInformation("Ricoh -> Status on Device: {0}, Name: {1}, Version : {2}, AutoRun : {3}, Product :{5}", deviceContext.Address, xletName, version, autoRun, runstate, product);

            var returnStatus = StatusType.Stopped;

            //If status is greater than 0, xlet is installed
            if (status >= 1)
            {
                switch (autoRun)
                {
                    case "loaded":
                        returnStatus = StatusType.Initializing;
                        break;
                    case "pause":
                        returnStatus = StatusType.Paused;
                        break;
                    case "active":
                        returnStatus = StatusType.Ready;
                        break;
                    case "destroyed":
                        returnStatus = StatusType.Stopped;
                        break;
                    case "inactive":
                        returnStatus = StatusType.Inactive;
                        break;
                }
            }
            else if (status == 0)
            {
                returnStatus = StatusType.NotInstalled;
            }
            else
            {
                // Unlike GetDeviceStatusWithVersion, a negative result becomes plain Error (500)
                // without consulting GetErrorCode.
                returnStatus = StatusType.Error;
            }
            return (int)returnStatus;
        }

        /// <summary>
        /// returns the localized status
        /// </summary>
        private string GetLocalizedStatus(StatusType StatusCode)
        {
            string returnMessage;
            // Each known status gets its localized resource string. Error (500), and any value
            // without a case, falls to the generic error text.
            switch (StatusCode)
            {
                case StatusType.Installed:
                    returnMessage = res.Installed;
                    break;
                case StatusType.NotInstalled:
                    returnMessage = res.NotInstalled;
                    break;
                case StatusType.Initializing:
                    returnMessage = res.Initializing;
                    break;
                case StatusType.Inactive:
                    returnMessage = res.Inactive;
                    break;
                case StatusType.Paused:
                    returnMessage = res.Paused;
                    break;
                case StatusType.Ready:
                    returnMessage = res.Ready;
                    break;
                case StatusType.Stopped:
                    returnMessage = res.Stopped;
                    break;
                case StatusType.ErrorProductNotInstalled:
                    returnMessage = res.ErrorMessage_501;
                    break;
                case StatusType.ErrorAuthenticationFailed:
                    returnMessage = res.ErrorMessage_502;
                    break;
                case StatusType.ErrorDeviceNotReachable:
                    returnMessage = res.ErrorMessage_503;
                    break;
                default:
                    returnMessage = res.Error;
                    break;
            }
            return returnMessage;
        }

        /// <summary>
        /// Initializes the plugin
        /// </summary>
        public void Initialization()
        {
            try
            {
                // A new dictionary drops any messages gathered before. The wrapper event,
                // GetErrorCode and RemoveHashedDeviceInfo all read this field, so it must exist
                // before any action or status query.
                hashTable = new ConcurrentDictionary<string, DeviceHashInfo>();

                Logger.LogVerbose("Ricoh -> Instantiating Ricoh Wrapper");

                // The event is static on RXOPwrapNC, so this handler receives notifications from
                // both wrappers, and each call to Initialization attaches another handler. It is
                // attached before either wrapper is constructed.
                RXOPwrapNC.wrapEvent += new RXOPWrapEvent(RXOPwrapNC_wrapEvent);

                // Both wrappers share the class and jar paths and differ only by product id from
                // the configuration section.
                _ricohWrapper = new RXOPwrapNC(JavaClassPath, QuaveVioJarPath, _configSection.RicohProductId);
                _ssoWrapper = new RXOPwrapNC(JavaClassPath, QuaveVioJarPath, _configSection.RicohSSOProductId);

                Logger.LogVerbose("Ricoh -> Ricoh Plugin Initialized successfully");
            }
            catch (Exception e)
            {
                // Failure is only logged, so the wrappers stay null. Later calls then fail inside
                // PerformAction, which rethrows as PluginException, or inside GetStatus, which
                // returns null.
                Logger.LogError("Ricoh -> Ricoh Initialization Failed: {0}", e.Message);
            }
        }

        /// <summary>
        /// Handles every wrapper notification, which carries a thread id, a type, a code, the
        /// device address and a message.
        /// </summary>
        private void RXOPwrapNC_wrapEvent(int iThreadID, int iType, int iCode, string ip, string sErrMsg)
        {
            // A positive type is written to the console and logged as an error; whether the
            // message is kept is decided separately by the code below.
            if (iType > 0)
            {
                Console.WriteLine("Ricoh -> csRXOPwrapNC: {0}, Type: {1}, Code: {2}, {3}, {4}\n", iThreadID, iType, iCode, ip, sErrMsg);
                String error = string.Format("Ricoh -> Error message from Ricoh Wrapper PlugIn \\n\r\n" +
                                        "\t\t\t\t\t\t\t\t\t\t\tThread Id : {0},\r\n" +
                                        "\t\t\t\t\t\t\t\t\t\t\tType : {1},\r\n" +
                                        "\t\t\t\t\t\t\t\t\t\t\tCode : {2},\r\n" +
                                        "\t\t\t\t\t\t\t\t\t\t\tIP Address : {3},\r\n" +
                                        "\t\t\t\t\t\t\t\t\t\t\tError Message : {4}",
                                        iThreadID, iType, iCode, ip, sErrMsg);
                Logger.LogError(error);
            }

            // Only negative codes that carry an address are recorded, and only these feed
            // GetErrorCode for that address.
            if (iCode < 0 && !string.IsNullOrEmpty(ip))
            {
                DeviceHashInfo devHashInfo;
                // TryGetValue leaves devHashInfo null when the address has no entry yet.
                hashTable.TryGetValue(ip, out devHashInfo);
                if (devHashInfo != null)
                {
                    devHashInfo.Code = iCode;
                    devHashInfo.Type = iType;
                    // Messages are appended, so after two failures in one call the text holds both
                    // and GetErrorCode searches all of it, while Code and Type keep only the latest.
                    devHashInfo.Message += sErrMsg;
                }
                else
                {
                    // The first negative code for an address creates its entry with the code, type
                    // and message.
                    DeviceHashInfo hashInfo = new DeviceHashInfo { Code = iCode, Type = iType, Message = sErrMsg };
                    hashTable.TryAdd(ip, hashInfo);
                }
            }
        }

        #region PerformAction

        /// <summary>
        /// Performing the action on the device
        /// </summary>
        public IDeviceActionResult PerformAction(IDeviceAction deviceAction, IDevice device, IApplicationProfile applicationProfile, Action<int, string> progressUpdateCallback)
        {
            // Both checks come before the try, so these ArgumentNullExceptions reach the caller
            // unwrapped.
            if (deviceAction == null) { throw new ArgumentNullException("deviceAction"); }
            if (device == null) { throw new ArgumentNullException("device"); }

            IDeviceActionResult actionResult = new DeviceActionResult();
            Logger.LogInformation("Ricoh -> Performing Action : {0} Device Ip : {1}", deviceAction.Name, device.Address);

            String initParams = string.Format("Ricoh -> Action {0} Parameters: CertPath: {1} , CertName :{2},\r\n" +
                                                           "\t\t\t\t\t\t\t\t\t\t  , Address: {3}",
                                                                deviceAction.Name, RicohCertPath, RicohCertName, device.Address);
            Logger.LogVerbose(initParams);

            try
            {
                // Contexts are rebuilt from the host objects on every call, so a changed setting
                // applies on the next action.
                DeviceContext deviceContext = ParseDevice(device);
                ApplicationContext applicationContext = ParseApplicationProfile(applicationProfile);
                Logger.LogVerbose(string.Format("Current Device : {0} Thread Id : {1}", device.Address, Thread.CurrentThread.ManagedThreadId));
                // Dispatches by exact action name. A name with no case leaves the freshly created
                // result as it is.
                switch (deviceAction.Name)
                {
                    case "Start":
                        actionResult = Start(deviceContext);
                        break;
                    case "Stop":
                        actionResult = Stop(deviceContext);
                        break;
                    case "Install":
                        actionResult = Install(deviceContext, applicationContext, false);
                        break;
                    case "InstallandStart":
                        actionResult = Install(deviceContext, applicationContext, true);
                        break;
                    case "InstallandReboot":
                        // Runs Install with start-after-install set to true and keeps only the
                        // reboot's result as the action result.
                        Install(deviceContext, applicationContext, true);
                        actionResult = Reboot(deviceContext);
                        break;
                    case "Uninstall":
                        actionResult = UnInstall(deviceContext);
                        break;
                    case "UpdateMenus":
                        // Checked here because ParseApplicationProfile accepts a null profile,
                        // while UpdateMenus needs the registration server values.
                        if (applicationProfile == null) { throw new ArgumentNullException("applicationProfile"); }
                        actionResult = UpdateMenus(deviceContext, applicationContext);
                        break;
                    case "ChangePassword":
                        actionResult = ChangePassword(deviceContext);
                        break;
                    case "VerifyPassword":
                        actionResult = VerifyPassword(deviceContext);
                        break;
                    case "Reboot":
                        actionResult = Reboot(deviceContext);
                        break;
                    case "GetVersion":
                        actionResult = GetVersion(deviceContext);
                        break;
                    case "Refresh":
                        actionResult = Refresh(device);
                        break;
                }
                // Success is recomputed from Code for every action and replaces whatever the
                // action method set. NotInstalled (0) and Stopped (350) count as success; 500 and
                // above count as failure.
                actionResult.Success = actionResult.Code < (int)StatusType.Error;
                Logger.LogInformation("Ricoh -> Performed Action : {0}, Device Ip : {1}, Success : {2}, State :{3}",
                    deviceAction.Name, device.Address, actionResult.Success, actionResult.Code);
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("Ricoh -> Cannot perform Action: {0} on Device : {1}", deviceAction.Name, device.Address));
                // Any failure, including a missing package or registration setting, surfaces as
                // PluginException with the original exception as its inner exception.
                throw new PluginException(string.Format("Ricoh -> Cannot perform Action: {0} on Device : {1}", deviceAction.Name, device.Address), e);
            }
            finally
            {
                // Clears the messages gathered for this address during the action, also when it
                // fails, so the next GetErrorCode call starts from new events.
                RemoveHashedDeviceInfo(device.Address);
            }
            return actionResult;
        }

        /// <summary>
        /// Removing the device info from hashtable
        /// </summary>
        private void RemoveHashedDeviceInfo(string ip)
        {
            // TryRemove does nothing when the address has no entry. The catch covers other
            // failures, such as a null address, which ConcurrentDictionary rejects with
            // ArgumentNullException, or a dictionary that was never created.
            try
            {
                DeviceHashInfo outParam;
                hashTable.TryRemove(ip, out outParam);
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("Ricoh -> Removing hashinfo of Device : {0}", ip), e);
            }
        }

        /// <summary>
        /// Disposes RXOp Wrapper
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Called as a static member before the handler is detached.
                RXOPwrapNC.CloseRicohWrap();
                // Removing a newly created delegate detaches the one added in Initialization,
                // because delegates compare equal when they wrap the same method on the same
                // instance.
                RXOPwrapNC.wrapEvent -= new RXOPWrapEvent(RXOPwrapNC_wrapEvent);
            }
            catch (Exception e)
            {
                Logger.LogError("Ricoh -> Ricoh Destructor Failed ", e);
            }
        }

        /// <summary>
        /// Returns QuaveVio error codes from the wrapper error messages
        /// </summary>
        public static int GetErrorCode(string ip)
        {
            // 500 is the fallback when the address has no entry or no known phrase matches.
            int returnErrorCode = (int)StatusType.Error;
            DeviceHashInfo devHashInfo;
            // Static method reading the static dictionary, so Initialization must have run first.
            hashTable.TryGetValue(ip, out devHashInfo);
            if (devHashInfo != null)
            {
                // Phrases are matched on lower-cased text in this order, so a message holding both
                // "not installed" and "authentication failed" yields 501.
                string message = devHashInfo.Message.ToLower();
                if (message.Contains("not installed"))
                {
                    returnErrorCode = (int)StatusType.ErrorProductNotInstalled;
                }
                else if (message.Contains("authentication failed"))
                {
                    returnErrorCode = (int)StatusType.ErrorAuthenticationFailed;
                }
                else if (message.Contains("device not reachable"))
                {
                    returnErrorCode = (int)StatusType.ErrorDeviceNotReachable;
                }
            }
            return returnErrorCode;
        }

        /// <summary>
        /// Returns the path of updated package
        /// </summary>
        private static string ProcessClientPackage(DeviceContext deviceContext, ApplicationContext applicationContext)
        {
            // Two random temp names: a folder for the extracted package and a path for the rebuilt
            // archive, which keeps the random name without a .zip extension.
            var extractTempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            var balTempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(extractTempPath);
                // Throws if the package is not a readable zip; the finally block still removes the
                // extraction folder.
                ZipFile.ExtractToDirectory(deviceContext.ClientPackage, extractTempPath);
                var balDirectory = new DirectoryInfo(extractTempPath);
                // Only the top level of the extracted folder is searched, and the file name must
                // match exactly, including case.
                var balDalpFile = balDirectory.GetFiles().FirstOrDefault((@file) => @file.Name.Equals("UnifiedEsaXlet.dalp"));

                if (balDalpFile == null)
                {
                    throw new PluginException($"Dalp file is not found in: {extractTempPath}", new FileNotFoundException());
                }


                var xmlDocument = new XmlDocument();
                xmlDocument.Load(balDalpFile.FullName);
                // Visits every argument element and replaces the whole text of any element that
                // starts with a known key with key=value.
                var parameters = xmlDocument.GetElementsByTagName("argument");
                foreach (XmlNode parameter in parameters)
                {

                    if (parameter.InnerText.StartsWith("deviceRegServer"))
                    {
                        parameter.InnerText = $"deviceRegServer={applicationContext.DRSServerAddress}";
                    }
                    if (parameter.InnerText.StartsWith("deviceRegPort"))
                    {
                        // A profile without a port writes deviceRegPort=0, because
                        // ParseApplicationProfile turns an empty port into 0.
                        parameter.InnerText = $"deviceRegPort={applicationContext.DRSPort}";
                    }
                    if (parameter.InnerText.StartsWith("deviceRegUseSsl"))
                    {
                        // bool.ToString gives "True" or "False", so the text is lower-cased to
                        // produce true or false.
                        parameter.InnerText = $"deviceRegUseSsl={deviceContext.SSL.ToString().ToLower()}";
                    }
                }
                // Save without BOM
                using (TextWriter writer = new StreamWriter(balDalpFile.FullName, false, new UTF8Encoding(false)))
                {
                    xmlDocument.Save(writer);
                }
                // The rebuilt archive is written before the finally block deletes the folder. The
                // caller owns the returned file and must delete it.
                ZipFile.CreateFromDirectory(extractTempPath, balTempPath);

            }
            finally
            {
                if (Directory.Exists(extractTempPath))
                {
                    Directory.Delete(extractTempPath, true);
                }
            }
            return balTempPath;
        }

        /// <summary>
        /// Makes 10 attempts to clean up temporary files, waiting 10 seconds in between each attempt.
        /// </summary>
        /// <param name="filePath">The path to the file that should be deleted.</param>
        private void AttemptDelete(string filePath)
        {
            // At most 10 attempts. Each failure waits 10 seconds, so a file that stays locked is
            // given up after about 100 seconds. A success, or a file already gone, ends the loop
            // at once.
            for (int i = 0; i < 10; ++i)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while attempting to delete temporary file \"{0}\": {1}", filePath, ex.Message);
                    Thread.Sleep(10000);
                    continue;
                }
                break;
            }
        }

        #region Install

        /// <summary>
        /// Setups the XletName and InstallName and then calls the wrapper's Install API.Returns an IDeviceActionResult that has the status code of the
        /// device after installation and configuration is performed
        /// </summary>
        private IDeviceActionResult Install(DeviceContext deviceContext, ApplicationContext applicationContext, bool startAfterInstall = false)
        {
            // Starts as success; Code is filled below, and PerformAction recomputes Success from
            // it.
            IDeviceActionResult actionResult = new DeviceActionResult { Success = true, DeviceId = deviceContext.Id };

            // The selected package must exist before processing, so a missing file fails the
            // action with PluginException before any wrapper call.
            if (!File.Exists(deviceContext.ClientPackage))
            {
                throw new PluginException("Xlet file is not found at: " + deviceContext.ClientPackage, new FileNotFoundException());
            }
            // Installs a temporary copy with the registration arguments rewritten, not the stored
            // package itself.
            string processedClientPackage = ProcessClientPackage(deviceContext, applicationContext);
            try
            {
                int returnCode = _ricohWrapper.Install(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword, processedClientPackage, startAfterInstall);
                // A positive result reads back the live state, so a started xlet reports Ready
                // (300). Zero or negative is resolved from the event messages.
                if (returnCode > 0)
                {
                    actionResult.Code = GetDeviceStatus(deviceContext);
                }
                else
                {
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                }
            }
            finally
            {
                // The delete runs on a background task so AttemptDelete's waits do not hold up the
                // action. Because it sits in finally, it runs even when the install call throws.
                Task.Factory.StartNew(() => { AttemptDelete(processedClientPackage); });
            }
            // The SSO package is installed as uploaded, without processing, after the main
            // install. Its result only reaches the log and never changes the action's Code.
            if (deviceContext.EnableSSOProvider)
            {
                if (!File.Exists(deviceContext.SSOPackage))
                {
                    // A missing SSO package is logged but does not fail the action.
                    Logger.LogError("SSO Xlet file is not found at: " + deviceContext.SSOPackage, new FileNotFoundException());
                }
                else
                {
                    int ssoResult = _ssoWrapper.Install(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword, deviceContext.SSOPackage, startAfterInstall);
                    // Logged as successful when the SSO result is positive, as for the main install.
                    Logger.LogInformation(string.Format("Installing SSO Provider {0}", ((ssoResult > 0) ? "successful" : "failed")));
                }
            }
            return actionResult;
        }

        #endregion Install

        /// <summary>
        /// Performs the Uninstall operation and returns the status of the device after uninstalling
        /// </summary>
        private IDeviceActionResult UnInstall(DeviceContext deviceContext)
        {
            // Return codes 0 and 1 both become NotInstalled (0), which counts as success; other
            // codes go through GetErrorCode.
            IDeviceActionResult actionResult = new DeviceActionResult { Success = true, DeviceId = deviceContext.Id };
            int returnCode = _ricohWrapper.Uninstall(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
            if (returnCode == 0 || returnCode == 1)
            {
                actionResult.Code = (int)StatusType.NotInstalled;
            }
            else
            {
                actionResult.Code = GetErrorCode(deviceContext.Address);
            }
            // The SSO provider is removed after the main application. Its result is only logged,
            // and counts as successful when positive.
            if (deviceContext.EnableSSOProvider)
            {
                int ret = _ssoWrapper.Uninstall(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
                Logger.LogInformation(string.Format("Uninstalling SSO Provider {0}", ((ret > 0) ? "Successfull" : "Failed")));
            }
            return actionResult;
        }

        /// <summary>
        /// Performs the Start operation and returns the status of the device after start
        /// </summary>
        private IDeviceActionResult Start(DeviceContext deviceContext)
        {
            IDeviceActionResult actionResult = new DeviceActionResult { Success = true, DeviceId = deviceContext.Id };
            int returnCode = _ricohWrapper.Start(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
            // 1 and 2 read back the device state, so a running xlet reports Ready (300). 0 reports
            // NotInstalled, and anything else is resolved from the event messages.
            switch (returnCode)
            {
                case 1:
                case 2:
                    actionResult.Code = GetDeviceStatus(deviceContext);
                    break;
                case 0:
                    actionResult.Code = (int)StatusType.NotInstalled;
                    break;
                default:
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                    break;
            }
            // The SSO provider is started after the main xlet whatever the main result was; its
            // outcome only reaches the log.
            if (deviceContext.EnableSSOProvider)
            {
                int ret = _ssoWrapper.Start(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
                Logger.LogInformation(string.Format("Starting SSO Provider {0}", ((ret > 0) ? "Successfull" : "Failed")));
            }
            return actionResult;
        }

        /// <summary>
        /// Performs the GetVersion operation and returns the status of the device after getversion
        /// </summary>
        private IDeviceActionResult GetVersion(DeviceContext deviceContext)
        {
            IDeviceActionResult actionResult = new DeviceActionResult { Success = true, DeviceId = deviceContext.Id };
            String version = "";
            // CVMVersion fills the version by reference. The version is added to the result
            // whatever the return code, so a failed call still adds an empty string.
            int returnCode = _ricohWrapper.CVMVersion(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword, ref version);
            actionResult.AdditionalInformation.Add("Version", version);
            // Uses the same code mapping as Start: 1 and 2 query the state, 0 reports
            // NotInstalled, and others go through GetErrorCode.
            switch (returnCode)
            {
                case 1:
                case 2:
                    actionResult.Code = GetDeviceStatus(deviceContext);
                    break;
                case 0:
                    actionResult.Code = (int)StatusType.NotInstalled;
                    break;
                default:
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                    break;
            }
            return actionResult;
        }

        /// <summary>
        /// Performs the Stop operation on the device and returns the status of that device after performing stop
        /// </summary>
        private IDeviceActionResult Stop(DeviceContext deviceContext)
        {
            IDeviceActionResult actionResult = new DeviceActionResult { Success = true, DeviceId = deviceContext.Id };
            int returnCode = _ricohWrapper.Stop(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
            // 1 and 2 report Stopped (350) directly without querying the device, unlike Start.
            switch (returnCode)
            {
                case 1:
                case 2:
                    actionResult.Code = (int)StatusType.Stopped;
                    break;
                case 0:
                    actionResult.Code = (int)StatusType.NotInstalled;
                    break;
                default:
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                    break;
            }
            // The SSO provider is stopped after the main xlet, and only the log shows its result.
            if (deviceContext.EnableSSOProvider)
            {
                int ret = _ssoWrapper.Stop(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
                Logger.LogInformation(string.Format("Stopping SSO Provider {0}", ((ret > 0) ? "Successfull" : "Failed")));
            }
            return actionResult;
        }

        #region UpdateMenus

        /// <summary>
        /// Performs the UpdateMenus operation and returns the status of the device after UpdateMenus
        /// </summary>
        private IDeviceActionResult UpdateMenus(DeviceContext deviceContext, ApplicationContext applicationContext)
        {
            IDeviceActionResult actionResult = new DeviceActionResult { Success = true, DeviceId = deviceContext.Id };
            // Needs a registration server address and a non-zero port. Either missing value throws
            // before any wrapper call, and PerformAction wraps the exception.
            if (string.IsNullOrEmpty(applicationContext.DRSServerAddress))
            {
                throw new PluginException("Device Registration Server Address cannot be empty for updating menus", new ArgumentNullException());
            }
            if (applicationContext.DRSPort == 0)
            {
                throw new PluginException("Device Registration Server Port cannot be null for updating menus", new ArgumentNullException());
            }

            String Drs = string.Format("{0}://{1}", (deviceContext.SSL) ? "https" : "http", applicationContext.DRSServerAddress);
            // Also sends the configured refresh interval, the trace level from LogLevel and the
            // socket timeout in milliseconds.
            int returnCode = _ricohWrapper.UpdateMenus(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword, Drs, applicationContext.DRSPort, RefreshInterval, deviceContext.EnableTrace, XletSocketTimeout);
            // Only 1 reads back the state; unlike Start, a return of 2 goes through GetErrorCode.
            switch (returnCode)
            {
                case 1:
                    actionResult.Code = GetDeviceStatus(deviceContext);
                    break;
                case 0:
                    actionResult.Code = (int)StatusType.NotInstalled;
                    break;
                default:
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                    break;
            }
            return actionResult;
        }

        #endregion UpdateMenus

        /// <summary>
        /// Sends NewPWD from the device's NewPassword setting. Success starts false and is set true
        /// only on 1, but PerformAction recomputes it from Code afterwards.
        /// </summary>
        private IDeviceActionResult ChangePassword(DeviceContext deviceContext)
        {
            IDeviceActionResult actionResult = new DeviceActionResult { DeviceId = deviceContext.Id, Success = false };
            int returnCode = _ricohWrapper.ChangePwd(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword, deviceContext.NewPWD);
            switch (returnCode)
            {
                case 1:
                    actionResult.Code = GetDeviceStatus(deviceContext);
                    actionResult.Success = true;
                    break;
                case 0:
                    actionResult.Code = (int)StatusType.NotInstalled;
                    break;
                default:
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                    break;
            }
            return actionResult;
        }

        /// <summary>
        /// Checks the stored credentials through the wrapper. A return of 0 gives Code 0, which
        /// PerformAction then counts as success.
        /// </summary>
        private IDeviceActionResult VerifyPassword(DeviceContext deviceContext)
        {
            IDeviceActionResult actionResult = new DeviceActionResult { Success = false, DeviceId = deviceContext.Id };
            int returnCode = _ricohWrapper.VerifyPwd(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
            switch (returnCode)
            {
                case 1:
                    actionResult.Code = GetDeviceStatus(deviceContext);
                    actionResult.Success = true;
                    break;
                case 0:
                    actionResult.Code = (int)StatusType.NotInstalled;
                    break;
                default:
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                    break;
            }
            return actionResult;
        }

        /// <summary>
        /// Called directly for the Reboot action and after Install for InstallandReboot, with the
        /// same code mapping as ChangePassword.
        /// </summary>
        private IDeviceActionResult Reboot(DeviceContext deviceContext)
        {
            IDeviceActionResult actionResult = new DeviceActionResult { Success = false, DeviceId = deviceContext.Id };
            int returnCode = _ricohWrapper.Reboot(RicohCertPath, RicohCertName, RicohCertPWD, deviceSSL, deviceContext.Certless, ApplicationTimeout, deviceContext.Address, deviceContext.RemoteInstallPassword, deviceContext.AdminUserName, deviceContext.AdminPassword);
            switch (returnCode)
            {
                case 1:
                    actionResult.Code = GetDeviceStatus(deviceContext);
                    actionResult.Success = true;
                    break;
                case 0:
                    actionResult.Code = (int)StatusType.NotInstalled;
                    break;
                default:
                    actionResult.Code = GetErrorCode(deviceContext.Address);
                    break;
            }
            return actionResult;
        }

        /// <summary>
        /// Runs a status query and copies its code, or Error (500) when the query fails, using the
        /// same 500 boundary as GetStatus for Success.
        /// </summary>
        public IDeviceActionResult Refresh(IDevice device)
        {
            var stat = GetStatus(device);
            int code = stat != null ? stat.Code : (int)StatusType.Error;
            return new DeviceActionResult { DeviceId = device.Id, Success = code < (int)StatusType.Error, Code = code };
        }

        #endregion PerformAction

        /// <summary>
        /// Uploads are limited to zip files of at most 10 × 1024 × 1024 bytes.
        /// </summary>
        public string AllowedExtensions => "zip";

        public long MaximumFileSize => 10485760L; //10 MB

        #region IHaveFileManagementEvents

        /// <summary>
        /// Sorts uploaded files into client, SSO or invalid groups. It copies the package
        /// descriptor's product id, title, description and version into each file's metadata.
        /// </summary>
        public List<IFolderItem> ProcessFolderItems(List<IFolderItem> items)
        {
            // Null or empty input returns a new empty list rather than null.
            if (items == null || items.Count <= 0)
            {
                return new List<IFolderItem>();
            }
            // Folders pass through untouched; only files are classified.
            foreach (IFolderItem item in items.Where(i => !i.IsFolder))
            {
                bool isCP;
                // isCP tells which descriptor was found. When neither is found, or the file is not
                // a zip, isCP is false and dalpObj is null.
                Dalp dalpObj = ProcessApplicationPackage(item.FullPath, out isCP);
                if (isCP) //Client package
                {
                    if (dalpObj != null && _configSection.RicohProductId != dalpObj.Information.ProductId)
                    {
                        item.Group = res.InvalidPackages;
                        // Clearing dalpObj also skips the metadata update below, so a package for
                        // another product gets no metadata.
                        dalpObj = null;
                    }
                    else
                    {
                        item.Group = res.ClientPackages;
                    }
                }
                else
                {
                    // A file with no descriptor first lands in the SSO group here; the null check
                    // below then moves it to the invalid group.
                    if (dalpObj != null && _configSection.RicohSSOProductId != dalpObj.Information.ProductId)
                    {
                        item.Group = res.InvalidPackages;
                        dalpObj = null;
                    }
                    else
                    {
                        item.Group = res.SSOPackages;
                    }
                }
                // Metadata is created when absent, so the keys below can be added.
                if (item.Metadata == null)
                {
                    item.Metadata = new Dictionary<string, string>();
                }

                if (dalpObj == null)
                {
                    item.Group = res.InvalidPackages;
                }
                else
                {
                    // Each key is added when missing and overwritten when present, so processing a
                    // replaced file again refreshes its metadata.
                    if (!item.Metadata.ContainsKey("ProductId"))
                    {
                        item.Metadata.Add("ProductId", dalpObj.Information.ProductId);
                    }
                    else
                    {
                        item.Metadata["ProductId"] = dalpObj.Information.ProductId;
                    }
                    if (!item.Metadata.ContainsKey("Title"))
                    {
                        item.Metadata.Add("Title", dalpObj.Information.Title);
                    }
                    else
                    {
                        item.Metadata["Title"] = dalpObj.Information.Title;
                    }
                    if (!item.Metadata.ContainsKey("Description"))
                    {
                        item.Metadata.Add("Description", dalpObj.Information.Description);
                    }
                    else
                    {
                        item.Metadata["Description"] = dalpObj.Information.Description;
                    }
                    if (!item.Metadata.ContainsKey("Version"))
                    {
                        item.Metadata.Add("Version", dalpObj.Information.ApplicationVersion);
                    }
                    else
                    {
                        item.Metadata["Version"] = dalpObj.Information.ApplicationVersion;
                    }
                }
            }
            // Items are changed in place, and the same list object is returned.
            return items;
        }

        /// <summary>
        /// Opens a zip and deserializes its descriptor. Returns null for a path that is not a zip,
        /// a package without a known descriptor, or any read or parse error.
        /// </summary>
        private Dalp ProcessApplicationPackage(string fullPath, out bool isClientPackage)
        {
            isClientPackage = false;
            try
            {
                // Path.GetExtension returns ".zip" with its dot, so EndsWith("zip") ignoring case
                // accepts ".ZIP" as well.
                if (string.IsNullOrEmpty(fullPath) || !Path.GetExtension(fullPath).EndsWith("zip", StringComparison.CurrentCultureIgnoreCase))
                {
                    return null;
                }

                // FileShare.ReadWrite allows opening a file that another process still holds open
                // for writing.
                using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (ZipArchive za = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    // An entry's Name is the file name without folders, so a descriptor in any
                    // folder matches. The client descriptor wins when both are present.
                    ZipArchiveEntry entry = za.Entries.FirstOrDefault(e => e.Name.Equals("UnifiedEsaXlet.dalp"));
                    if (entry != null)
                    {
                        // Set before deserializing, so a client descriptor that fails to parse
                        // returns null with isClientPackage still true.
                        isClientPackage = true;
                    }
                    else
                    {
                        entry = za.Entries.FirstOrDefault(e => e.Name.Equals("QuaveVioSsoProvider.dalp"));
                    }
                    if (entry == null)
                    {
                        return null;
                    }
                    using (Stream s = entry.Open())
                    using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                    {
                        // XmlSerializer maps the descriptor XML onto Dalp; XML that does not fit
                        // the type throws and is caught below.
                        XmlSerializer ser = new XmlSerializer(typeof(Dalp));
                        return (Dalp)ser.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Ricoh -> Unable to parse ZIP package: {0}\r\nError: {1}", fullPath, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the choices of the two package settings from the uploaded zip files whose
        /// descriptor matches the configured product ids.
        /// </summary>
        public List<IPropertyDefinition> ProcessPropertyDefinitions(List<IFolderItem> items, List<IPropertyDefinition> propertyDefinitions)
        {
            IPropertyDefinition pClientPackage = propertyDefinitions.FirstOrDefault(p => p.Name.Equals("DeviceClientPackage"));
            IPropertyDefinition pSSOPackage = propertyDefinitions.FirstOrDefault(p => p.Name.Equals("DeviceSSOPackage"));

            // If either setting is missing from the definitions, nothing is changed.
            if (pClientPackage == null || pSSOPackage == null)
            {
                return propertyDefinitions;
            }
            // Options are cleared and rebuilt from the current files, so deleted or mismatched
            // packages drop out of the choices.
            pClientPackage.SelectOptions.Clear();
            pSSOPackage.SelectOptions.Clear();
            // Only files ending in .zip, checked case-insensitively, are considered;
            // ProcessApplicationPackage checks the extension again.
            foreach (IFolderItem item in items.Where(i => !i.IsFolder).Where(item => item.FullPath.EndsWith(".zip", StringComparison.CurrentCultureIgnoreCase)))
            {
                bool isCP;
                Dalp dalpObj = ProcessApplicationPackage(item.FullPath, out isCP);
                if (dalpObj == null)
                {
                    continue;
                }

                // The display text joins file name, title and version: pkg.zip, Scan and 2.1 give
                // "pkg.zip - Scan (2.1)". The option Name is the full path, which becomes the
                // stored setting that ParseDevice reads as the package path.
                string fileName = Path.GetFileName(item.FullPath);
                string title = dalpObj.Information.Title;
                string version = dalpObj.Information.ApplicationVersion;
                if (isCP)
                {
                    //If its a client package and the product id is same as of client product it is valid, else not
                    if (_configSection.RicohProductId == dalpObj.Information.ProductId)
                    {
                        //Ricoh_REUF_CPKG_3.5.0.zip
                        pClientPackage.SelectOptions.Add(new PropertyOption
                        {
                            Name = item.FullPath,
                            DisplayName = $"{fileName} - {title} ({version})"
                        });
                        //Update default value with new file if it is empty
                        if (string.IsNullOrEmpty(pClientPackage.DefaultValue))
                        {
                            // The first valid package in item order becomes the default, and only
                            // when no default exists yet.
                            pClientPackage.DefaultValue = item.FullPath;
                        }
                    }
                }
                else
                {
                    //If its an SSO package and the product id is same as of SSO product it is valid, else not
                    if (_configSection.RicohSSOProductId == dalpObj.Information.ProductId)
                    {
                        //Ricoh_REUF_PKG_3.5.0.zip
                        pSSOPackage.SelectOptions.Add(new PropertyOption
                        {
                            Name = item.FullPath,
                            DisplayName = $"{fileName} - {title} ({version})"
                        });
                        //Update default value with new file if it is empty
                        if (string.IsNullOrEmpty(pSSOPackage.DefaultValue))
                        {
                            pSSOPackage.DefaultValue = item.FullPath;
                        }
                    }
                }
            }
            return propertyDefinitions;
        }

        /// <summary>
        /// Does nothing; package sorting happens in ProcessFolderItems and
        /// ProcessPropertyDefinitions.
        /// </summary>
        public void OnBeforeDeleteFolderItem(IFolderItem item)
        {
            // Perform any operations necessary before the file or folder is deleted.
        }

        public void OnAfterUploadFolderItem(IFolderItem item)
        {
            // Perform any operation after the file is uploaded (that cannot be done in ProcessFolderItems).
        }

        public void OnBeforeRenameFolderItem(IFolderItem item, string newName)
        {
            // Perform any operation before the file or folder is renamed
        }

        #endregion IHaveFileManagementEvents

        #region IHavePropertyChangeEvents

        /// <summary>
        /// Device and group hooks return the device-level settings run through FilterProperties
        /// against the profile's settings.
        /// </summary>
        public List<IProperty> OnDevicePropertyChange(IDevice device, IApplicationProfile appProfile, string changedProperty)
        {
            return FilterProperties(device.Properties, appProfile.Properties);
        }

        public List<IProperty> OnDeviceGroupPropertyChange(IDeviceGroup deviceGroup, IApplicationProfile appProfile, string changedProperty)
        {
            return FilterProperties(deviceGroup.Properties, appProfile.Properties);
        }

        /// <summary>
        /// Profile-level hooks return the profile's settings as they are, without FilterProperties.
        /// </summary>
        public List<IProperty> OnApplicationProfilePropertyChange(IApplicationProfile appProfile, string changedProperty)
        {
            return appProfile.Properties.ToList();
        }

        public List<IProperty> OnBeforeValidateDeviceProperties(IDevice device, IApplicationProfile appProfile)
        {
            return FilterProperties(device.Properties, appProfile.Properties);
        }

        public List<IProperty> OnBeforeValidateDeviceGroupProperties(IDeviceGroup deviceGroup, IApplicationProfile appProfile)
        {
            return FilterProperties(deviceGroup.Properties, appProfile.Properties);
        }

        public List<IProperty> OnBeforeValidateApplicationProfileProperties(IApplicationProfile appProfile)
        {
            return appProfile.Properties.ToList();
        }

        public List<IProperty> OnEditDevice(IDevice device, IApplicationProfile appProfile)
        {
            return FilterProperties(device.Properties, appProfile.Properties);
        }

        public List<IProperty> OnEditDeviceGroup(IDeviceGroup deviceGroup, IApplicationProfile appProfile)
        {
            return FilterProperties(deviceGroup.Properties, appProfile.Properties);
        }

        public List<IProperty> OnEditApplicationProfile(IApplicationProfile appProfile)
        {
            return appProfile.Properties.ToList();
        }

        /// <summary>
        /// Copies the settings into a new list and applies HideAll to three groups depending on
        /// current values. The IProperty objects themselves are shared with the input.
        /// </summary>
        private static List<IProperty> FilterProperties(IEnumerable<IProperty> properties, IEnumerable<IProperty> appProperties)
        {
            List<IProperty> retVal = properties.ToList();
            IProperty serverIp = appProperties.FirstOrDefault(p => p.Name.Equals("AutoStoreServerIP"));
            IProperty serverPort = appProperties.FirstOrDefault(p => p.Name.Equals("AutoStoreServerPort"));
            if (serverIp != null && serverPort != null && string.IsNullOrEmpty(serverIp.Value) && string.IsNullOrEmpty(serverPort.Value))
            {
                retVal.HideAll(p => ASprops.Contains(p.Definition.Name));
            }

            // SNMPv3
            IProperty useSnmpV3 = retVal.FirstOrDefault(p => p.Name.Equals("UseSNMP3"));
            // Any value other than "true", in any case, hides SNMPContextName. The account,
            // password and algorithm settings are not hidden here.
            if (useSnmpV3 != null && !useSnmpV3.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                retVal.HideAll(p => p.Definition.Name.Equals("SNMPContextName"));
            }
            //Secure SSO Provider
            IProperty enableSSOProvider = retVal.FirstOrDefault(p => p.Name.Equals("OMEnableSSOProvider"));
            // A null value keeps DeviceSSOPackage visible; any non-null value other than "true"
            // hides it.
            if (enableSSOProvider != null && enableSSOProvider.Value != null && !enableSSOProvider.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                retVal.HideAll(p => p.Definition.Name.Equals("DeviceSSOPackage"));
            }
            return retVal;
        }

        #endregion
    }
}
