/*
 * Reads or writes the panel display type in holding register 110, choosing the direction by
 * constructor. The type is exchanged as one big-endian register. The simulated path reads and
 * stores the value through ComObject.Instance, keyed by serial number.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// パネル表示設定・取得クラス
	/// </summary>
	public class ComPanelDisplay : CommandBase
	{
		public ComPanelDisplay()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 110;
			this.RegisterCount = 1;
		}

		public ComPanelDisplay(HLGDigitTypes type)
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 110;
			this.RegisterCount = 1;
			this.Type = type;
		}

		public HLGDigitTypes Type { get; private set; }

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
				// The register is read as signed 16-bit and cast straight to the enum, so values
				// above 32767 become negative enum values.
				this.Type = (HLGDigitTypes)BitConverter.ToInt16(buf, 0);
			}
			return true;
		}

		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
			{
				// The enum is narrowed to ushort and written big-endian at bytes 4 and 5.
				byte[] value = BitConverter.GetBytes((ushort)this.Type);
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

		static Dictionary<string, HLGDigitTypes> mockPanelDisplay = new Dictionary<string, HLGDigitTypes>();

		public override void DummyResponse(string serialNo)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				// The simulated value comes from ComObject.Instance, keyed by serial number; the
				// write branch below stores it there too.
				this.Type = (HLGDigitTypes)ComObject.Instance.GetHLG2PanelDisplay(serialNo);
			}
			else
			{
				ComObject.Instance.SetHLG2PanelDisplay(serialNo, (int)this.Type);
			}
		}
	}
}
