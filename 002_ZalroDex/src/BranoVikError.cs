/*
 * A data holder pairing an error string with the scope it came from.
 */
namespace ZalroDex
{
    class BranoVikError
    {
        public string scope { get; set; }
        public string errorStr { get; set; }
    }

}
