/*
 * Plain holders for per-device connection and credential settings, a server address and port, and
 * a type, code and message triple. They have no logic, validation or shared state, and are visible
 * only inside this assembly.
 */
namespace QuaveVio.DeviceManagement.Plugins.Ricoh
{
     internal class DeviceContext
     {
          internal int Id { get; set; }
          internal string NewPWD { get; set; }
          internal bool SSL { get; set; }
          internal bool Certless { get; set; }
          /// <summary>
          /// Held as an int rather than a bool, so it can take any numeric value; unset it is 0, as
          /// unset strings are null and bools false.
          /// </summary>
          internal int EnableTrace { get; set; }
          internal string Address { get; set; }
          internal string AdminUserName { get; set; }
          internal string AdminPassword { get; set; }
          internal string RemoteInstallPassword { get; set; }
          internal bool EnableSSOProvider { get; set; }
          internal string ClientPackage { get; set; }
          internal string SSOPackage { get; set; }
     }

     internal class ApplicationContext
     {
          internal string DRSServerAddress { get; set; }
          internal int DRSPort { get; set; }
     }

     internal class DeviceHashInfo
     {
          internal int Type { get; set; }
          internal int Code { get; set; }
          internal string Message { get; set; }
     }
}
