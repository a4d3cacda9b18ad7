// Stand-in for Unity's Rigidbody2D (UnityEngine): no physics; it keeps its settings and the forces added.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public bool isKinematic;

        /// <summary>The sum of the forces added so far (in the body's own axes).</summary>
        public Vector2 force;

        public void AddRelativeForce(Vector2 relativeForce) { force = force + relativeForce; }
    }
}
