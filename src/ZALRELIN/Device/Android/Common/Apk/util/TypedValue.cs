namespace ZALRELIN.Device.Android.Common.Apk.util
{
    public class TypedValue
	{
        /// <summary>
        /// The data holds a resource identifier.
        /// </summary>
        public const int TYPE_REFERENCE = 0x01;

        /// <summary>
        /// The data holds a string index into the string pool.
        /// </summary>
        public const int TYPE_STRING = 0x03;

        /// <summary>
        /// First of the integer types.
        /// </summary>
        public const int TYPE_FIRST_INT = 0x10;

        /// <summary>
        /// Last of the integer types.
        /// </summary>
        public const int TYPE_LAST_INT = 0x1f;

		public TypedValue()
		{
		}

        public static string coerceToString(int type, int data)
        {
            switch (type)
            {
                case TYPE_REFERENCE:
                    return "@" + data;
            }
            
                // [>=0x10, <= 0x1f]
            if (type >= TYPE_FIRST_INT && type <= TYPE_LAST_INT)
            {
                return data.ToString();
            }

            return null;
        }
	}
}
