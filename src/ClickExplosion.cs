/*
 * On each left-click, every 2D rigidbody within explosionRadius of the cursor's world position is
 * pushed straight away from it by an impulse of explosionStrength and given a small random spin.
 */
using UnityEngine;

public class ClickExplosion : MonoBehaviour
{
    public float explosionStrength = 10f;
    public float explosionRadius = 5f;

    Vector2 mousePosition;

    private void Update()
    {
        // The Vector3 from ScreenToWorldPoint is cast to Vector2, so its depth is dropped and the
        // circle test runs in the XY plane.
        mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if(Input.GetKeyDown(KeyCode.Mouse0))
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(mousePosition, explosionRadius);
            foreach(var c in colliders)
            {
                var rigidbody = c.GetComponent<Rigidbody2D>();
                if(rigidbody != null)
                {
                    // A body exactly under the cursor gets a zero direction, which normalizes to
                    // zero, so it only spins.
                    var direction = rigidbody.position - mousePosition;
                    rigidbody.AddForce(direction.normalized * explosionStrength, ForceMode2D.Impulse);
                    rigidbody.AddTorque(Random.Range(-0.5f, 0.5f), ForceMode2D.Impulse);
                }
            }
        }
    }
}
