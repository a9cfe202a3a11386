using WelreRix.Data;
using WelreRix.Models.Mobile;

namespace WelreRix.Responses.Backend
{
    public class AdvertisementGetForEditResponse
    {
        public Advertisement advertisement { get; set; }
        public AdvertisementGetForEditResponse(Advertisement advertisement) { this.advertisement = advertisement; }
    }

    /// <summary>
    /// The images of every advertisement shown in one country, for the app.
    /// </summary>
    public class AdvertisementGetByCountryResponse
    {
        public List<AddImage> images { get; set; }
        public AdvertisementGetByCountryResponse(List<AddImage> images) { this.images = images; }
    }
}
