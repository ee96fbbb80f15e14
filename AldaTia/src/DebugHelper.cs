/*
 * Debug helpers that turn objects into JSON text and back with JavaScriptSerializer, and that
 * write to non-public members by reflection. The expression overload of SetPrivateProperty only
 * takes a member name from the expression and hands it to the string overload.
 */
using System;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Script.Serialization;

namespace AldaTia.Utilities.Helpers
{
	/// <summary>
	/// 디버깅 도우미 클래스
	/// </summary>
	public class DebugHelper
	{
		public static string SerializeClassParameter(Object obj)
		{
			StringBuilder sb = new StringBuilder();
			JavaScriptSerializer serializer = new JavaScriptSerializer();

			sb.Append(serializer.Serialize(obj));

			return sb.ToString();
		}

		public static T DeserializeClassParameter<T>(string value)
		{
			try
			{
				JavaScriptSerializer serializer = new JavaScriptSerializer();

				return serializer.Deserialize<T>(value);
			}
			catch (Exception)
			{
				// Any deserialization failure, such as malformed JSON or a type mismatch, returns
				// default(T) without logging, which is null for reference types.
				return default(T);
			}
		}

		/// <summary>
		/// 맴버변수에 값을 강제로 할당시킴
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instance"></param>
		/// <param name="e"></param>
		/// <param name="value"></param>
		public static void SetPrivateProperty<T>(Object instance, Expression<Func<T>> e, Object value)
		{
			// Only a member access such as () => obj.Count gives a MemberExpression. Any other
			// lambda makes this null, and the call then does nothing.
			var memberExpression = e.Body as MemberExpression;
			if (memberExpression != null && memberExpression.Member != null)
			{
				// Only the member's name is used, and the value is set on instance, not on any
				// object the lambda captured.
				SetPrivateProperty(instance, memberExpression.Member.Name, value);
			}
		}

		/// <summary>
		/// 맴버변수에 값을 강제로 할당시킴
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="propertyName"></param>
		/// <param name="value"></param>
		public static void SetPrivateProperty(Object instance, String propertyName, Object value)
		{
			// Static and non-public members are included in the search, which runs on instance's
			// runtime type.
			var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			var propertyInfo = instance
				.GetType()
				.GetProperty(propertyName, flags);

			// A property takes precedence over a field with the same name. If neither exists,
			// GetField returns null and the SetValue call throws NullReferenceException.
			if (propertyInfo != null)
				propertyInfo.SetValue(instance, value, null);
			else
				instance.GetType().GetField(propertyName, flags).SetValue(instance, value);
		}
		
	}
}
