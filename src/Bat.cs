/*
 * Swings a bat and resolves hits. Update mirrors the left mouse button onto the animator's "Using"
 * flag. OnHit casts a 4 unit ray from the screen centre against layerToHit. On a hit it spawns an
 * impact effect and pushes any rigidbody. It ragdolls Ragdollable targets and makes customers or
 * workers play emote 30. A customer holding a cigarette drops it and the player gains 2
 * experience; any other customer takes the hit. Every hit also wears the equipped item by 1.
 */
using UnityEngine;

public class Bat : MonoBehaviour
{
    public Animator animator;

    public LayerMask layerToHit;

    private float lastHitTime;

    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    private void Update()
    {
        animator.SetBool("Using", Input.GetKey(KeyCode.Mouse0));
    }

    public void OnHit()
    {
        // The 0.5 second cooldown starts only after hitting a ragdollable, customer or worker, so
        // hits on other objects never block the next swing.
        if (Time.time < lastHitTime + 0.5f)
        {
            return;
        }
        if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 10f)), out var hitInfo, 4f, layerToHit))
        {
            VFXManager.instance.OnHit(hitInfo.point, hitInfo.normal);
            if (hitInfo.rigidbody)
            {
                // Force of 60 pushes into the surface, opposite its normal, at the impact point.
                hitInfo.rigidbody.AddForceAtPosition(-hitInfo.normal * 60f, hitInfo.point);
            }
            if (hitInfo.collider.GetComponentInParent<Ragdollable>())
            {
                hitInfo.collider.GetComponentInParent<Ragdollable>().OnRagdoll();
                lastHitTime = Time.time;
                SoundManager.instance.PlaySound(SoundManager.SoundType.TakeHit, 1f);
            }
            if (hitInfo.collider.GetComponentInParent<StationCustomer>() || hitInfo.collider.GetComponentInParent<Worker>())
            {
                lastHitTime = Time.time;
                if (hitInfo.collider.GetComponentInChildren<Animator>())
                {
                    hitInfo.collider.GetComponentInChildren<Animator>().SetInteger("EmoteIndex", 30);
                    hitInfo.collider.GetComponentInChildren<Animator>().SetTrigger("Emote");
                }
                SoundManager.instance.PlaySound(SoundManager.SoundType.TakeHit, 1f);
                if (hitInfo.collider.GetComponentInParent<StationCustomer>())
                {
                    if (hitInfo.collider.GetComponentInParent<StationCustomer>().isUsingCigarette)
                    {
                        hitInfo.collider.GetComponentInParent<StationCustomer>().DropCigarette(false);
                        ReputationManager.instance.OnGainExp(2, "Attention Point");
                    }
                    else
                    {
                        hitInfo.collider.GetComponentInParent<StationCustomer>().OnTakeHit();
                    }
                }
            }
            // Runs for any raycast hit, including walls and props.
            if (PlayerEquipment.instance.GetCurrent())
            {
                PlayerEquipment.instance.GetCurrent().OnUse(1f);
            }
        }
    }
}
