/*
 * A data holder with a single settable receipt string and an empty constructor.
 */
namespace ZalroDex
{
    class AppleReceipt
    {
        public string receipt { get; set; }
        public AppleReceipt()
        {
        }
    }
}
