/*
 * Input for editing a news item by id; unlike NewsSaveRequest, image is optional here, and nothing
 * checks that valid_from precedes valid_to.
 */
using ApplicationCore.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Requests.Backend
{
	public class NewsEditRequest : BaseRequest
	{
		[Required]
		public long id { get; set; }
		[Required]
		public string title { get; set; }
		public string image { get; set; }
		[Required]
		public string content { get; set; }
		[Required]
		public DateTime valid_from { get; set; }
		[Required]
		public DateTime valid_to { get; set; }
		[Required]
		public int disabled { get; set; }
	}
}
