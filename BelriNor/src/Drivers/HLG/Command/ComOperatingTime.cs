/*
 * Reads the accumulated operating time, a 32-bit value spread over two holding registers starting
 * at 1856. The command is read-only; GetData returns the bare request. The simulated path
 * overrides the parameterless DummyResponse, which the base class's serial-number overload
 * forwards to.
 */
using System;
using Solriro.Drivers;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// 使用積算時間取得クラス
	/// </summary>
	public class ComOperatingTime : CommandBase
	{
		public ComOperatingTime()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 1856;
			this.RegisterCount = 2;
		}

		/// <summary>
		/// 使用時間
		/// </summary>
		public int OperatingTime { get; private set; }

		/// <summary>
		/// 使用積算時間情報の読み込む
		/// </summary>
		/// <param name="data">データ</param>
		/// <returns>成功の場合、True</returns>
		public override bool SetData(byte[] data)
		{
			byte[] buf = new byte[4];
			// The first register (data[3..4]) is treated as the low word, so the words are swapped
			// before the host-order reversal, e.g. registers 0x0001, 0x0002 give 0x00020001.
			buf[0] = data[5];
			buf[1] = data[6];
			buf[2] = data[3];
			buf[3] = data[4];
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(buf);
			}
			this.OperatingTime = BitConverter.ToInt32(buf, 0);
			return true;
		}

		/// <summary>
		/// 使用積算時間を取る
		/// </summary>
		/// <returns>送信データ配列</returns>
		public override byte[] GetData()
		{
			return CreateCommandBuffer();
		}

		/// <summary>
		/// 使用積算時間の疑似機器通信
		/// </summary>
		public override void DummyResponse()
		{
			// The value comes from ComObject.Instance with no serial number, so every device gets
			// the same simulated time.
			this.OperatingTime = ComObject.Instance.GetHLG2OperationTime();
		}
	}
}
