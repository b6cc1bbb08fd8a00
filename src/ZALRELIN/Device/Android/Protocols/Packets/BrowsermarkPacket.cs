/*
 * Plain record serialized with root "browsermark": id, name, location, visit count and two
 * double-valued times.
 */
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    [System.Xml.Serialization.XmlRootAttribute("browsermark")]
    public class BrowsermarkPacket
    {
        public int id;
        public string name;
        public string location;
        public int visitnumber;
        public double lastvisit;
        public double creation;
    }
}
