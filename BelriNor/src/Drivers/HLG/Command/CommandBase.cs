/*
 * Provides the shared request framing for every HLG command. A subclass sets CodeType, StartAddres
 * and RegisterCount in its constructor. Its GetData then calls CreateCommandBuffer, whose length
 * comes from ParameterSize, and writes its value at ParameterIndex. SetData parses the response,
 * and DummyResponse stands in for the device. CreateModbusTcpHeader also uses ParameterSize for
 * its length field, so it gives the right length only once CodeType and RegisterCount have their
 * final values.
 */
using Solriro.Models;
using System;
using System.Collections.Generic;
using Solriro.Drivers;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// Base command class
	/// </summary>
	public class CommandBase
	{
		/// <summary>
		/// The numeric values are the standard Modbus function codes and are written directly as
		/// byte 1 of each request.
		/// </summary>
		public enum FunctionCodeTypes
		{
			ReadCoilStatus = 0x01,
			ReadInputStatus = 0x02,
			ReadHoldingRegister = 0x03,
			ReadInputRegister = 0x04,
			ForceSingleCoil = 0x05,
			PresetSingleRegister = 0x06,
			ForceMultipleRegisters = 0x10,
		};

		/// <summary>
		/// After DataLengthError = 1, the unnumbered members take 2 through 9 in order.
		/// </summary>
		public enum CommandResultTypes
		{
			OkResponse = 0,
			DataLengthError = 1,
			ErrorResponse,
			DataAddressError,
			DataValueError,
			FunctionCodeError,
			CommandNotPossible,
			CRCError,
			Timeout,
			Exception
		};

		/// <summary>
		/// Result stays Exception until some caller sets it.
		/// </summary>
		public CommandResultTypes Result { get; set; } = CommandResultTypes.Exception;
		public uint CdcTimeout { get; set; } = 3000;

		/// <summary>
		/// The 6-byte Modbus-TCP header holds the transaction id at 0–1, the protocol id at 2–3 and
		/// the length at 4–5. The unit id is not part of it and is the first byte of the command
		/// buffer.
		/// </summary>
		public const int HeaderSize = 6;  // 6 byte
		public const int TransactionIdIndex = 0;
		public const int TransactionIdSize = 2;
		public const int ProtocolIdIndex = 2;
		public const int ProtocolIdSize = 2;
		public const int DataLengthIndex = 4;
		public const int DataLengthSize = 2;

		/// <summary>
		/// These offsets are inside the command buffer, which starts with the unit id and function
		/// code.
		/// </summary>
		public const int UnitIdIndex = 0;
		public const int UnitIdSize = 1;
		public const int FunctionCodeIndex = 1;
		public const int FunctionCodeSize = 1;
		public const int StartRegisterAddressIndex = 2;
		public const int StartRegisterAddressSize = 2;
		public const int RegisterCountIndex = 4;
		public const int RegisterCountSize = 2;

		public const int CoilStatusIndex = 4;
		public const int CoilStatusSize = 2;

		/// <summary>
		/// ByteCountIndex is used only by function 0x10 requests, where CreateCommandBuffer writes
		/// the byte count at offset 6.
		/// </summary>
		public const int ByteCountIndex = 6;
		public const int ByteCountSize = 1;

		/// <summary>
		/// In a read response, offset 2 is the byte count, which is why subclasses read register
		/// data from offset 3.
		/// </summary>
		public const int ResponseLengthIndex = 2;
		public const int ResponseExceptionIndex = 2;
		public const int CRCSize = 2;

		public const int DefaultTimeoutMSec = 3000;

		public CommandBase()
		{
			/* Do nothing. */
		}

		public FunctionCodeTypes CodeType { get; set; }
		/// <summary>
		/// Marks where a subclass writes its value: 4 for single-register writes, after the unit
		/// id, code and address, and 7 for multi-register writes, after the count and byte count.
		/// Reads get 0 and write nothing there.
		/// </summary>
		public int ParameterIndex
		{
			get
			{
				switch (this.CodeType)
				{
					case FunctionCodeTypes.PresetSingleRegister:
						return 4;

					case FunctionCodeTypes.ForceMultipleRegisters:
						return 7;
				}
				return 0;
			}
		}

		/// <summary>
		/// Reads and single writes need 6 bytes: unit id, code and two 2-byte fields. Function 0x10
		/// adds a byte count and 2 bytes per register, e.g. 64 registers give 4 + 2 + 1 + 128 =
		/// 135. Unlisted codes give 0.
		/// </summary>
		public int ParameterSize
		{
			get
			{
				int size = 4;
				switch (this.CodeType)
				{
					case FunctionCodeTypes.ReadCoilStatus:
					case FunctionCodeTypes.ReadInputStatus:
					case FunctionCodeTypes.ReadHoldingRegister:
					case FunctionCodeTypes.ReadInputRegister:
					case FunctionCodeTypes.PresetSingleRegister:
						return size + 2;

					case FunctionCodeTypes.ForceSingleCoil:
						return size + 2;

					case FunctionCodeTypes.ForceMultipleRegisters:
						return size + 2 + 1 + this.RegisterCount * 2;

				}
				return 0;
			}
		}
		public byte UnitId { get; set; }
		public int StartAddres { get; set; }
		public int RegisterCount { get; set; }
		public bool IsCoilOn { get; set; }

		public virtual byte[] GetData()
		{
			return null;
		}
		public virtual bool SetData(byte[] data)
		{
			return true;
		}

		/// <summary>
		/// The serial-number overload forwards here, so a subclass may override whichever form it
		/// needs.
		/// </summary>
		public virtual void DummyResponse()
		{

		}

		public virtual void DummyResponse(string serialNo)
		{
			DummyResponse();
		}

		/// <summary>
		/// Simulated connection state comes from ComObject.Instance per serial number.
		/// </summary>
		public virtual bool DummyConnection(string serialNo)
		{
			return Solriro.Drivers.ComObject.Instance.GetHLG2Connection(serialNo);
		}

		/// <summary>
		/// モドバスTCPヘッダー生成
		/// </summary>
		/// <returns>ヘッダー</returns>
		public byte[] CreateModbusTcpHeader()
		{
			// Modbus-TCPのヘッダー部作成
			byte[] _header = new byte[HeaderSize];
			// The transaction and protocol ids are always sent as zero.
			_header[0] = 0;
			_header[1] = 0;
			_header[2] = 0;
			_header[3] = 0;

			// The length field is written big-endian, high byte first, and equals ParameterSize,
			// which counts the unit id and everything after it.
			if (BitConverter.IsLittleEndian)
			{
				// データ部長(上位バイト)
				_header[4] = BitConverter.GetBytes((short)ParameterSize)[1];
				// データ部長(下位バイト)
				_header[5] = BitConverter.GetBytes((short)ParameterSize)[0];
			}
			else
			{
				_header[4] = BitConverter.GetBytes((short)ParameterSize)[0];
				_header[5] = BitConverter.GetBytes((short)ParameterSize)[1];
			}

			return _header;

		}

		/// <summary>
		/// 送信パラメーター作成
		/// </summary>
		/// <returns>パラメーター</returns>
		protected byte[] CreateCommandBuffer()
		{
			// Only the header fields for the current code are filled in; the parameter bytes stay
			// zero for the subclass to fill.
			byte[] buffer = new byte[this.ParameterSize];
			buffer[0] = this.UnitId;
			buffer[1] = (byte)this.CodeType;

			switch (this.CodeType)
			{
				case FunctionCodeTypes.ForceSingleCoil:
					if (BitConverter.IsLittleEndian)
					{
						buffer[2] = BitConverter.GetBytes((short)this.StartAddres)[1];
						buffer[3] = BitConverter.GetBytes((short)this.StartAddres)[0];
						// On little-endian hosts, coil on is sent as 0xFF00 and off as 0x0000.
						if (this.IsCoilOn)
						{
							buffer[4] = 0xFF;
							buffer[5] = 0x00;
						}
						else
						{
							buffer[4] = 0x00;
							buffer[5] = 0x00;
						}
					}
					else
					{
						buffer[2] = BitConverter.GetBytes((short)this.StartAddres)[0];
						buffer[3] = BitConverter.GetBytes((short)this.StartAddres)[1];
						if (this.IsCoilOn)
						{
							buffer[4] = 0x00;
							buffer[5] = 0xFF;
						}
						else
						{
							buffer[4] = 0x00;
							buffer[5] = 0x00;
						}
					}
					break;

				case FunctionCodeTypes.PresetSingleRegister:
					if (BitConverter.IsLittleEndian)
					{
						buffer[2] = BitConverter.GetBytes((short)this.StartAddres)[1];
						buffer[3] = BitConverter.GetBytes((short)this.StartAddres)[0];
					}
					else
					{
						buffer[2] = BitConverter.GetBytes((short)this.StartAddres)[0];
						buffer[3] = BitConverter.GetBytes((short)this.StartAddres)[1];
					}
					break;

				case FunctionCodeTypes.ReadCoilStatus:
				case FunctionCodeTypes.ReadInputStatus:
				case FunctionCodeTypes.ReadHoldingRegister:
				case FunctionCodeTypes.ReadInputRegister:
				case FunctionCodeTypes.ForceMultipleRegisters:
					if (BitConverter.IsLittleEndian)
					{
						buffer[2] = BitConverter.GetBytes((short)this.StartAddres)[1];
						buffer[3] = BitConverter.GetBytes((short)this.StartAddres)[0];
						buffer[4] = BitConverter.GetBytes((short)this.RegisterCount)[1];
						buffer[5] = BitConverter.GetBytes((short)this.RegisterCount)[0];
					}
					else
					{
						buffer[2] = BitConverter.GetBytes((short)this.StartAddres)[0];
						buffer[3] = BitConverter.GetBytes((short)this.StartAddres)[1];
						buffer[4] = BitConverter.GetBytes((short)this.RegisterCount)[0];
						buffer[5] = BitConverter.GetBytes((short)this.RegisterCount)[1];
					}

					// The byte count is truncated to a byte: 64 registers give 128.
					if (this.CodeType == FunctionCodeTypes.ForceMultipleRegisters)
					{
						buffer[6] = (byte)(this.RegisterCount * 2);
					}

					break;
			}
			return buffer;
		}

		/// <summary>
		/// ユニークなランダム値を取得
		/// </summary>
		/// <param name="min">最小値</param>
		/// <param name="max">最大値</param>
		/// <param name="length">配列の長さ</param>
		/// <returns>ユニークなランダム値</returns>
		protected IEnumerable<int> UniqueRandomArray(int min, int max, int length)
		{
			// Fills an array with every integer from min to max inclusive, e.g. 3..7 gives five
			// entries.
			var ary = new int[max - min + 1];

			for (int i = min, j = 0; i <= max; i++, j++)
			{
				ary[j] = i;
			}

			// A new Random is created on each call.
			var rand = new Random();
			// Partial Fisher–Yates: each step swaps a random element from the untouched tail into
			// position i, so the first length entries are distinct. length must not exceed max −
			// min + 1, or the indexing throws.
			for (int i = 0; i < length; i++)
			{
				var next = rand.Next(i, ary.Length);
				Swap(ref ary[i], ref ary[next]);
			}

			// Take is lazy, but the array is already shuffled, so enumerating it later yields the
			// same picks.
			return ary.Take(length);
		}

		/// <summary>
		/// 値交換
		/// </summary>
		/// <param name="m">m</param>
		/// <param name="n">n</param>
		private void Swap(ref int m, ref int n)
		{
			var temp = m;
			m = n;
			n = temp;
		}
	}
}
