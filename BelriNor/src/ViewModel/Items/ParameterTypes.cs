using BelriNor.Utilities.Attributes;


namespace BelriNor.ViewModel.Items
{
	/// <summary>
	/// パラメータタイプ
	/// </summary>
	public enum ParameterTypes
	{
		/// <summary>
		/// センス調整
		/// </summary>
		[EnumDisplayName("ControllerCopiableSenseAdjustment")]
		SenseAdjustment = 0,

		/// <summary>
		/// 動作モード
		/// </summary>
		[EnumDisplayName("ControllerCopiableOpMode")]
		OpMode = 1,

		/// <summary>
		/// 方向性
		/// </summary>
		[EnumDisplayName("ControllerCopiableDirect")]
		Direct = 2,

		/// <summary>
		/// 計測値逆表示
		/// </summary>
		[EnumDisplayName("ControllerParameterMeasuredValueReverse")]
		MeasuredValueReverse = 3,

		/// <summary>
		/// ユーザエッジ設定
		/// </summary>
		[EnumDisplayName("ControllerCopiableUserEdge")]
		UserEdge = 4,

		/// <summary>
		/// 計測周期
		/// </summary>
		[EnumDisplayName("ControllerCopiableMeasureCycle")]
		MeasureCycle = 5,

		/// <summary>
		/// 速度
		/// </summary>
		[EnumDisplayName("ControllerCopiableSpeed")]
		Speed = 6,

		/// <summary>
		/// PR-Val
		/// </summary>
		[EnumDisplayName("ControllerCopiablePrVal")]
		PrVal = 7,

		/// <summary>
		/// PR-ObJ
		/// </summary>
		[EnumDisplayName("ControllerCopiablePrObj")]
		PrObj = 8,

		/// <summary>
		/// 演算方式
		/// </summary>
		[EnumDisplayName("ControllerCopiablOperationalMethod")]
		OperationalMethod = 9,

		/// <summary>
		/// タブ打ち切り
		/// </summary>
		[EnumDisplayName("ControllerTabCancel")]
		TabCancel = 10,

		/// <summary>
		/// ホールド
		/// </summary>
		[EnumDisplayName("ControllerCopiableHold")]
		Hold = 11,

		/// <summary>
		/// ワーク挿入方向
		/// </summary>
		[EnumDisplayName("ControllerCopiableWorkInsertDirection")]
		WorkInsertDirection = 12,

		/// <summary>
		/// Hiセット
		/// </summary>
		[EnumDisplayName("ControllerCopiableHiSet")]
		HiSet = 13,

		/// <summary>
		/// Loセット
		/// </summary>
		[EnumDisplayName("ControllerCopiableLoSet")]
		LoSet = 14,

		/// <summary>
		/// ティーチング
		/// </summary>
		[EnumDisplayName("ControllerCopiableTeach")]
		Teach = 15,

		/// <summary>
		/// 判定幅
		/// </summary>
		[EnumDisplayName("ControllerCopiableTol")]
		Tol = 16,

		/// <summary>
		/// ヒステリシス
		/// </summary>
		[EnumDisplayName("ControllerCopiableHyster")]
		Hyster = 17,

		/// <summary>
		/// ［拡張入出力設定］
		/// 端子7,8の拡張入力の設定
		/// </summary>
		[EnumDisplayName("ControllerCopiableExtIn")]
		ExtIn = 18,

		/// <summary>
		/// バッチ入力設定
		/// </summary>
		[EnumDisplayName("ControllerCopiableBatchInput")]
		BatchInput = 19,

		/// <summary>
		/// ［拡張入出力設定］
		/// 端子9～11の拡張出力
		/// </summary>
		[EnumDisplayName("ControllerCopiableExtOut")]
		ExtOut = 20,

		/// <summary>
		/// 出力
		/// </summary>
		[EnumDisplayName("ControllerCopiableOutput")]
		Output = 21,

		/// <summary>
		/// ［拡張入出力設定］
		///  E_出力
		/// </summary>
		[EnumDisplayName("ControllerCopiableEOutput")]
		EOutput = 22,

		/// <summary>
		/// 出力遅延
		/// </summary>
		[EnumDisplayName("ControllerCopiableOutDly")]
		OutDly = 23,

		/// <summary>
		/// 出力判定
		/// </summary>
		[EnumDisplayName("ControllerCopiableOutJudge")]
		OutJudge = 24,

		/// <summary>
		/// ［アナログ出力設定］
		/// アナログ出力の出力項目
		/// </summary>
		[EnumDisplayName("ControllerCopiableAoSel")]
		AoSel = 25,

		/// <summary>
		/// ［アナログ出力設定］
		/// アナログ出力の内容
		/// </summary>
		[EnumDisplayName("ControllerCopiableAoScale")]
		AoScale = 26,

		/// <summary>
		/// アラーム遅延回数
		/// </summary>
		[EnumDisplayName("ControllerCopiableAlarmDeferredTimes")]
		AlarmDeferredTimes = 27,

		/// <summary>
		/// アラーム
		/// </summary>
		[EnumDisplayName("ControllerCopiableAlarm")]
		Alarm = 28,

		/// <summary>
		/// 汚れチェック
		/// </summary>
		[EnumDisplayName("ControllerCopiableDirtCheck")]
		DirtCheck = 29,

		/// <summary>
		/// 連結台数チェック
		/// </summary>
		[EnumDisplayName("ControllerCopiableConnectionCountCheck")]
		ConnectionCountCheck = 30,

		/// <summary>
		/// 挿入逆転チェック
		/// </summary>
		[EnumDisplayName("ControllerParameterReverseInsertionCheck")]
		ReverseInsertionCheck = 31,

		/// <summary>
		/// バンク設定
		/// </summary>
		[EnumDisplayName("ControllerCopiableBankSetting")]
		BankSetting = 32,

		/// <summary>
		/// ホールド手動解除
		/// </summary>
		[EnumDisplayName("ControllerCopiablePrSave")]
		PrSave = 33,

		/// <summary>
		/// サークル設定
		/// </summary>
		[EnumDisplayName("ControllerCopiableBwSave")]
		BwSave = 34,

		/// <summary>
		/// 光干渉防止
		/// </summary>
		[EnumDisplayName("ControllerCopiableInterferenceProtect")]
		InterferenceProtect = 35,

		/// <summary>
		/// デジット
		/// </summary>
		[EnumDisplayName("ControllerCopiableDigit")]
		Digit = 36,

		/// <summary>
		/// ECOモード
		/// </summary>
		[EnumDisplayName("ControllerCopiableEco")]
		Eco = 37,

		/// <summary>
		/// オートキーロック
		/// </summary>
		[EnumDisplayName("ControllerCopiableAutoKeyLock")]
		AutoKeyLock = 38,

		/// <summary>
		/// 計測処理時間
		/// </summary>
		[EnumDisplayName("ControllerCopiableMotorCycle")]
		MotorCycle = 39,

		/// <summary>
		/// 光量閾値
		/// </summary>
		[EnumDisplayName("ControllerCopiableThreshold")]
		Threshold = 40,

		/// <summary>
		/// 光量デジタル出力種類
		/// </summary>
		[EnumDisplayName("ControllerCopiableDOType")]
		DOType = 41,

		/// <summary>
		/// 光量デジタル出力種類
		/// </summary>
		[EnumDisplayName("ControllerCopiableDEOType")]
		DEOType = 42,

		/// <summary>
		/// ゾーンモード
		/// </summary>
		[EnumDisplayName("ControllerCopiableZone")]
		Zone = 43,

		/// <summary>
		/// 光量
		/// </summary>
		[EnumDisplayName("ControllerCopiableAGV")]
		AGV = 44,

		/// <summary>
		/// スパン
		/// </summary>
		[EnumDisplayName("ControllerCopiableSpan")]
		Span = 45,

		/// <summary>
		/// 表示反転
		/// </summary>
		[EnumDisplayName("ControllerCopiableDisplayReverse")]
		DisplayReverse = 46,


		/// <summary>
		/// アラームデジタル出力種類連携元
		/// </summary>
		[EnumDisplayName("ControllerCopiableAlarmDigitalOutputType")]
		AlarmDigitalOutputType = 47,

		/// <summary>
		/// キーロック
		/// </summary>
		[EnumDisplayName("ControllerCopiableKeyLock")]
		KeyLock = 48,

		/// <summary>
		/// 言語設定
		/// </summary>
		[EnumDisplayName("ControllerCopiableLanguageSetting")]
		LanguageSetting = 49,

		/// <summary>
		/// 仕上げ値
		/// </summary>
		[EnumDisplayName("ControllerCopiableRevisionValue")]
		RevisionValue = 50,

		/// <summary>
		/// ホールドモード
		/// </summary>
		[EnumDisplayName("ControllerCopiableHoldMode")]
		HoldMode = 51,

		/// <summary>
		/// G2Hiセット
		/// </summary>
		[EnumDisplayName("ControllerCopiableG2HiSet")]
		G2HiSet = 52,

		/// <summary>
		/// G2Loセット
		/// </summary>
		[EnumDisplayName("ControllerCopiableG2LoSet")]
		G2LoSet = 53,

		/// <summary>
		/// G2速度
		/// </summary>
		[EnumDisplayName("ControllerCopiableG2Speed")]
		G2Speed = 54,

		/// <summary>
		/// G2デジット
		/// </summary>
		[EnumDisplayName("ControllerCopiableG2Digit")]
		G2Digit = 55,

		/// <summary>
		/// G2ECOモード
		/// </summary>
		[EnumDisplayName("ControllerCopiableG2Eco")]
		G2Eco = 56,

		/// <summary>
		/// G2ヒステリシス
		/// </summary>
		[EnumDisplayName("ControllerCopiableG2Hyster")]
		G2Hyster = 57,

		/// <summary>
		/// G2計測処理周期
		/// </summary>
		[EnumDisplayName("ControllerCopiableG2MeasureCycle")]
		G2MeasureCycle = 58,
	}
}
