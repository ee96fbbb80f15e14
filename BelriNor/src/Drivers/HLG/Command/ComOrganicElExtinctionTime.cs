/*
 * Reads or writes an unsigned 16-bit time in holding register 180, choosing the direction by
 * constructor. Values are exchanged big-endian at bytes 3–4 of the response and at ParameterIndex
 * of a write. The simulated device keeps the time per serial number in a static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
	public class ComOrganicElExtinctionTime : CommandBase
	{
		public ComOrganicElExtinctionTime()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 180;
			this.RegisterCount = 1;
		}

		public ComOrganicElExtinctionTime(ushort time)
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 180;
			this.RegisterCount = 1;
			this.Time = time;
		}

		public ushort Time { get; private set; }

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
				// Decoding as unsigned keeps the full 0–65535 range with no sign.
				this.Time = BitConverter.ToUInt16(buf, 0);
			}
			return true;
		}

		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
			{
				// Host-order bytes are swapped into big-endian on little-endian hosts, e.g. 300 is
				// sent as 0x01, 0x2C.
				byte[] value = BitConverter.GetBytes(this.Time);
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
		/// Holds the simulated time per serial number, shared across all instances.
		/// </summary>
		static Dictionary<string, ushort> mockOrganicElExtinctionTime = new Dictionary<string, ushort>();

		public override void DummyResponse(string serialNo)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				if (!mockOrganicElExtinctionTime.ContainsKey(serialNo))
				{
					// An unwritten serial number starts at 30, and that value is stored for later
					// reads.
					mockOrganicElExtinctionTime.Add(serialNo, 30);
				}

				// 応答データの格納
				this.Time = mockOrganicElExtinctionTime[serialNo];
			}
			else
			{
				if (!mockOrganicElExtinctionTime.ContainsKey(serialNo))
				{
					mockOrganicElExtinctionTime.Add(serialNo, this.Time);
				}
				else
				{
					mockOrganicElExtinctionTime[serialNo] = this.Time;
				}
			}
		}
	}
}
