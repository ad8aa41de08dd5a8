using Newtonsoft.Json.Linq;

namespace Lib.SimpleJSON {
	// A parsed JSON value (kept as a Newtonsoft token).
	public class JSONNode {
		private readonly JToken token;

		private JSONNode(JToken token) {
			this.token = token;
		}

		public static JSONNode Parse(string aJSON) {
			return new JSONNode(JToken.Parse(aJSON));
		}

		public override string ToString() {
			return token.ToString(Newtonsoft.Json.Formatting.None);
		}
	}
}
