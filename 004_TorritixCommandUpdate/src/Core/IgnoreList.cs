/*
 * XML shape of a list of ignored components: an IgnoreList root with a Version attribute that
 * defaults to 1.0, and one Component element per ignored component holding its ComponentID and
 * Description.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.CommandUpdate.Core
{
    [XmlRoot("IgnoreList")]
    public class IgnoreList : Torritix.CommandUpdate.Utilities.XmlSerialized
    {
        [XmlAttribute("Version")]
        public decimal Version = 1.0m;

        /// <summary>
        /// With no wrapper element, each entry is written as a Component element directly under
        /// IgnoreList.
        /// </summary>
        [XmlElement("Component")]
        public List<IgnoredComponent> IgnoreItemList { get; set; }
    }

    public class IgnoredComponent
    {
        #region Initialize

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create entries when
        /// reading.
        /// </summary>
        public IgnoredComponent()
        { }

        public IgnoredComponent(string componentID, string description)
        {
            this.ComponentID = componentID;
            this.Description = description;
        }

        #endregion

        [XmlElement("ComponentID")]
        public string ComponentID { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }
    }
}
