namespace BelriNor.Utilities.BitExtractors
{
	using System;

	/// <summary>
	/// 1byte UInt8値を処理します
	/// </summary>
	public class BitExtractorUInteger8 : BitExtractorBase
	{
		/// <summary> 最小BitLength </summary>
		private const int ValidMinBitLength = 1;

		/// <summary> 最大BitLength </summary>
		private const int ValidMaxBitLength = 8;

		/// <summary> 最小値 </summary>
		private byte minValue;

		/// <summary> 最大値 </summary>
		private byte maxValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="BitExtractorUInteger8"/> class.
		/// </summary>
		/// <param name="bitLength">処理ビット数</param>
		/// <param name="bitOffset">処理対象データ開始ビット位置</param>
		/// <param name="defaultData">処理対象初期値. byte[]で入力してください.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public BitExtractorUInteger8(int bitLength, int bitOffset, byte[] defaultData = null)
			: base(bitLength, bitOffset, defaultData)
		{
			// Fields of 1 to 8 bits stay within one byte, so reads and writes touch
			// Data[ByteOffset] only.
			if (bitLength < ValidMinBitLength || bitLength > ValidMaxBitLength)
			{
				throw new ArgumentException(string.Format("For UInteger8 type, specify {0}~{1} for BitLength. BitLength was {2}", ValidMinBitLength, ValidMaxBitLength, bitLength));
			}

			// Field bits are cleared and the rest set, so 3 bits at shift 2 give 0xE3.
			this.InitBytes = BitConverter.GetBytes((byte)~(this.Mask << this.BitShift));
			this.minValue = this.CalcMinValue(bitLength);
			this.maxValue = this.CalcMaxValue(bitLength);
		}

		/// <summary>
		/// 指定値を処理対象に抽出したOKパターンデータ値をセットする
		/// </summary>
		/// <param name="value">抽出後データ(for 1bit flag)</param>
		public override void SetValue(object value)
		{
			// Whole-number double or decimal values pass, and a fractional one throws.
			if ((value is double && ((double)value % 1) != 0) || (value is decimal && ((decimal)value % 1) != 0))
			{
				throw new ArgumentException("Decimal values are not allowed");
			}

			if (value is byte || value is ushort || value is uint || value is ulong || value is sbyte || value is short || value is int || value is long || value is double || value is decimal)
			{
				// Convert.ToByte throws OverflowException for values above 255 before the range
				// check runs.
				this.SetValue(Convert.ToByte(value));
				return;
			}
			else if (value is string)
			{
				this.SetValue(byte.Parse((string)value));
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
			// すでに1byteなので、OffsetByteの値から1byte捜査すれば十分
			byte processed = this.Data[this.ByteOffset];

			// 必要なビットを抽出する
			long value = (processed >> this.BitShift) & this.Mask;

			// Value confirmed
			return (byte)value;
		}

		/// <summary>
		/// 指定値を処理対象に抽出したOKパターンデータ値をセットする
		/// </summary>
		/// <param name="value">抽出後データ(for 1bit flag)</param>
		private void SetValue(byte value)
		{
			if (value < this.minValue || this.maxValue < value)
			{
				throw new ArgumentException(string.Format("Invalid value specified, valid values are {0}~{1}", this.minValue, this.maxValue));
			}

			// Only the low byte of the shifted int is written, which is enough while the field
			// stays within one byte.
			byte[] valueBytes = BitConverter.GetBytes(value << this.BitShift);

			// 必要なビットを上書きする

			// 上書きデータのビットをクリアしておく
			this.Data[this.ByteOffset] &= this.InitBytes[0];

			// 上書きデータを書き込む
			this.Data[this.ByteOffset] |= valueBytes[0];
		}

		/// <summary>
		/// 最小値の計算
		/// </summary>
		/// <param name="bitLength">Ex: hoge(1-3)のとき、3</param>
		/// <returns>Ex: hoge(1-3)のとき、0</returns>
		private byte CalcMinValue(int bitLength)
		{
			return 0;
		}

		/// <summary>
		/// 最大値の計算
		/// </summary>
		/// <param name="bitLength">Ex: hoge(1-3)のとき、3</param>
		/// <returns>Ex: hoge(1-3)のとき、7</returns>
		private byte CalcMaxValue(int bitLength)
		{
			// For example 3 bits give 7 and 8 bits give 255.
			byte ret = 1;
			for (int i = 1; i < bitLength; i++)
			{
				ret <<= 1;
				ret |= 1;
			}

			return ret;
		}
	}
}
