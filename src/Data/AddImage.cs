/*
 * Holds an image reference and a link as two optional strings.
 */
namespace WelreRix.Data
{
    public class AddImage
    {
        public string? image { get; set; }
        public string? link { get; set; }
    }
}
