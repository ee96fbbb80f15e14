/*
 * Reads or writes a luminance mode held in holding register 181, choosing the direction by
 * constructor. The mode travels as the enum's numeric value in one big-endian register. The
 * simulated device keeps the mode per serial number in a static dictionary shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	///有機EL消光光量設定・取得クラス
	/// </summary>
	public class ComOrganicElExtinctionluminance : CommandBase
	{
		public ComOrganicElExtinctionluminance()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 181;
			this.RegisterCount = 1;
		}

		public ComOrganicElExtinctionluminance(LuminanceModes mode)
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 181;
			this.RegisterCount = 1;
			this.Mode = mode;
		}

		public LuminanceModes Mode { get; private set; }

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

				// The full 16-bit value is cast to the enum without checking, so a number with no
				// named member is kept as is.
				this.Mode = (LuminanceModes)BitConverter.ToUInt16(buf, 0);
			}
			return true;
		}

		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
			{
				// The mode is narrowed to ushort and written high byte first on little-endian
				// hosts.
				byte[] value = BitConverter.GetBytes((ushort)this.Mode);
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
		/// Holds the simulated mode per serial number; it starts empty.
		/// </summary>
		static Dictionary<string, LuminanceModes> mockOrganicElExtinctionluminance = new Dictionary<string, LuminanceModes>();

		public override void DummyResponse(string serialNo)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				if (!mockOrganicElExtinctionluminance.ContainsKey(serialNo))
				{
					// An unwritten serial number reads back as Mid, and that default is stored.
					mockOrganicElExtinctionluminance.Add(serialNo, LuminanceModes.Mid);
				}

				this.Mode = mockOrganicElExtinctionluminance[serialNo];
			}
			else
			{
				// A write adds or replaces the serial number's entry.
				if (!mockOrganicElExtinctionluminance.ContainsKey(serialNo))
				{
					mockOrganicElExtinctionluminance.Add(serialNo, Mode);
				}
				else
				{
					mockOrganicElExtinctionluminance[serialNo] = Mode;
				}
			}
		}
	}
}
