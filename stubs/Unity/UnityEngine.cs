// Stand-in for UnityEngine: the components that the plug-in and the game stand-in touch.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Behaviour
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Light : Behaviour
    {
    }

    // Holds the float parameters that the animation reads.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp
    }
}
