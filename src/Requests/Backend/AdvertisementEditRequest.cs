/*
 * Carries every advertisement field together with the id of the record being edited. Unlike the
 * save request, images is not required here, so an edit may leave it null.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Backend
{
    public class AdvertisementEditRequest : BaseRequest
    {
        /// <summary>
        /// Required never fails on a long because it cannot be null, so an absent id reaches the
        /// handler as 0.
        /// </summary>
        [Required]
        public long id { get; set; }
        [Required]
        public string title { get; set; }
        [Required]
        public List<string> countries { get; set; }
        [Required]
        public DateTime valid_from { get; set; }
        [Required]
        public DateTime valid_to { get; set; }
        public List<AddImage> images { get; set; }
        [Required]
        public int disabled { get; set; }

    }
}
