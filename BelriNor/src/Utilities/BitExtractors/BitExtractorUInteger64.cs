namespace BelriNor.Utilities.BitExtractors
{
	using System;

	/// <summary>
	/// 8byte UInteger値を処理します
	/// </summary>
	public class BitExtractorUInteger64 : BitExtractorBase
	{
		/// <summary> 最小BitLength </summary>
		private const int ValidMinBitLength = 33;

		/// <summary> 最大BitLength </summary>
		private const int ValidMaxBitLength = 64;

		/// <summary> 最小値 </summary>
		private ulong minValue;

		/// <summary> 最大値 </summary>
		private ulong maxValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="BitExtractorUInteger64"/> class.
		/// </summary>
		/// <param name="bitLength">処理ビット数</param>
		/// <param name="bitOffset">処理対象データ開始ビット位置</param>
		/// <param name="defaultData">処理対象初期値. byte[]で入力してください.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public BitExtractorUInteger64(int bitLength, int bitOffset, byte[] defaultData = null)
			: base(bitLength, bitOffset, defaultData)
		{
			// Only 33 to 64 bits are taken here; 32 bits or fewer belong to the smaller
			// extractors.
			if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
			{
				throw new ArgumentException(string.Format("For UInteger64 type, specify {0}~{1} for BitLength. BitLength was {2}", ValidMinBitLength, ValidMaxBitLength, bitLength));
			}

			// Here too InitBytes is the inverted field mask, with the field bits cleared and the
			// rest set, so the write keeps the surrounding bits.
			this.InitBytes = BitConverter.GetBytes((ulong)~(this.Mask << this.BitShift));
			this.minValue = this.CalcMinValue(bitLength);
			this.maxValue = this.CalcMaxValue(bitLength);
		}

		/// <summary>
		/// 指定値を処理対象に抽出したOKパターンデータ値をセットする
		/// </summary>
		/// <param name="value">抽出後データ(for 1bit flag)</param>
		public override void SetValue(object value)
		{
			// Whole-number double or decimal values are let through; any fractional part throws.
			if ((value is double && ((double)value % 1) != 0) || (value is decimal && ((decimal)value % 1) != 0))
			{
				throw new ArgumentException("Decimal values are not allowed");
			}

			if (value is byte || value is ushort || value is uint || value is ulong || value is sbyte || value is short || value is int || value is long || value is double || value is decimal)
			{
				this.SetValue(Convert.ToUInt64(value));
				return;
			}
			else if (value is string)
			{
				this.SetValue(ulong.Parse((string)value));
				return;
			}

			throw new ArgumentException("Not supported " + value.GetType().Name);
		}

		/// <summary>
		/// 指定値を変換処理します
		/// </summary>
		/// <returns>変換後値</returns>
		protected override object Extract()
		{
			// Get data, copy
			byte[] data = (byte[])this.Data.Clone();

			// _En: Calculate the number of elements to copy. If length of bytes exceeds Data value, extend it to 8. (Exceeding value will be 0, except for invalid access.）
			// _Jp: コピーする要素数を計算します。もしバイト長がDataにある値を超過した場合, 8まで拡張してください. （無効なアクセスを除き, 超過値は0となります.）
			int lenToCopy = data.Length - this.ByteOffset;
			// Eight bytes at minimum, so bytes beyond the end of Data read as zero.
			byte[] processed = lenToCopy > 8 ? new byte[lenToCopy] : new byte[8];

			// Copy to local array
			Buffer.BlockCopy(data, this.ByteOffset, processed, 0, lenToCopy);

			// Extract based on byte order
			ulong processedValue = BitConverter.ToUInt64(processed, 0);

			// Shift to 0 and extract only the appropriate digit location.
			ulong value = (processedValue >> this.BitShift) & (ulong)this.Mask;

			// Value confirmed
			return (ulong)value;
		}

		/// <summary>
		/// 指定値を処理対象に抽出したOKパターンデータ値をセットする
		/// </summary>
		/// <param name="value">抽出後データ(for 1bit flag)</param>
		private void SetValue(ulong value)
		{
			if (value < this.minValue || this.maxValue < value)
			{
				throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", this.minValue, this.maxValue));
			}

			// The value is masked before shifting, so only the field bits reach the data bytes.
			byte[] valueBytes = BitConverter.GetBytes((value & (ulong)this.Mask) << this.BitShift);

			// Walks all eight little-endian bytes but skips those past the end of Data.
			for (int i = 7; i >= 0; i--)
			{
				int currentIndex = this.ByteOffset + i;
				if (currentIndex < this.Data.Length)
				{
					// 上書きデータのビットをクリアしておく
					this.Data[currentIndex] &= this.InitBytes[i];

					// 上書きデータを書き込む
					this.Data[currentIndex] |= valueBytes[i];
				}
			}
		}

		/// <summary>
		/// 最小値の計算
		/// </summary>
		/// <param name="bitLength">Ex: hoge(1-3)のとき、3</param>
		/// <returns>Ex: hoge(1-3)のとき、0</returns>
		private ulong CalcMinValue(int bitLength)
		{
			return 0;
		}

		/// <summary>
		/// 最大値の計算
		/// </summary>
		/// <param name="bitLength">Ex: hoge(5-20)のとき、16</param>
		/// <returns>Ex: hoge(5-20)のとき、65535</returns>
		private ulong CalcMaxValue(int bitLength)
		{
			// For 33 bits this gives 8589934591; for 64 bits it gives ulong.MaxValue.
			ulong ret = 1;
			for (int i = 1; i < bitLength; i++)
			{
				ret <<= 1;
				ret |= 1;
			}

			return ret;
		}
	}
}
