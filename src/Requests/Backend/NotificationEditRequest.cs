/*
 * Input for editing a notification by id; Required rejects an empty title or message but accepts
 * any disabled value.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
	public class NotificationEditRequest : BaseRequest
	{
		[Required]
		public long id { get; set; }
		[Required]
		public string title { get; set; }
		[Required]
		public string message { get; set; }
		[Required]
		public int disabled { get; set; }
	}
}
