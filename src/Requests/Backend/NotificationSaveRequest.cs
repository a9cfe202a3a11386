/*
 * Input for creating a notification; title and message must be non-empty strings.
 */
using ApplicationCore.Common;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
	public class NotificationSaveRequest : BaseRequest
	{
		[Required]
		public string title { get; set; }
		[Required]
		public string message { get; set; }
		[Required]
		public int disabled { get; set; }
	}
}
