/*
 * Extends a normal contact property with the service provider of an instant messaging address.
 */
namespace ZALRELIN.Device
{
    public interface IContactIMProperty : IContactNormalProperty
    {
        string ServiceProvider { get; set; }
    }
}
