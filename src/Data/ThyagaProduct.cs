/*
 * A product with its id, title, description, slug, image and featured flag. Its themes reuse the
 * Theme type nested in ThyagaProductsResponse, so changes to that type affect this class.
 */
using System.Collections.Generic;
using Thyaga.Helpers.Responses;

namespace WelreRix.Data{
    public class ThyagaProduct
    {
        public int id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string slug { get; set; }
        public string image { get; set; }
        public bool featured { get; set; }
        public List<ThyagaProductsResponse.Theme> themes { get; set; }
    }
}
