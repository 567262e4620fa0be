// Stand-in for Unity's inspector attributes, which the placeholder and Instantiate rules read.
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
}
