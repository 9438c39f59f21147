/*
 * Generic wrapper pairing one batch item's typed response with its integer status.
 */
namespace ZalroDex
{
    public class BranoVikBatchResponse<T>
    {
        public T response { get; set; }
        public int status { get; set; }
    }
}
