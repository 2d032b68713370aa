// Stands in for the Unity engine: colliders and Physics.Raycast (a ray hits what the player last tapped).
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_collider;

        public Collider collider
        {
            get { return m_collider; }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>
        /// Nothing is laid out in space: a ray hits the enabled collider of the object the player last
        /// tapped (Player.LastTapped), if that object is active and has one.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            GameObject target = Player.LastTapped;
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            foreach (Component component in target.m_components)
            {
                Collider collider = component as Collider;
                if (collider != null && collider.enabled && !collider.m_destroyed)
                {
                    hitInfo.m_collider = collider;
                    return true;
                }
            }
            return false;
        }
    }
}
