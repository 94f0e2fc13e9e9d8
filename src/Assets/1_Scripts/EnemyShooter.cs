/*
 * Spawns projectiles from a fire point when animation events call one of four public methods. Each
 * method passes its own prefab to a shared routine, which aims the new projectile at the player's
 * position at that moment.
 */
using UnityEngine;

public class EnemyShooter : MonoBehaviour
{
    [Header("Projectile Types")]
    public GameObject fireballPrefab;
    public GameObject powerPrefab;
    public GameObject kulamPrefab;
    public GameObject firebreathPrefab;
    public Transform player;

    [Header("Fire Point")]
    public Transform firePoint;

    // Animation Event functions — call these from Animation Events in Animator
    public void SpawnFireball() { SpawnProjectile(fireballPrefab); }
    public void SpawnPower() { SpawnProjectile(powerPrefab); }
    public void SpawnKulam() { SpawnProjectile(kulamPrefab); }
    public void SpawnFirebreath() { SpawnProjectile(firebreathPrefab); }

    void SpawnProjectile(GameObject prefab)
    {
        // If the prefab, fire point or player is missing, nothing is spawned and no error is
        // given.
        if (prefab == null || firePoint == null || player == null) return;

        GameObject proj = Instantiate(prefab, firePoint.position, firePoint.rotation);

        ProjectileBehavior behavior = proj.GetComponent<ProjectileBehavior>();
        if (behavior != null)
        {
            // ONLY ASSIGN THE DIRECTION. DO NOT ASSIGN DAMAGE!
            Vector2 dir = (player.position - firePoint.position).normalized;
            // The direction runs from the fire point to the player and is made length 1 in 2D, so
            // a player 3 right and 4 up gives (0.6, 0.8).
            behavior.direction = dir;
        }
    }
}
