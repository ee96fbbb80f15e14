/*
 * Reads or writes the off-delay type in holding register 121, with the read or write direction
 * chosen by constructor as in the other single-register commands. The simulated device keeps its
 * value in a static dictionary in this class rather than in ComObject.Instance, so the value is
 * shared by every instance in the process and lasts only while the process runs.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// オフディレイ種類設定・取得クラス
	/// </summary>
	public class ComDelayTimerType : CommandBase
	{
        #region Constructor

        public ComDelayTimerType()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 121;
			this.RegisterCount = 1;
		}

		public ComDelayTimerType(HLG2DelayTimerTypes offDelay)
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 121;
			this.RegisterCount = 1;
			this.DelayTimerType = offDelay;
		}
        #endregion

        /// <summary>
        /// オフディレイ種類
        /// </summary>
        public HLG2DelayTimerTypes DelayTimerType { get; private set; }

		/// <summary>
		/// オフディレイ種類情報を読み込む
		/// </summary>
		/// <param name="data">取得したデータ</param>
		/// <returns>成功の場合、True</returns>
		public override bool SetData(byte[] data)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				byte[] buf = new byte[2];
				// The byte swap is done by choosing the source indices: on little-endian hosts the
				// low byte data[4] goes into buf[0], so ToInt16 decodes the big-endian register
				// correctly.
				if (BitConverter.IsLittleEndian)
				{
					buf[0] = data[4];
					buf[1] = data[3];
				}
				else
				{
					buf[0] = data[3];
					buf[1] = data[4];
				}

				// The cast through byte keeps only the low 8 bits before the enum conversion.
				this.DelayTimerType = (HLG2DelayTimerTypes)(byte)BitConverter.ToInt16(buf, 0);
			}
			return true;
		}

		/// <summary>
		/// オフディレイ種類情報を書き込む
		/// </summary>
		/// <returns>送信データ配列</returns>
		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
			{
				// The enum is narrowed to a byte first, so any value above 255 loses its high bits
				// before being placed big-endian at ParameterIndex.
				byte[] value = BitConverter.GetBytes((short)(byte)this.DelayTimerType);
				if (BitConverter.IsLittleEndian)
				{
					data[ParameterIndex] = value[1];
					data[ParameterIndex + 1] = value[0];
				}
				else
				{
					data[ParameterIndex] = value[0];
					data[ParameterIndex + 1] = value[1];
				}
			}
			return data;
		}

		/// <summary>
		/// Holds the simulated register per serial number. It starts empty and is shared across all
		/// instances.
		/// </summary>
		static Dictionary<string, HLG2DelayTimerTypes> mockOffDelay = new Dictionary<string, HLG2DelayTimerTypes>();

		/// <summary>
		/// オフディレイ種類情報の疑似機器通信
		/// </summary>
		/// <param name="serialNo">機器シリアルNo</param>
		public override void DummyResponse(string serialNo)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				if (!mockOffDelay.ContainsKey(serialNo))
				{
					// A serial number that has never been written reads back as enum value 0, and
					// that value is stored from then on.
					mockOffDelay.Add(serialNo, (HLG2DelayTimerTypes)0);
				}

				// 応答データの格納
				this.DelayTimerType = mockOffDelay[serialNo];
			}
			else
			{
				// A write adds or overwrites the serial number's entry, so the last write wins.
				if (!mockOffDelay.ContainsKey(serialNo))
				{
					mockOffDelay.Add(serialNo, this.DelayTimerType);
				}
				else
				{
					mockOffDelay[serialNo] = this.DelayTimerType;
				}
			}
		}
	}
}
