using UnityEngine;
using UnityEngine.Serialization;

public class SpaceClothingRabbitHelmet : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    private Vector3 previousPosition;
    private Vector3 velocity;

    private void Start()
    {
        previousPosition = transform.position;
    }

    private void Update()
    {
        // Calculate the velocity
        Vector3 currentPosition = transform.position;
        // Per-frame speed: for example, 0.1 units moved in a 0.02 s frame gives 5 units/s.
        velocity = (currentPosition - previousPosition) / Time.deltaTime;

        // Convert the velocity from world space to local space
        velocity = transform.InverseTransformVector(velocity);

        // Update the previous position for the next frame
        previousPosition = currentPosition;

        // Pass the local space velocity to the animator
        animator.SetFloat("X", velocity.x);
        // Local forward speed drives the animator's Y parameter.
        animator.SetFloat("Y", velocity.z);
    }
}
