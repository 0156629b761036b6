/*
 * Exposes a named configuration section whose properties each read and write one XML attribute
 * through the base class indexer, keyed by the string in its ConfigurationProperty attribute. No
 * attribute is required, so an absent one yields the declared default. Callers take an instance
 * from the configuration system and read typed values; no property depends on another or on call
 * order.
 */
using System.Configuration;

namespace QuaveVio.DeviceManagement.Plugins.Ricoh
{
     /// <summary>
     /// Values live in the base class's property collection rather than in fields. An attribute
     /// value that cannot be converted to the property's type makes the section fail to load with a
     /// ConfigurationErrorsException.
     /// </summary>
     public class RicohEsaPluginConfiguration : ConfigurationSection
     {
          [ConfigurationProperty("RefreshInterval", DefaultValue = 60, IsKey = false, IsRequired = false)]
          public int RefreshInterval
          {
               get
               {
                    return (int)this["RefreshInterval"];
               }
               // Sections from ConfigurationManager.GetSection are read-only, so this and the
               // other setters only succeed on a section taken from an opened Configuration
               // object. The change stays in memory until that object is saved.
               set
               {
                    this["RefreshInterval"] = value;
               }
          }

          [ConfigurationProperty("XletSocketTimeout", DefaultValue = 180, IsKey = false, IsRequired = false)]
          public int XletSocketTimeout
          {
               get
               {
                    return (int)this["XletSocketTimeout"];
               }
               set
               {
                    this["XletSocketTimeout"] = value;
               }
          }

		 [ConfigurationProperty("ApplicationTimeout", DefaultValue = 180, IsKey = false, IsRequired = false)]
		 public int ApplicationTimeout
		 {
			 get
			 {
				 return (int)this["ApplicationTimeout"];
			 }
			 set
			 {
				 this["ApplicationTimeout"] = value;
			 }
		 }

          /// <summary>
          /// XML attribute names are case-sensitive, so this key must be written binPath with a
          /// lowercase first letter.
          /// </summary>
          [ConfigurationProperty("binPath", DefaultValue = @".\PluginBin", IsKey = false, IsRequired = false)]
          public string binPath
          {
               get
               {
                    return (string)this["binPath"];
               }
               set
               {
                    this["binPath"] = value;
               }
          }

          [ConfigurationProperty("JavaClassPathDirectory", DefaultValue = @"RXOP-SOP", IsKey = false, IsRequired = false)]
          public string JavaClassPathDirectory
          {
               get
               {
                    return (string)this["JavaClassPathDirectory"];
               }
               set
               {
                    this["JavaClassPathDirectory"] = value;
               }
          }

          [ConfigurationProperty("RicohProductId", DefaultValue = @"33956098", IsKey = false, IsRequired = false)]
          public string RicohProductId
          {
               get
               {
                    return (string)this["RicohProductId"];
               }
               set
               {
                    this["RicohProductId"] = value;
               }
          }

          [ConfigurationProperty("RicohSSOProductId", DefaultValue = @"33956099SSO", IsKey = false, IsRequired = false)]
          public string RicohSSOProductId
          {
               get
               {
                    return (string)this["RicohSSOProductId"];
               }
               set
               {
                    this["RicohSSOProductId"] = value;
               }
          }

          [ConfigurationProperty("RicohCertificationName", DefaultValue = @"Cacerts", IsKey = false, IsRequired = false)]
          public string RicohCertificationName
          {
               get
               {
                    return (string)this["RicohCertificationName"];
               }
               set
               {
                    this["RicohCertificationName"] = value;
               }
          }

          [ConfigurationProperty("RicohCertificationPassword", DefaultValue = @"changeit", IsKey = false, IsRequired = false)]
          public string RicohCertificationPassword
          {
               get
               {
                    return (string)this["RicohCertificationPassword"];
               }
               set
               {
                    this["RicohCertificationPassword"] = value;
               }
          }

          /// <summary>
          /// Off unless the attribute is set; a value that is not a valid boolean fails conversion
          /// when the section loads.
          /// </summary>
          [ConfigurationProperty("ShowSmartPanelCompatibilityMode", DefaultValue = false, IsKey = false, IsRequired = false)]
          public bool ShowSmartPanelCompatibilityMode
          {
               get
               {
                    return (bool)this["ShowSmartPanelCompatibilityMode"];
               }
               set
               {
                    this["ShowSmartPanelCompatibilityMode"] = value;
               }
          }
     }
}
