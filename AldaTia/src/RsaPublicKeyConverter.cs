using AldaTia.CustomControls;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace AldaTia.Utilities.Helpers
{
	/// <summary>
	/// 공개 키 변환 도우미
	/// </summary>
    public static class RsaPublicKeyConverter
    {
		/// <summary>
		/// 시퀀스 태그
		/// </summary>
		private static readonly byte Sequence = 0x30;
		/// <summary>
		/// 정수형 태그
		/// </summary>
		private static readonly byte Asn1TagInteger = 0x02;

		/// <summary>
		/// PKCS1 형식에 맞게 인코딩
		/// </summary>
		/// <param name="rsaParams">RSA 공개 키 오브젝트</param>
		/// <returns>PKCS1 형식으로 인코딩 된 바이트 배열</returns>
		public static Byte[] ToPkcs1DerFormat(RSAParameters rsaParams)
		{
			// Output is SEQUENCE { INTEGER modulus, INTEGER exponent }, the PKCS#1 RSAPublicKey
			// layout.
			using (var returnStream = new CustomMemoryStream(true))
			{
				// Sequence 작성
				returnStream.Write(Sequence);

				// The contents are built first because the SEQUENCE length must be written before
				// them.
				Byte[] temporaryBuffer;

				using (var temporaryStream = new CustomMemoryStream(true))
				{
					// Modulus 부분 삽입
					Byte[] modulus = ConvertAsn1Integer(rsaParams.Modulus, true);
					temporaryStream.Write(modulus);

					// exponent 부분 삽입
					var exponent = ConvertAsn1Integer(rsaParams.Exponent, true);
					temporaryStream.Write(exponent);

					// 임시 버퍼 추출
					temporaryBuffer = temporaryStream.ToArray();
				}

				// 길이 삽입
				var lengthBuffer = ConvertAsn1Length(temporaryBuffer.Length);
				returnStream.Write(lengthBuffer);
				returnStream.Write(temporaryBuffer);

				// 반환
				return returnStream.ToArray();
			}
		}

		/// <summary>
		///  ASN1 형태의 길이 형식으로 변환
		/// </summary>
		/// <param name="length">길이</param>
		/// <returns>ASN1 형태의 길이 형식으로 변환 된 바이트 배열</returns>
		private static Byte[] ConvertAsn1Length(Int32 length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException();
			}

			using (var stream = new CustomMemoryStream(true))
			{
				// default
				if (length < 0x80)
				{
					stream.Write((Byte)length);
				}
				else
				{
					// extended...
					var usedBytesCount = 0;
					var temporaryLength = length;

					// Counts the bytes the length needs; 300 (0x012C) needs 2, so the output is
					// 0x82 0x01 0x2C.
					while (temporaryLength > 0)
					{
						temporaryLength >>= 8;
						usedBytesCount++;
					}

					stream.Write((Byte)(0x80 + usedBytesCount));

					for (var i = usedBytesCount - 1; i >= 0; i--)
					{
						stream.Write((Byte)(length >> (0x8 * i) & 0xff));
					}
				}

				return stream.ToArray();
			}
		}

		/// <summary>
		///  ASN1 정수형 형식으로 변환
		/// </summary>
		/// <param name="value">데이터</param>
		/// <param name="forceUnsigned">부호 없는 정수 강제 여부</param>
		/// <returns>ASN1 정수형 형식으로 변환 된 바이트 배열</returns>
		private static Byte[] ConvertAsn1Integer(Byte[] value, bool forceUnsigned = true)
		{
			using (var stream = new CustomMemoryStream(true))
			{
				// ASN1 정수 태그 작성
				stream.Write(Asn1TagInteger);

				// 먼저 유효 자릿수 만큼 잘라내기 먼저 진행
				var newFirstIndex = 0;
				// Leading zero bytes are skipped, since DER integers use the minimum number of
				// bytes.
				for (var i = 0; i < value.Length; i++)
				{
					if (value[i] != 0)
					{
						break;
					}
					newFirstIndex++;
				}

				// 예외!!
				if (value.Length - newFirstIndex == 0)
				{
					// 예외적으로 지수 같은 경우 (키 데이터가 다 0이라는 소리이므로 치명적...)
					// length + 0
					var lengthBuffer = ConvertAsn1Length(1);
					stream.Write(lengthBuffer);
					stream.Write((Byte)0);
				}
				else
				{
					// 부호 없는 정수 강제할 경우
					if (forceUnsigned && value[newFirstIndex] > 0x7f)
					{
						// length + 0 + value
						var lengthBuffer = ConvertAsn1Length(value.Length - newFirstIndex + 1);
						stream.Write(lengthBuffer);
						stream.Write((Byte)0);
					}
					else
					{
						// length + value
						var lengthBuffer = ConvertAsn1Length(value.Length - newFirstIndex);
						stream.Write(lengthBuffer);
					}

					// value
					for (var i = newFirstIndex; i < value.Length; i++)
					{
						stream.Write(value[i]);
					}
				}

				return stream.ToArray();
			}
		}
	}
}
