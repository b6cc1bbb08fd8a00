/*
 * Static wrapper holding one Objective-C helper for data-collection calls. InitializeWithHelper
 * retains a non-null helper and marks the client ready, and Unitialize releases it. Each collect
 * method forwards to the helper only while the client is ready and otherwise does nothing.
 */
using MonoMac.Foundation;
using Product.Helper;

namespace Syromex.CBS
{
	public class ProductClient
	{
		/// <summary>
		/// Private, so the class is used only through its static members.
		/// </summary>
		private ProductClient()
		{
		}

		public static void InitializeWithHelper(WSHPHelper helper)
		{
			if (helper != null)
			{
				// Retain keeps the native object alive while it is stored here, and the matching
				// Release is in Unitialize. A null helper leaves the earlier state unchanged.
				ProductClient.cbsHelper = (WSHPHelper)((NSObject)helper).Retain();
				ProductClient.hasInitialized = true;
			}
		}

		public static void Unitialize()
		{
			if (ProductClient.hasInitialized)
			{
				((NSObject)ProductClient.cbsHelper).Release();
				ProductClient.cbsHelper = null;
			}
			ProductClient.hasInitialized = false;
		}

		private static bool IsHelpValid()
		{
			return ProductClient.hasInitialized && ProductClient.cbsHelper != null;
		}

		public static void AutoCreatedIncreaseDataCollect(string target, string key)
		{
			if (ProductClient.IsHelpValid())
			{
				ProductClient.cbsHelper.AutoCreatedIncreaseDataCollect(target, key);
			}
		}

		public static void CustomStringDataCollect(string target, string key)
		{
			if (ProductClient.IsHelpValid())
			{
				ProductClient.cbsHelper.CustomStringDataCollect(target, key);
			}
		}

		public static void CommIncreaseDataCollect(string target, string key)
		{
			if (ProductClient.IsHelpValid())
			{
				ProductClient.cbsHelper.CommIncreaseDataCollect(target, key);
			}
		}

		private static WSHPHelper cbsHelper;

		private static bool hasInitialized;
	}
}
