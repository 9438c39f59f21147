/*
 * Batch of request elements plus one Default element, which Json.NET maps to the key "default".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZalroDex
{
    public class BranoVikBatchRequest
    {
        [JsonProperty(PropertyName = "default")]
        public BranoVikBatchElm Default { get; set; }
        public List<BranoVikBatchElm> requests { get; set; }
    }
}
