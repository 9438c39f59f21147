/*
 * Single-property wrapper holding the upload URL as a string.
 */
namespace ZalroDex
{
    public class BranoVikUploadUrl
    {
        public string UploadUrl { get; set; }
    }
}
