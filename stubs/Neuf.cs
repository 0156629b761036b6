/*
 * Stands in for the server's shared plug-in helpers (NEUF): a plug-in's own configuration file,
 * and hiding settings from the server's editor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using QuaveVio.DeviceManagement.Contracts;

namespace QuaveVio.DeviceManagement.Plugins.NEUF
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Opens the configuration file of the type's assembly, &lt;assembly file&gt;.config beside it.
        /// </summary>
        public static Configuration GetPluginConfiguration(Type type)
        {
            return ConfigurationManager.OpenExeConfiguration(type.Assembly.Location);
        }
    }

    public static class PropertyExtensions
    {
        /// <summary>
        /// Sets Hidden on every property of the list that matches the predicate.
        /// </summary>
        public static void HideAll(this List<IProperty> properties, Func<IProperty, bool> predicate)
        {
            foreach (IProperty property in properties.Where(predicate))
            {
                property.Hidden = true;
            }
        }
    }
}
