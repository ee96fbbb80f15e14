using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace AldaTia.Utilities.Helpers
{
	/// <summary>
	/// Copies an object graph by a binary round trip through a memory stream.
	/// </summary>
	public class DeepCopyHelper
	{
		/// <summary>
		/// 깊은 복사시 반드시 T형식의 객체에 Serializable을 상속해야 한다.
		/// </summary>
		/// <typeparam name="T">깊은 복사할 객체형식</typeparam>
		/// <param name="target">깊은 복사할 객체</param>
		/// <returns></returns>
		public static T DeepCopy<T>(T target)
		{
			T result;
			BinaryFormatter binaryFormatter = new BinaryFormatter();

			using (MemoryStream memoryStream = new MemoryStream())
			{
				binaryFormatter.Serialize(memoryStream, target);
				// Rewinds the stream so that Deserialize reads from the first byte written.
				memoryStream.Position = 0;
				result = (T)binaryFormatter.Deserialize(memoryStream);
			}

			return result;
		}
	}
}
