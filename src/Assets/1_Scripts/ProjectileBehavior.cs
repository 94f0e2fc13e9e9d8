using UnityEngine;

public class ProjectileBehavior : MonoBehaviour
{
    [Header("Movement")]
    public float speed = 8f;

    // Set by the shooter when it spawns the projectile
    [System.NonSerialized] public Vector2 direction;

    void Update()
    {
        transform.position += (Vector3)(direction * speed * Time.deltaTime);
    }
}
