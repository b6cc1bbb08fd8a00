using MobileTrans.UI;
using Syromex.CBS;

namespace MobileTrans
{
	/// <summary>
	/// The UI's statistics delegate: hands each collect call to the product helper, and tells the
	/// windows where the register and buy windows were brought up from.
	/// </summary>
	public class MobileTransDataCollect : TransfaceDataCollectDelegate
	{
		public FunctionOrderFrontPlace BuyPlace { get; set; }

		public FunctionOrderFrontPlace RegisterPlace { get; set; }

		public override void CollectData(string target, string key, DataCollectType type)
		{
			if (type == DataCollectType.kDataCollectType_Common)
			{
				ProductClient.CommIncreaseDataCollect(target, key);
			}
			else if (type == DataCollectType.kDataCollectType_AutoCreated)
			{
				ProductClient.AutoCreatedIncreaseDataCollect(target, key);
			}
			else
			{
				ProductClient.CustomStringDataCollect(target, key);
			}
		}

		public override FunctionOrderFrontPlace RegisterOrderFrontPlace()
		{
			return RegisterPlace;
		}

		public override FunctionOrderFrontPlace BuyOrderFrontPlace()
		{
			return BuyPlace;
		}
	}
}
