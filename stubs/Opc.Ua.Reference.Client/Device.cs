// Replacement of the PLC client wrapper library (outside code): the server list records. The start loads
// them from Start/Xml/OpcServers.xml with XmlSerializer as List<Server>.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Opc.Ua.Reference.Client.Device
{
    /// <summary>One PLC connection. Num is its role (1000 centre, 100 machine, 1..n host scales, 0 rubber
    /// scale, 10 mixer); CommType 0 = ZJ, other = OPC UA; Endpoint = "host:port" of the PLC.</summary>
    public class Server
    {
        [XmlAttribute] public int Num { get; set; }
        [XmlAttribute] public int CommType { get; set; }
        [XmlAttribute] public string Endpoint { get; set; }
        [XmlElement("Group")] public List<Group> Groups { get; set; } = new List<Group>();
    }

    public class Group
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public int Num { get; set; }
        [XmlElement("Item")] public List<Item> Items { get; set; } = new List<Item>();
    }

    /// <summary>One tag: NodeId is its address in the PLC; Value, ResultID and StatusCode are filled at run time.</summary>
    public class Item
    {
        [XmlAttribute] public int ClientHandle { get; set; }
        [XmlAttribute] public int ServerHandle { get; set; }
        [XmlAttribute] public string NodeId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string LanguageCode { get; set; }
        [XmlAttribute] public string Type { get; set; }
        [XmlIgnore] public object Value { get; set; }
        [XmlIgnore] public bool ResultID { get; set; }
        [XmlIgnore] public string StatusCode { get; set; }

        internal Item Clone() => (Item)MemberwiseClone();
    }

    public static class OPCServerCommTypeEnum
    {
        public const int ZJ = 0;
    }
}

namespace LibCommClient
{
    public enum DevicePartType
    {
        ZJPLCAndPC = 0,
    }
}
