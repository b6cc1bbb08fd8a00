/*
 * Declares the integer codes shared by the transfer screens: alert identifiers, content bit flags,
 * source or target phone, phone system type, data collection kinds, where a function order
 * happens, the states of groups, tasks, the whole transfer, the phone connection and content
 * loading, and error codes for failed tasks. Some enums set every value, others rely on implicit
 * numbering, so their order in the source fixes their values.
 */
namespace MobileTrans.UI
{
	#region TransferAlertID

	/// <summary>
	/// Values run from 1 to 22 with no zero member, so an unassigned TransferAlertID field holds 0,
	/// which matches no named alert.
	/// </summary>
	public enum TransferAlertID
	{
		kTransferAlertID_ComfirmCancelTransfer = 1, //是否确认取消传输
		kTransferAlertID_AndroidSetDefaultSMSApplication = 2, //请求将MT设置为Android默认短信应用
		kTransferAlertID_AndroidRestoreDefaultSMSApplication = 3, //请求还原Android短信应用（恢复备份的短信的情况）
		kTransferAlertID_iOSMusicPrivacyError = 4, //由于隐私权限问题，无法获取iOS设备上有关音乐部分的信息
		kTransferAlertID_iOSFindMyiPhoneError = 5, //开启了FindMyiPhone，无法查看设备信息
		kTransferAlertID_iOSBackupEncryptError = 6, //开启了iTunes备份加密
		kTransferAlertID_SpaceNotEnoughError = 7, //存储空间不足
		kTransferAlertID_CloseiCloud = 8, //提示关闭iCLoud
		kTransferAlertID_InstalliTunes = 9, //提示安装/升级iTunes
		kTransferAlertID_TransferSuccess = 10, //内容传输完成
		kTransferAlertID_iOS7Authorization = 11, //提示iOS7授权
		kTransferAlertID_iOSReadMusicFailed = 12, //读取iOS设备上音乐失败
		kTransferAlertID_iOSUnkeepPasscode = 13, //提示手机解锁进行通讯资料传输（除短信转移）
		kTransferAlertID_AllowUnmarketInstall = 14, //提示设置允许安装非Market程序
		kTransferAlertID_AllowReinstallApplication = 15, //提示允许重装 Application
		kTransferAlertID_iTunesDBError = 16, //提示iTunes未开启或未识别 DB 文件
		kTransferAlertID_iTunesCDBError = 17, //提示iTunes未开启或未识别 CDB 文件
		kTransferAlertID_DiskNotEnoughError = 18, //存储空间不足传输终止
		kTransferAlertID_iOSUnkeepPasscodeSMSTransfer = 19, //提示手机解锁进行通讯资料传输（短信转移）
		kTransferAlertID_SavingMMSFailed = 20, //saving MMS on the destination failed
		kTransferAlertID_SavingSMSAccessDenied = 21, //the destination denied saving SMS
		kTransferAlertID_SavingSMSFailed = 22, //saving SMS on the destination failed
	};

	#endregion

	#region TransferContent

	/// <summary>
	/// Each member is a distinct power of two, so a set of contents is built with bitwise OR and
	/// tested with AND. For example, Contacts | SMS gives 0x0003. None is 0, the empty set. Without
	/// a Flags attribute, ToString on a combination returns the number, such as "3".
	/// </summary>
	public enum TransferContent
	{
		kTransferContent_None = 0x0000,//空白
		kTransferContent_Contacts = 0x0001,//联系人
		kTransferContent_SMS = 0x0002,//短信
		kTransferContent_Calllog = 0x0004,//通话记录
		kTransferContent_Application = 0x0008,//应用
		kTransferContent_Picture = 0x0010,//图片
		kTransferContent_Music = 0x0020,//音乐
		/// <summary>
		/// Video holds the highest bit. OR-ing all seven content flags gives 0x007F.
		/// </summary>
		kTransferContent_Video = 0x0040//视频
	};

	#endregion

	#region MobileIdentifier

	public enum MobileIdentifier
	{
		kMobileIdentifier_Source = 0, //源手机
		kMobileIdentifier_Target = 1  //目标手机
	}

	#endregion

	#region MobileSystemType

	public enum MobileSystemType
	{
		/// <summary>
		/// Unknown is 0, so it is also the default value of an unset field.
		/// </summary>
		kMobileSystemType_Unknown = 0, //Unknown system
		kMobileSystemType_iOS,         //iPhone/iPad/iPod Mobile System
		kMobileSystemType_Android      //Android Mobile System
	}

	#endregion

	#region DataCollectType

	public enum DataCollectType
	{
		/// <summary>
		/// No values are given, so these are 0, 1 and 2 in declaration order.
		/// </summary>
		kDataCollectType_Common,		//可选数据采集项,参数为key-value形式
		kDataCollectType_AutoCreated,	//可选数据自动生成项，运营端不用关心
		kDataCollectType_CustomString	//必选数据采集项，点N多工具请传此类型
	}

	#endregion

	#region FunctionOrderFrontPlace

	public enum FunctionOrderFrontPlace
	{
		/// <summary>
		/// Values 0 to 4 come from declaration order. Inserting or reordering members changes the
		/// numbers of the ones after them.
		/// </summary>
		kFunctionOrderFrontPlace_GetStarted,			//开始页
		kFunctionOrderFrontPlace_StartCopy,				//开始传输页
		kFunctionOrderFrontPlace_EndCopy,				//传输结束页
		kFunctionOrderFrontPlace_MainMenuBeforeCopy,	//传输前使用其他菜单功能
		kFunctionOrderFrontPlace_MainMenuAfterCopy		//传输后使用其他菜单功能
	}

	#endregion

	#region TransferGroupState

	public enum TransferGroupState
	{
		/// <summary>
		/// Unknown is set to -1 so that Waiting gets 0. As a result, a default TransferGroupState
		/// is Waiting, not Unknown.
		/// </summary>
		kTransferGroupState_Unknown = -1,
		kTransferGroupState_Waiting = 0,
		/// <summary>
		/// Implicit numbering continues from Waiting: Transfering is 1, Finished 2, and so on up to
		/// Failed at 6.
		/// </summary>
		kTransferGroupState_Transfering,
		kTransferGroupState_Finished,
		kTransferGroupState_Loading,
		kTransferGroupState_Loaded,
		kTransferGroupState_Synchroning,
		kTransferGroupState_Failed
	}

	#endregion

	#region TransferTaskState

	public enum TransferTaskState
	{
		/// <summary>
		/// Like the group states, Unknown is -1, so a default TransferTaskState is Waiting.
		/// Transfering to Copying take the values 1 to 4.
		/// </summary>
		kTransferTaskState_Unknown = -1,
		kTransferTaskState_Waiting = 0,
		kTransferTaskState_Transfering,
		kTransferTaskState_TransferFailed,
		kTransferTaskState_TransferSucceed,
		kTransferTaskState_Copying
	}

	#endregion

	#region TransferState

	public enum TransferState
	{
		/// <summary>
		/// Unknown is -1, so a default TransferState is Normal. DidCancel ends the run at 6.
		/// </summary>
		kTransferState_Unknown = -1,
		kTransferState_Normal = 0,
		kTransferState_DeviceDisconnected,
		kTransferState_Succeed,
		kTransferState_iOSRebooting,
		kTransferState_WillCancel,
		kTransferState_Canceling,
		kTransferState_DidCancel
	}

	#endregion

	#region MobileState

	public enum MobileState
	{
		/// <summary>
		/// Numbering starts at 0, so Welcome is the default, and ConnectSucceed is 3.
		/// </summary>
		kMobileState_Welcome = 0,	//未连接手机
		kMobileState_Connecting,	//正在连接手机
		kMobileState_ConnectFailed, //连接手机失败
		kMobileState_ConnectSucceed	//手机连接成功
	}

	#endregion

	#region TransferContentState

	public enum TransferContentState
	{
		/// <summary>
		/// Welcome is 0 and the default. NotSupport is 4.
		/// </summary>
		kTransferContentState_Welcome = 0, //未获取手机中内容
		kTransferContentState_Loading,     //正在获取手机中内容
		kTransferContentState_LoadFailed,  //获取手机中内容失败
		kTransferContentState_LoadSucceed, //获取手机中内容成功
		kTransferContentState_NotSupport   //不支持传输
	}

	#endregion

	#region KnowedTaskErrorCode

	/// <summary>
	/// Codes are grouped by thousands: 1000 to 1013, then 2000 and 2001, then 3000. Each comment
	/// above a member names the install failure it falls under. Because the values have gaps, the
	/// members cannot be walked as a single continuous range. NoError is 0, the default.
	/// </summary>
	public enum KnowedTaskErrorCode
	{
		kKnowedTaskErrorCode_NoError = 0,

		//INSTALL_FAILED_INTERNAL_ERROR
		kKnowedTaskErrorCode_FileError = 1000,
		kKnowedTaskErrorCode_NoSpace = 1001,
		kKnowedTaskErrorCode_MissComponent = 1002,
		kKnowedTaskErrorCode_ContainerError = 1003,
		kKnowedTaskErrorCode_OlderSDK = 1004,

		//INSTALL_FAILED_INVALID_APK
		kKnowedTaskErrorCode_SharedUserIncompatible = 1005,
		kKnowedTaskErrorCode_Dexpot = 1006,

		//INSTALL_FAILED_DUPLICATE_PACKAGE
		kKnowedTaskErrorCode_AlreadyExists = 1007,

		//INSTALL_FAILED_CONFLICTING_PROVIDER
		kKnowedTaskErrorCode_ConflictingProvider = 1008,

		//INSTALL_FAILED_UPDATE_INCOMPATIBLE
		kKnowedTaskErrorCode_InconsistentCertificates = 1009,
		kKnowedTaskErrorCode_MainfestMalformed = 1010,

		//INSTALL_FAILED_INVALID_INSTALL_LOCATION
		kKnowedTaskErrorCode_UnexpectedException = 1011,

		//INSTALL_PARSE_FAILED_NO_CERTIFICATES
		kKnowedTaskErrorCode_NoCertificates = 1012,

		//未知错误38
		kKnowedTaskErrorCode_UpdateIncompatible = 1013,

		//INSTALL_FAILED_INVALID_APK
		kKnowedTaskErrorCode_InstallFailed_InvalidAPK = 2000,

		//INSTALL_FAILED_MEDIA_UNAVAILABLE
		kKnowedTaskErrorCode_InstallFailed_MediaUnavilable = 2001,

		//不支持的传输类型（普通文件传输时）
		kKnowedTaskErrorCode_NotSupportCopy = 3000,
	}

	#endregion
}
