/*
 * Stands in for the device-management server's SDK: the model classes a plug-in builds its
 * actions, settings and results from, and the plain records the server hands in (the example and
 * the tests fill those).
 */
using System;
using System.Collections.Generic;
using QuaveVio.DeviceManagement.Contracts;

namespace QuaveVio.DeviceManagement.Model
{
    /// <summary>
    /// Plain property-bag records and enums with no behaviour of their own. The only logic is in
    /// the constructors of PluginException and PropertyOption and in the two result classes, which
    /// start with an empty AdditionalInformation dictionary that callers fill but cannot replace.
    /// </summary>
    public enum DataType
    {
        String,
        Bool,
        Int
    }

    public enum ScopeType
    {
        Device,
        Both
    }

    public enum UIHintType
    {
        Password,
        Folder,
        IpAddress
    }

    public class PluginException : Exception
    {
        public PluginException(string message) : base(message)
        {
        }

        public PluginException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class DeviceAction : IDeviceAction
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool SupportsAsynchronous { get; set; }
    }

    public class PropertyDefinition : IPropertyDefinition
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public DataType DataType { get; set; }

        public string DefaultValue { get; set; }

        public ScopeType Scope { get; set; }

        public bool Enabled { get; set; }

        public bool Required { get; set; }

        public UIHintType UIHint { get; set; }

        public IList<IPropertyOption> SelectOptions { get; set; }

        public bool HasChangeEvent { get; set; }
    }

    public class PropertyOption : IPropertyOption
    {
        public PropertyOption()
        {
        }

        public PropertyOption(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }

    public class ApplicationProfileType : IApplicationProfileType
    {
        public string Name { get; set; }

        public IEnumerable<IPropertyDefinition> Properties { get; set; }
    }

    public class DeviceStatus : IDeviceStatus
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public bool Success { get; set; }

        public Dictionary<string, string> AdditionalInformation { get; } = new Dictionary<string, string>();
    }

    public class DeviceActionResult : IDeviceActionResult
    {
        public int DeviceId { get; set; }

        public int Code { get; set; }

        public bool Success { get; set; }

        public Dictionary<string, string> AdditionalInformation { get; } = new Dictionary<string, string>();
    }

    public class Device : IDevice
    {
        public int Id { get; set; }

        public string Address { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public IEnumerable<IProperty> Properties { get; set; }
    }

    public class DeviceGroup : IDeviceGroup
    {
        public IEnumerable<IProperty> Properties { get; set; }
    }

    public class Property : IProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public IPropertyDefinition Definition { get; set; }

        public bool Hidden { get; set; }
    }

    public class ApplicationProfile : IApplicationProfile
    {
        public IEnumerable<IProperty> Properties { get; set; }
    }

    public class FolderItem : IFolderItem
    {
        public bool IsFolder { get; set; }

        public string FullPath { get; set; }

        public string Group { get; set; }

        public Dictionary<string, string> Metadata { get; set; }
    }
}
