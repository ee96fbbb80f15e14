/*
 * Builds a write-only request that puts the value 1 into holding register 53 with function 0x06;
 * any response is accepted.
 */
using System;

namespace BelriNor.Drivers.HLG.Command
{
	public class ComSave : CommandBase
	{
		public ComSave()
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 53;
		}

		public override bool SetData(byte[] data)
		{
			return true;
		}

		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			// GetBytes(1) returns four bytes for an int, but only the low two are used, so 0x00,
			// 0x01 is sent.
			byte[] value = BitConverter.GetBytes(1);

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
			return data;
		}
	}
}
