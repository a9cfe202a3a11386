/*
 * Carries a new advertisement's title, target countries, validity window, images and disabled
 * value, each marked required.
 */
using ApplicationCore.Common;
using WelreRix.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace WelreRix.Requests.Backend
{
    public class AdvertisementSaveRequest : BaseRequest
    {
        [Required]
        public string title { get; set; }
        [Required]
        public List<string> countries { get; set; }
        [Required]
        public DateTime valid_from { get; set; }
        [Required]
        public DateTime valid_to { get; set; }
        /// <summary>
        /// Required on a list only rejects null, so an empty images list still passes validation.
        /// </summary>
        [Required]
        public List<AddImage> images { get; set; }
        [Required]
        public int disabled { get; set; }

    } 
}
