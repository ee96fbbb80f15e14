/*
 * Reads or writes a text label stored in 64 holding registers starting at address 600. A write
 * uses function 0x10 and places a frame at ParameterIndex 7: a length byte, a character-code byte,
 * then the UTF-8 text. A read takes that same frame back from the response and decodes the text
 * with the encoding that ConetCommandConverter maps the stored code to. The simulated path keeps
 * the label and the frame length per serial number in two static dictionaries.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers.Solriro;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// ラベル設定・取得クラス
	/// </summary>
	public class ComLabel : CommandBase
	{
		public ComLabel()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 600;
			this.RegisterCount = 64;
		}

		public ComLabel(string label)
		{
			this.CodeType = FunctionCodeTypes.ForceMultipleRegisters;
			this.StartAddres = 600;
			this.RegisterCount = 64;
			this.Label = label;
		}

		public string Label
		{
			get;
			set;
		}

		public int ValidDataLength
		{
			get;
			set;
		}

		public int LabelByteSize
		{
			get
			{
				// 124バイトの場合、一部機器でエラーが発生するため負荷軽減のため123の値を取る
				return 123;
			}
		}

		public override bool SetData(byte[] data)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				// data[3] is the first stored byte, the length the write side put in buf[0], which
				// counts the text bytes plus one for the code byte. A value of 0 means no label.
				this.ValidDataLength = data[3];
				if(this.ValidDataLength == 0)
				{
					this.Label = string.Empty;
					return true;
				}
				// 応答データからラベル情報のみを抜き出す
				byte[] buf = new byte[this.ValidDataLength];
				for (int i = 0; i < buf.Length; i++)
				{
					// Copying starts at data[4], so buf[0] is the character-code byte and the text
					// follows, e.g. a stored length of 4 for "abc" gives buf = code, 'a', 'b',
					// 'c'.
					buf[i] = data[2 + i + 2];
				}

				// ラベル情報の文字コードを取得
				this.Label = ConetCommandConverter.GetEncoding((Solriro.Types.ConetEnums.CharacterCodes)buf[0]).GetString(buf, 1, (this.ValidDataLength - 1));
			}
			return true;
		}

		public override byte[] GetData()
		{
			byte[] data = CreateCommandBuffer();
			if (this.CodeType == FunctionCodeTypes.ForceMultipleRegisters)
			{
				// The label is always sent as UTF-8 and tagged with code 2. A null Label makes
				// Encoding.GetBytes throw ArgumentNullException.
				byte[] str = System.Text.Encoding.UTF8.GetBytes(this.Label);
				byte[] buf = new byte[str.Length + 2];
				buf[0] = (byte)(str.Length + 1);    // 文字列長
				buf[1] = 2;                         // 文字コードUTF-8
				System.Buffer.BlockCopy(str, 0, buf, 2, str.Length);
				// The command buffer is 135 bytes (4 + 2 + 1 + 64 × 2), and the frame starts at
				// index 7. Text longer than 126 UTF-8 bytes therefore runs past the end and throws
				// IndexOutOfRangeException.
				for (int i = 0; i < buf.Length; i++)
				{
					data[ParameterIndex + i] = buf[i];
				}
			}
			return data;
		}


		/// <summary>
		/// These dictionaries are static, so all instances share them, keyed by serial number.
		/// </summary>
		static Dictionary<string, string> mockLabel = new Dictionary<string, string>();
		static Dictionary<string, int> mockValidDataLength = new Dictionary<string, int>();

		public override void DummyResponse(string serialNo)
		{
			if (this.CodeType == FunctionCodeTypes.ReadHoldingRegister)
			{
				// An unwritten serial number reads back as an empty label with length 0.
				if (!mockLabel.ContainsKey(serialNo))
				{
					mockLabel.Add(serialNo, String.Empty);
                }

				if (!mockValidDataLength.ContainsKey(serialNo))
				{
					mockValidDataLength.Add(serialNo, 0);
				}

				this.Label = mockLabel[serialNo];
				this.ValidDataLength = mockValidDataLength[serialNo];
			}
			else
			{
				if (!mockLabel.ContainsKey(serialNo))
				{
					mockLabel.Add(serialNo, this.Label);
				}
				else
				{
					mockLabel[serialNo] = this.Label;
				}

				byte[] labelBytes = System.Text.Encoding.UTF8.GetBytes(this.Label);
				// The stored length mirrors the write frame's length byte, e.g. "abc" stores 3 + 1
				// = 4.
				int labelByteFrameLength = labelBytes.Length + 1;

				if (!mockValidDataLength.ContainsKey(serialNo))
				{
					mockValidDataLength.Add(serialNo, labelByteFrameLength);
				}
				else
				{
					mockValidDataLength[serialNo] = labelByteFrameLength;
				}
			}
		}

	}
}
