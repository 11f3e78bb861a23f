// Stand-in for Unity's Rigidbody2D (UnityEngine): no solver; each FixedUpdate it applies gravity and torque,
// moves and turns its transform by its velocities, and updates its trigger contacts.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private const float Gravity = -9.81f;
        private const float Inertia = 0.05f;
        private float torque;

        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public bool simulated = true;
        public bool freezeRotation;

        // ForceMode2D.Force: the torque acts over the next physics step.
        public void AddTorque(float torque) { this.torque += torque; }

        private void FixedUpdate()
        {
            if (simulated)
            {
                float dt = Time.deltaTime;
                velocity = new Vector2(velocity.x, velocity.y + Gravity * gravityScale * dt);
                if (freezeRotation) angularVelocity = 0f;
                else angularVelocity += torque / Inertia * Mathf.Rad2Deg * dt;
                torque = 0f;
                Vector3 p = transform.position;
                transform.position = new Vector3(p.x + velocity.x * dt, p.y + velocity.y * dt, p.z);
                if (angularVelocity != 0f)
                {
                    Vector3 e = transform.eulerAngles;
                    transform.eulerAngles = new Vector3(e.x, e.y, e.z + angularVelocity * dt);
                }
            }
            Physics2D.UpdateTriggers(this);
        }
    }
}
