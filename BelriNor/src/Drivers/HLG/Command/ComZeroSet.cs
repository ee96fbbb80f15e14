/*
 * Reads or writes a zero-set flag in holding register 51, choosing the direction by constructor.
 * The flag is exchanged as one register. The simulated path reads and stores it through
 * ComObject.Instance, keyed by serial number.
 */
using System;
using System.Linq;
using Solriro.Drivers;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// ゼロ設定クラス
	/// </summary>
	public class ComZeroSet : CommandBase
	{
		public ComZeroSet() 
		{
			this.StartAddres = 51;
			this.RegisterCount = 1;
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
		}

		public ComZeroSet(bool isZeroSetOn)
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 51;
			this.RegisterCount = 1;
			this.IsZeroSetOn = isZeroSetOn;
		}

		public bool IsZeroSetOn { get; private set; }

		public override bool SetData(byte[] data)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				byte[] buf = new byte[2];
				buf[0] = data[3];
				buf[1] = data[4];
				if (BitConverter.IsLittleEndian)
				{
					Array.Reverse(buf);
				}

				// After the reversal on a little-endian host, buf[0] is the register's low byte,
				// and ToBoolean checks only that byte, e.g. 0x0001 reads true and 0x0100 reads
				// false.
				this.IsZeroSetOn = BitConverter.ToBoolean(buf, 0);
			}
			return true;
		}

		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
			{
				// GetBytes(bool) gives one byte. On little-endian hosts it goes into the
				// register's low byte, with the high byte left 0, so true is sent as 0x0001.
				byte[] value = BitConverter.GetBytes(this.IsZeroSetOn);
				if (BitConverter.IsLittleEndian)
				{
					data[ParameterIndex + 1] = value[0];
				}
				else
				{
					data[ParameterIndex] = value[0];
				}
			}
			return data;
		}

		public override void DummyResponse(string serialNo)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				this.IsZeroSetOn = ComObject.Instance.GetHLG2ZeroSet(serialNo);
			}
			else
			{
				ComObject.Instance.SetHLG2ZeroSet(serialNo, this.IsZeroSetOn);
			}
		}
	}
}
