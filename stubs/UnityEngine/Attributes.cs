// A plain stand-in for Unity's engine: the attributes the scripts put on their classes and fields.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class HideInInspector : Attribute { }

	// AddComponent also adds the required component when the object lacks it, as in Unity.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed partial class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
