/*
 * Holds the settings an IODevice is activated with: the board type, the unit address and a
 * connection config that carries the mapping-file paths. The attributes control how a property
 * editor groups and displays them.
 */
using System.Xml.Serialization;
using Aurora.Api;
using PropertyTools.DataAnnotations;

namespace AuroraIO
{
    public class IOUnitConfig : IDeviceConfig
    {
        /// <summary>
        /// Ajin : Ajin IO
        /// PAIX : Plus IO
        /// </summary>
        [SelectorStyleAttribute(SelectorStyle.ComboBox)]
        public eIOBoardType BoardType { get; set; }
        

        [CategoryAttribute("MappingFile")]
        public IConnConfig ConnConfig { get; set; }

        [CategoryAttribute("PAIX")]
        public string DIDOIP { get; set; } = "192.168.0.11";


        /// <summary>
        /// The constructor always supplies an IOUnitConnConfig, which MappingDIO relies on when it
        /// casts ConnConfig.
        /// </summary>
        public IOUnitConfig() : base()
        {
            ConnConfig = new IOUnitConnConfig();
        }
    }

    /// <summary>
    /// IODevice.MappingDIO reads only the DI and DO paths. An empty path loads nothing.
    /// </summary>
    internal class IOUnitConnConfig : IConnConfig
    {
        [InputFilePathAttribute()]
        public string IOInterfaceMapDI { get; set; } = "";

        [InputFilePathAttribute()]
        public string IOInterfaceMapDO { get; set; } = "";

        [InputFilePathAttribute()]
        public string IOInterfaceMapAI { get; set; } = "";

        [InputFilePathAttribute()]
        public string IOInterfaceMapAO { get; set; } = "";
    }
}
