/*
 * Photo orientation and format enums; the orientation values are 0, 90, 180 and 270, not
 * sequential.
 */
namespace ZALRELIN.Device
{
	public enum PhotoOrientation
	{
		Up = 0,
		Left = 90,
		Right = 270,
		Down = 180
	}

	public enum PhotoFormat
	{
		Image = 0,
		Video = 1
	}

}
