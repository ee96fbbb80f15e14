/*
 * Builds a write-only request that puts the chosen initialisation pattern into holding register 61
 * with function 0x06. SetData accepts any response. The simulated path only waits and changes no
 * state.
 */
using System.Threading;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// 工場出荷時システム初期化クラス
	/// </summary>
	public class ComResetSetting : CommandBase
	{
		#region Fields

		/// <summary>
		/// The pattern is fixed at construction and read only by GetData.
		/// </summary>
		private readonly InitParameter pattern;

		#endregion // Fields

		#region Constructors

		public ComResetSetting(InitParameter pattern)
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 61;
			this.pattern = pattern;
		}
		#endregion

		/// <summary>
		/// 工場出荷時システム初期化コマンド
		/// </summary>
		/// <returns>送信データ配列</returns>
		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();

			// The pattern's numeric value is narrowed to ushort and placed big-endian at bytes 4
			// and 5.
			byte[] value = System.BitConverter.GetBytes((ushort)this.pattern);
			if (System.BitConverter.IsLittleEndian)
			{
				data[ParameterIndex] = value[1];
				data[ParameterIndex + 1] = value[0];
			}
			else
			{
				data[ParameterIndex] = value[0];
				data[ParameterIndex + 1] = value[1];
			}

			return data;
		}

		/// <summary>
		/// 工場出荷時システム初期化情報の応答データ処理
		/// </summary>
		/// <param name="data">機器情報</param>
		public override bool SetData(byte[] data)
		{
			return true;
		}

		/// <summary>
		/// 挙動疑似機器通信
		/// </summary>
		/// <param name="serialNo">機器シリアルNo</param>
		public override void DummyResponse(string serialNo)
		{
			// Blocks the calling thread for one second; no simulated state changes.
			Thread.Sleep(1000);
		}
	}
}
