// Stand-in for the Unity engine's serialization attribute.
using System;

namespace UnityEngine.Serialization;

public class FormerlySerializedAsAttribute : Attribute
{
    public FormerlySerializedAsAttribute(string oldName) { }
}
