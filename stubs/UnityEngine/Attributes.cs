// Stands in for the Unity engine: the attributes scripts carry.
using System;

namespace UnityEngine
{
    public class HideInInspector : Attribute
    {
    }
}
