/*
 * Stands in for the device-management server's SDK: the contracts a plug-in implements and the
 * server's objects it is handed. Each interface declares only the members that RicohEsaDevice or
 * the example uses.
 */
using System.Collections.Generic;
using QuaveVio.Framework.Contracts;

namespace QuaveVio.DeviceManagement.Contracts
{
    /// <summary>
    /// What the server does with every plug-in it loads: hands it a logger, then initializes it.
    /// </summary>
    public interface IPlugin
    {
        IAppLog Logger { get; set; }

        void Initialization();
    }

    /// <summary>
    /// A device type: its actions, device settings and profile settings, and the calls on a device.
    /// </summary>
    public interface IDeviceType
    {
        IEnumerable<IDeviceAction> Actions { get; set; }

        IEnumerable<IPropertyDefinition> Properties { get; set; }

        IApplicationProfileType ApplicationDefinition { get; set; }

        IDeviceStatus GetStatus(IDevice device);

        IDeviceActionResult PerformAction(IDeviceAction deviceAction, IDevice device, IApplicationProfile applicationProfile, System.Action<int, string> progressUpdateCallback);
    }

    /// <summary>
    /// Hooks the server calls when settings change, are edited or are about to be validated.
    /// </summary>
    public interface IHavePropertyChangeEvents
    {
        List<IProperty> OnDevicePropertyChange(IDevice device, IApplicationProfile appProfile, string changedProperty);

        List<IProperty> OnDeviceGroupPropertyChange(IDeviceGroup deviceGroup, IApplicationProfile appProfile, string changedProperty);

        List<IProperty> OnApplicationProfilePropertyChange(IApplicationProfile appProfile, string changedProperty);

        List<IProperty> OnBeforeValidateDeviceProperties(IDevice device, IApplicationProfile appProfile);

        List<IProperty> OnBeforeValidateDeviceGroupProperties(IDeviceGroup deviceGroup, IApplicationProfile appProfile);

        List<IProperty> OnBeforeValidateApplicationProfileProperties(IApplicationProfile appProfile);

        List<IProperty> OnEditDevice(IDevice device, IApplicationProfile appProfile);

        List<IProperty> OnEditDeviceGroup(IDeviceGroup deviceGroup, IApplicationProfile appProfile);

        List<IProperty> OnEditApplicationProfile(IApplicationProfile appProfile);
    }

    /// <summary>
    /// Calls the server makes over the files uploaded to the plug-in's folder.
    /// </summary>
    public interface IHaveFileManagementEvents
    {
        List<IFolderItem> ProcessFolderItems(List<IFolderItem> items);

        List<IPropertyDefinition> ProcessPropertyDefinitions(List<IFolderItem> items, List<IPropertyDefinition> propertyDefinitions);
    }

    public interface IDeviceAction
    {
        string Name { get; set; }

        string DisplayName { get; set; }
    }

    public interface IPropertyDefinition
    {
        string Name { get; set; }

        string DisplayName { get; set; }

        string DefaultValue { get; set; }

        IList<IPropertyOption> SelectOptions { get; set; }
    }

    public interface IPropertyOption
    {
        string Name { get; set; }

        string DisplayName { get; set; }
    }

    public interface IApplicationProfileType
    {
        IEnumerable<IPropertyDefinition> Properties { get; set; }
    }

    public interface IApplicationProfile
    {
        IEnumerable<IProperty> Properties { get; set; }
    }

    public interface IDevice
    {
        int Id { get; set; }

        string Address { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        IEnumerable<IProperty> Properties { get; set; }
    }

    public interface IDeviceGroup
    {
        IEnumerable<IProperty> Properties { get; set; }
    }

    /// <summary>
    /// One stored setting; Hidden tells the server's editor not to show it.
    /// </summary>
    public interface IProperty
    {
        string Name { get; set; }

        string Value { get; set; }

        IPropertyDefinition Definition { get; set; }

        bool Hidden { get; set; }
    }

    public interface IDeviceStatus
    {
        int Code { get; set; }

        string Message { get; set; }

        bool Success { get; set; }

        Dictionary<string, string> AdditionalInformation { get; }
    }

    public interface IDeviceActionResult
    {
        int DeviceId { get; set; }

        int Code { get; set; }

        bool Success { get; set; }

        Dictionary<string, string> AdditionalInformation { get; }
    }

    public interface IFolderItem
    {
        bool IsFolder { get; set; }

        string FullPath { get; set; }

        string Group { get; set; }

        Dictionary<string, string> Metadata { get; set; }
    }
}
