// Stand-in for UnityEngine (the Unity engine is a host and is not rebuilt): only what the Motion
// script uses. A host program creates the objects and calls the script's Start and Update itself.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class GameObject
    {
        public Transform transform { get; } = new Transform();
    }

    public class Transform
    {
        public Vector3 eulerAngles { get; set; }
        public Vector3 position { get; set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
