// Stand-in for Parse's ParseInitializeBehaviour: the component that holds the app's keys.
using UnityEngine;

namespace Parse {
	public class ParseInitializeBehaviour : MonoBehaviour {
		public string applicationID;
		public string dotnetKey;
	}
}
