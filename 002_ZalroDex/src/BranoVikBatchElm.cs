/*
 * One element of a batch: a method name, a path, and string-to-string maps for body data and query
 * values.
 */
using System.Collections.Generic;

namespace ZalroDex
{
    public class BranoVikBatchElm
    {
        public string method { get; set; }
        public string path { get; set; }
        public Dictionary<string, string> data { get; set; }
        public Dictionary<string, string> query { get; set; }
    }
}
