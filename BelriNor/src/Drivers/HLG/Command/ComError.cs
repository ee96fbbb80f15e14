/*
 * Reads holding register 14, where one decimal number packs both an error code and a branch number
 * as code × 100 + branch. The command is read-only: it has only the read constructor, and GetData
 * returns the bare request. SetData splits the response value with the two extraction helpers. The
 * simulated path takes its value from ComObject.Instance.
 */
using System;
using System.Collections.Generic;
using Solriro.Drivers;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
	/// <summary>
	/// エラー情報取得クラス
	/// </summary>
	public class ComError : CommandBase
	{
		public ComError()
		{
			this.CodeType = FunctionCodeTypes.ReadHoldingRegister;
			this.StartAddres = 14;
			this.RegisterCount = 1;
		}

		/// <summary>
		/// エラーコード
		/// </summary>
		public int ErrorCode { get; private set; }

		/// <summary>
		/// 枝番号
		/// </summary>
		public int BranchCode { get; private set; }

		/// <summary>
		/// エラー情報の読み込む
		/// </summary>
		/// <param name="data">データ</param>
		/// <returns>成功の場合、True</returns>
		public override bool SetData(byte[] data)
		{
			byte[] buf = new byte[2];
			buf[0] = data[3];
			buf[1] = data[4];
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(buf);
			}
			// The register is decoded as signed 16-bit and then split, e.g. 1203 gives ErrorCode
			// 12 and BranchCode 3.
			var errorCodeAndBranchNo = BitConverter.ToInt16(buf, 0);

			this.ErrorCode = ExtractionErrorCode(errorCodeAndBranchNo);
			this.BranchCode = ExtractionBranchCode(errorCodeAndBranchNo);

			return true;
		}
		/// <summary>
		/// エラー情報を取得するコマンド
		/// </summary>
		/// <returns>送信データ配列</returns>
		public override byte[] GetData()
		{
			return CreateCommandBuffer();
		}

        static Dictionary<string, int> mockErrors = new Dictionary<string, int>();

        /// <summary>
        /// エラー情報の疑似機器通信
        /// </summary>
        /// <param name="serialNo">機器シリアルNo</param>
        public override void DummyResponse(string serialNo)
		{
			// The simulated path keeps only the code part of the stored value and fixes the branch
			// at 1, instead of splitting out the remainder.
			int sum = ComObject.Instance.GetHLG2ErrorState(serialNo);

			this.ErrorCode = ExtractionErrorCode(sum);
			this.BranchCode = 1;
		}

		/// <summary>
		/// エラーコードの抜き出し
		/// </summary>
		/// <param name="errorCodeAndBranchNo">エラー+枝番号</param>
		/// <returns>エラーコード</returns>
		private int ExtractionErrorCode(int errorCodeAndBranchNo)
		{
			// Integer division drops the last two decimal digits: 1203 / 100 = 12.
			return errorCodeAndBranchNo / 100;
		}

		/// <summary>
		/// 枝番号の抜き出し
		/// </summary>
		/// <param name="errorCodeAndBranchNo">エラー+枝番号</param>
		/// <returns>枝番号</returns>
		private int ExtractionBranchCode(int errorCodeAndBranchNo)
		{
			// The remainder keeps the last two decimal digits: 1203 % 100 = 3. C# keeps the sign
			// of the dividend for negative input.
			return errorCodeAndBranchNo % 100;
		}
	}
}
