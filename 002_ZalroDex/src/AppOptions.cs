/*
 * Holds four independent boolean option flags, each a plain settable property.
 */
namespace ZalroDex
{
    public class AppOptions
    {
        public bool bOptions1 { get; set; }
        public bool bOptions2 { get; set; }
        public bool bOptions3 { get; set; }
        public bool bOptions4 { get; set; }
    }
}
