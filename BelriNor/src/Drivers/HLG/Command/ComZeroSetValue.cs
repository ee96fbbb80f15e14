/*
 * Reads a 32-bit zero-set value from two holding registers starting at 1778. The command is
 * read-only; the simulated path takes the value from ComObject.Instance, keyed by serial number.
 */
using Solriro.Drivers;
using System;

namespace BelriNor.Drivers.HLG.Command
{
	public class ComZeroSetValue : CommandBase
	{
		public ComZeroSetValue()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 1778;
			this.RegisterCount = 2;
		}

		public int ZeroSetValue { get; private set; }

		public override bool SetData(byte[] data)
		{
			byte[] buf = new byte[4];
			// Bytes are reordered so that the first register is the low word, e.g. registers
			// 0x0001, 0x0002 decode to 0x00020001 (131073).
			if (BitConverter.IsLittleEndian)
			{
				buf[0] = data[4];
				buf[1] = data[3];
				buf[2] = data[6];
				buf[3] = data[5];
			}
			else
			{
				buf[0] = data[3];
				buf[1] = data[4];
				buf[2] = data[5];
				buf[3] = data[6];
			}

			this.ZeroSetValue = BitConverter.ToInt32(buf, 0);
			return true;
		}

		public override byte[] GetData()
		{
			return CreateCommandBuffer();
		}

		public override void DummyResponse(string serialNo)
		{
			ZeroSetValue = ComObject.Instance.GetHLG2ZeroSetValue(serialNo);
		}
	}
}
