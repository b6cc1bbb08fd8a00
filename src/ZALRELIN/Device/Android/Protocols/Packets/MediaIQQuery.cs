/*
 * Media query whose namespace is chosen by the caller and that carries one MediaAction element.
 */
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class MediaIQQuery : IQQuery
    {
        
        public MediaAction action;
        public MediaIQQuery(string ns, MediaAction action)
            : base(ns)
        {
            this.action = action;
        }
    }
}
