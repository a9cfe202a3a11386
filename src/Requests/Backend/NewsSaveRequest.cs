/*
 * Input for creating a news item; title, content and image must be non-empty, and the valid_from
 * and valid_to window has no ordering check.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
	public class NewsSaveRequest : BaseRequest
	{
		[Required]
		public string title { get; set; }
		[Required]
		public string content { get; set; }
		[Required]
		public string image { get; set; }
		[Required]
		public DateTime valid_from { get; set; }
		[Required]
		public DateTime valid_to { get; set; }
		[Required]
		public int disabled { get; set; }
	}
}
