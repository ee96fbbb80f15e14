/*
 * Reads or writes the bank number held in holding register 57. The parameterless constructor
 * builds a read (function 0x03); the constructor taking a number builds a single-register write
 * (0x06). GetData builds the request through CreateCommandBuffer and, for a write, places the
 * value big-endian at ParameterIndex. SetData decodes a read response. DummyResponse skips the
 * wire and reads or stores the value through ComObject.Instance, keyed by serial number.
 */
using System;
using Solriro.Drivers;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// バンクNo設定・取得クラス
	/// </summary>
	public class ComBankNumber : CommandBase
	{
		public ComBankNumber()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 57;
			this.RegisterCount = 1;
		}

		public ComBankNumber(Solriro.Models.BankNumbers number)
		{
			this.CodeType = FunctionCodeTypes.PresetSingleRegister;
			this.StartAddres = 57;
			this.RegisterCount = 1;
			this.BankNumber = number;
		}

		/// <summary>
		/// バンク番号
		/// </summary>
		public Solriro.Models.BankNumbers BankNumber { get; private set; }

		/// <summary>
		/// バンクNo情報を読み込む
		/// </summary>
		/// <param name="data">取得したデータ</param>
		/// <returns>成功の場合、True</returns>
		public override bool SetData(byte[] data)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				byte[] buf = new byte[2];
				// Response bytes 3 and 4 are the register's high and low byte, coming after the
				// unit id, function code and byte count. The pair is reversed on little-endian
				// hosts so that ToInt16 reads it correctly.
				buf[0] = data[3];
				buf[1] = data[4];
				if (BitConverter.IsLittleEndian)
				{
					Array.Reverse(buf);
				}

				// Only the low byte survives the cast through byte before the enum conversion,
				// e.g. a register value of 0x0102 becomes 2.
				this.BankNumber = (Solriro.Models.BankNumbers)(byte)BitConverter.ToInt16(buf, 0);
			}
			// Write responses are not parsed, and this method returns true for either code type.
			return true;
		}

		/// <summary>
		/// バンクNo情報を書き込む
		/// </summary>
		/// <returns>送信データ配列</returns>
		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			if (this.CodeType == FunctionCodeTypes.PresetSingleRegister)
			{
				// GetBytes yields host order, so on a little-endian host value[1] is the high byte
				// and is sent first, e.g. bank 3 goes out as 0x00, 0x03 at bytes 4 and 5.
				byte[] value = BitConverter.GetBytes((short)(int)this.BankNumber);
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
		/// バンクNo情報の疑似機器通信
		/// </summary>
		/// <param name="serialNo">機器シリアルNo</param>
		public override void DummyResponse(string serialNo)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				this.BankNumber = (Solriro.Models.BankNumbers)(byte)ComObject.Instance.GetHLG2BankNumber(serialNo);
			}
			else
			{
				ComObject.Instance.SetHLG2BankNumber(serialNo, (int)this.BankNumber);
			}
		}
	}
}
