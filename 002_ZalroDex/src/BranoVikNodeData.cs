/*
 * JSON wrapper whose "data" property deserializes into one BranoVikNode.
 */
using Newtonsoft.Json;

namespace ZalroDex
{
	public class BranoVikNodeData
	{
		[JsonProperty("data")]
		public BranoVikNode Node { get; set; }
	}
}
