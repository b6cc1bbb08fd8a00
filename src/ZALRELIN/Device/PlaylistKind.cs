/*
 * Playlist kinds, in which Smart is 0 and therefore the default value.
 */
using System.Runtime.CompilerServices;

namespace ZALRELIN.Device
{
	public enum PlaylistKind
    {
        Smart,
        Customer
    }
}
