// Stand-in for Unity's Rigidbody2D (UnityEngine): no physics; it keeps its settings and ignores forces.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public bool isKinematic;

        public void AddRelativeForce(Vector2 relativeForce) { }
    }
}
