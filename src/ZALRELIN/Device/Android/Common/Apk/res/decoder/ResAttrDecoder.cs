/*
 * Turns a typed attribute value into its XML attribute text through the value factory of the
 * current package. setCurrentPackage must run before decode, which reads the field directly, while
 * getCurrentPackage throws AndrolibException as long as no package is set.
 */
using ZALRELIN.Device.Android.Common.Apk.err;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
	public class ResAttrDecoder
	{
		private ResPackage mCurrentPackage;

		public ResAttrDecoder()
		{
		}

		public string decode(int type, int _value, string rawValue, int attrResId)
		{
			ResValueFactory factory = mCurrentPackage.getValueFactory();
			ResScalarValue item = factory.factory(type, _value, rawValue);

			// A null item from the factory gives an empty string.
			if (item == null)
			{
				return string.Empty;
			}

			string decoded = null;

			return decoded == null ? item.encodeAsResXmlAttr() : decoded;
		}

		public virtual ResPackage getCurrentPackage()
		{
			if (mCurrentPackage == null)
			{
				throw new AndrolibException("Current package not set");
			}
			return mCurrentPackage;
		}

		public void setCurrentPackage(ResPackage currentPackage)
		{
			mCurrentPackage = currentPackage;
		}
	}
}
