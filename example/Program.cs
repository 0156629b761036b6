/*
 * Does the device-management server's part for the plug-in: loads and initializes it, hands it the
 * files of a packages folder, builds one device and one profile from its setting defaults, then
 * works through the items given on the command line. It calls the plug-in only through the
 * server's contracts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaveVio.DeviceManagement.Contracts;
using QuaveVio.DeviceManagement.Model;
using QuaveVio.DeviceManagement.Plugins.Ricoh;
using QuaveVio.Framework.Contracts;

namespace QuaveVio.DeviceManagement.Example
{
    internal static class Program
    {
        /// <summary>
        /// Usage: PACKAGES_FOLDER DEVICE_ADDRESS [ITEM ...], where an item is Name=Value, Status,
        /// Edit or an action name.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: PACKAGES_FOLDER DEVICE_ADDRESS [Name=Value | Status | Edit | ACTION ...]");
                return 1;
            }
            RicohEsaDevice ricoh = new RicohEsaDevice();
            IPlugin plugin = ricoh;
            IDeviceType deviceType = ricoh;
            IHaveFileManagementEvents files = ricoh;
            IHavePropertyChangeEvents hooks = ricoh;
            plugin.Logger = new ConsoleAppLog();
            plugin.Initialization();
            foreach (IDeviceAction action in deviceType.Actions)
            {
                Console.WriteLine("Action {0}: {1}", action.Name, action.DisplayName);
            }

            List<IFolderItem> items = Directory.GetFiles(args[0]).OrderBy(f => f).Select(f => (IFolderItem)new FolderItem { FullPath = f }).ToList();
            foreach (IFolderItem item in files.ProcessFolderItems(items))
            {
                Console.WriteLine("File {0}: {1} {2}", Path.GetFileName(item.FullPath), item.Group, string.Join(", ", item.Metadata.Select(m => m.Key + "=" + m.Value)));
            }
            List<IPropertyDefinition> definitions = files.ProcessPropertyDefinitions(items, deviceType.Properties.ToList());
            foreach (IPropertyDefinition definition in definitions.Where(d => d.Name.EndsWith("Package")))
            {
                Console.WriteLine("Setting {0} ({1}) default {2}, choices: {3}", definition.Name, definition.DisplayName, definition.DefaultValue, string.Join("; ", definition.SelectOptions.Select(o => o.DisplayName)));
            }

            IDevice device = new Device { Id = 1, Address = args[1], Properties = Settings(definitions) };
            IApplicationProfile profile = new ApplicationProfile { Properties = Settings(deviceType.ApplicationDefinition.Properties) };
            foreach (string item in args.Skip(2))
            {
                string[] pair = item.Split('=', 2);
                if (pair.Length == 2)
                {
                    Set(device, profile, pair[0], pair[1]);
                }
                else if (item == "Status")
                {
                    IDeviceStatus status = deviceType.GetStatus(device);
                    Console.WriteLine("Status: Code {0}, Success {1}, {2}, {3}", status.Code, status.Success, status.Message, status.AdditionalInformation["MessageInsertions"]);
                }
                else if (item == "Edit")
                {
                    // The server hands in the settings as stored, none hidden yet.
                    foreach (IProperty property in device.Properties)
                    {
                        property.Hidden = false;
                    }
                    foreach (IProperty property in hooks.OnEditDevice(device, profile))
                    {
                        Console.WriteLine("Edit {0} = {1}{2}", property.Name, property.Value, property.Hidden ? " (hidden)" : "");
                    }
                }
                else
                {
                    try
                    {
                        IDeviceActionResult result = deviceType.PerformAction(new DeviceAction { Name = item }, device, profile, null);
                        Console.WriteLine("{0}: Code {1}, Success {2} {3}", item, result.Code, result.Success, string.Join(", ", result.AdditionalInformation.Select(m => m.Key + "=" + m.Value)));
                    }
                    catch (PluginException e)
                    {
                        Console.WriteLine("{0}: {1}: {2}", item, e.Message, e.InnerException?.Message);
                    }
                }
            }
            ((IDisposable)plugin).Dispose();
            return 0;
        }

        /// <summary>
        /// One stored setting per definition, holding its default value.
        /// </summary>
        private static List<IProperty> Settings(IEnumerable<IPropertyDefinition> definitions)
        {
            return definitions.Select(d => (IProperty)new Property { Name = d.Name, Value = d.DefaultValue, Definition = d }).ToList();
        }

        /// <summary>
        /// Sets the device record's Username or Password, or the device or profile setting of that name.
        /// </summary>
        private static void Set(IDevice device, IApplicationProfile profile, string name, string value)
        {
            if (name == "Username")
            {
                device.Username = value;
                return;
            }
            if (name == "Password")
            {
                device.Password = value;
                return;
            }
            IProperty property = device.Properties.Concat(profile.Properties).FirstOrDefault(p => p.Name == name);
            if (property == null)
            {
                Console.WriteLine("No setting {0}", name);
                return;
            }
            property.Value = value;
        }
    }
}
