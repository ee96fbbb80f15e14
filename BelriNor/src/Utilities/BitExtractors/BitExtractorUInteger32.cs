namespace BelriNor.Utilities.BitExtractors
{
	using System;

	/// <summary>
	/// 4byte UInteger値を処理します
	/// </summary>
	public class BitExtractorUInteger32 : BitExtractorBase
	{
		/// <summary> 最小BitLength </summary>
		private const int ValidMinBitLength = 17;

		/// <summary> 最大BitLength </summary>
		private const int ValidMaxBitLength = 32;

		/// <summary> 最小値 </summary>
		private uint minValue;

		/// <summary> 最大値 </summary>
		private uint maxValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="BitExtractorUInteger32"/> class.
		/// </summary>
		/// <param name="bitLength">処理ビット数</param>
		/// <param name="bitOffset">処理対象データ開始ビット位置</param>
		/// <param name="defaultData">処理対象初期値. byte[]で入力してください.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public BitExtractorUInteger32(int bitLength, int bitOffset, byte[] defaultData = null)
			: base(bitLength, bitOffset, defaultData)
		{
			// Only 17 to 32 bits are taken here; shorter fields belong to the 8-bit or other
			// narrower extractors.
			if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
			{
				throw new ArgumentException(string.Format("For UInteger32 type, specify {0}~{1} for BitLength. BitLength was {2}", ValidMinBitLength, ValidMaxBitLength, bitLength));
			}

			// InitBytes holds the field bits cleared and all other bits set, so ANDing a data byte
			// with it clears just this field before a write.
			// It is kept as a ulong, since a 32-bit field with a shift above 0 spans five bytes.
			this.InitBytes = BitConverter.GetBytes(~((ulong)this.Mask << this.BitShift));

			// The range is fixed once here; SetValue checks every write against it.
			this.minValue = this.CalcMinValue(bitLength);
			this.maxValue = this.CalcMaxValue(bitLength);
		}

		/// <summary>
		/// 指定値を処理対象に抽出したOKパターンデータ値をセットする
		/// </summary>
		/// <param name="value">抽出後データ(for 1bit flag)</param>
		public override void SetValue(object value)
		{
			// Whole-number double or decimal values are let through, so 5.0 is accepted but 5.5
			// throws.
			if ((value is double && ((double)value % 1) != 0) || (value is decimal && ((decimal)value % 1) != 0))
			{
				throw new ArgumentException("Decimal values are not allowed");
			}

			// Null reaches the final throw after an exception on GetType.
			if (value is byte || value is ushort || value is uint || value is ulong || value is sbyte || value is short || value is int || value is long || value is double || value is decimal)
			{
				this.SetValue(Convert.ToUInt32(value));
				return;
			}
			else if (value is string)
			{
				// A string is parsed with the current culture; text that is not a number or is out
				// of range throws from Parse.
				this.SetValue(uint.Parse((string)value));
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
			// At least 8 bytes are always allocated, so a field near the end of Data reads the
			// missing upper bytes as zero, and a field that spans five bytes is read whole.
			byte[] processed = lenToCopy > 8 ? new byte[lenToCopy] : new byte[8];

			// Copy to local array
			Buffer.BlockCopy(data, this.ByteOffset, processed, 0, lenToCopy);

			// Extract based on byte order
			ulong processedValue = BitConverter.ToUInt64(processed, 0);

			// Shift to 0 and extract only the appropriate digit location.
			long value = (long)(processedValue >> this.BitShift) & this.Mask;

			// Value confirmed
			return (uint)value;
		}

		/// <summary>
		/// 指定値を処理対象に抽出したOKパターンデータ値をセットする
		/// </summary>
		/// <param name="value">抽出後データ(for 1bit flag)</param>
		private void SetValue(uint value)
		{
			// The value must fit in BitLength bits; for 20 bits the upper limit is 1048575.
			if (value < this.minValue || this.maxValue < value)
			{
				throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", this.minValue, this.maxValue));
			}

			// A 32-bit field with a shift above 0 spans five bytes, so the value is shifted as a ulong.
			byte[] valueBytes = BitConverter.GetBytes((ulong)value << this.BitShift);

			// Bytes that would fall past the end of Data are skipped rather than written.
			for (int i = 4; i >= 0; i--)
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
		private uint CalcMinValue(int bitLength)
		{
			return 0;
		}

		/// <summary>
		/// 最大値の計算
		/// </summary>
		/// <param name="bitLength">Ex: hoge(5-20)のとき、16</param>
		/// <returns>Ex: hoge(5-20)のとき、65535</returns>
		private uint CalcMaxValue(int bitLength)
		{
			// Builds a mask of bitLength ones, for example 17 gives 131071 and 32 gives
			// 4294967295.
			uint ret = 1;
			for (int i = 1; i < bitLength; i++)
			{
				ret <<= 1;
				ret |= 1;
			}

			return ret;
		}
	}
}
