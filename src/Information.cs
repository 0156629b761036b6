/*
 * Maps a package manifest rooted at a "dalp" element onto objects for XmlSerializer; its
 * "information" child supplies the product id, title, description and version as plain strings.
 */
using System.Xml.Serialization;
namespace QuaveVio.DeviceManagement.Plugins.Ricoh
{
    [XmlRoot(ElementName = "information")]
    public class Information
    {
        [XmlElement(ElementName = "product-id")]
        public string ProductId { get; set; }

        [XmlElement(ElementName = "title")]
        public string Title { get; set; }

        [XmlElement(ElementName = "description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "application-ver")]
        public string ApplicationVersion { get; set; }
    }
    [XmlRoot(ElementName="dalp")]
    public class Dalp
    {
        /// <summary>
        /// When Information is nested here, this element name, not Information's own XmlRoot,
        /// decides which tag is matched.
        /// </summary>
        [XmlElement(ElementName = "information")]
        public Information Information { get; set; }
    }
}
