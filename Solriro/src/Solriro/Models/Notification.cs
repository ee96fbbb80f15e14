/*
 * Holds a notification's product, code, display code, type, title and content as given to the
 * constructor; only Title can be reassigned afterwards.
 */
using System;
using Solriro.Types;
using static Solriro.Types.ConetEnums;

namespace Solriro.Models{
	public class Notification{
		public Notification(int productId, int code, 
			String displayCode, DeviceNotifyTypes type,
			String title, String content) {
			this.ProductId = productId;
			this.Code = code;
			this.DisplayCode = displayCode;
			this.Type = type;
			this.Title = title;
			this.Content = content;
		}

		public int ProductId	{ get; private set; }
		public int Code					{ get; private set; }
		public String DisplayCode { get; private set; }
		public DeviceNotifyTypes Type			{ get; private set; }
		public String Title			{ get; set; }
		public String Content		{ get; private set; }
	}
}
