/*
 * Each frame, pins whatever the player is holding to a hold point and handles the input for it.
 * The order of precedence is a carried Pickable, then a PumpHand nozzle, then an InflateHand
 * nozzle, and the same order is used in both LateUpdate and Update. Placement runs in LateUpdate,
 * after every script's Update, so it overrides any movement made there that frame.
 */
using SUPERCharacter;
using TMPro;
using UnityEngine;

public class PlayerPicking : MonoBehaviour
{
    public Transform pickableHoldPositionTransform;
    public Transform pumpHandHoldPositionTransform;
    public float lerpForce = 50;

    private float throwForce;

    private void LateUpdate()
    {
        if (Pickable.current)
        {
            // The carry offset is measured along the camera's axes: z forward, x right, y up.
            // Example: carryOffset (0, 0, 0.5) puts the object 0.5 units ahead of the hold point
            // along the camera's view.
            Pickable.current.transform.position = pickableHoldPositionTransform.position +
                                                  Camera.main.transform.forward *
                                                  Pickable.current.carryOffset.z
                                                  + Camera.main.transform.right * Pickable.current.carryOffset.x +
                                                  Camera.main.transform.up * Pickable.current.carryOffset.y;

            // carryRotateOffset is applied on the right, so it rotates in the hold transform's
            // local space.
            Pickable.current.transform.rotation = pickableHoldPositionTransform.rotation *
                                                  Quaternion.Euler(Pickable.current.carryRotateOffset);
        }
        else if (PumpHand.current)
        {
            // Both nozzle types share the pump hold point and use no position offset.
            PumpHand.current.transform.position = pumpHandHoldPositionTransform.position;

            PumpHand.current.transform.rotation = pumpHandHoldPositionTransform.rotation *
                                                  Quaternion.Euler(PumpHand.current.rotationOffset);
        }
        else if (InflateHand.current)
        {
            InflateHand.current.transform.position = pumpHandHoldPositionTransform.position;

            InflateHand.current.transform.rotation = pumpHandHoldPositionTransform.rotation *
                                                  Quaternion.Euler(InflateHand.current.rotationOffset);
        }
    }

    private void Update()
    {
        // All hold input is ignored while the cursor is visible.
        if (Cursor.visible) return;
        if (Pickable.current)
        {
            if (Input.GetKey(KeyCode.Mouse0))
            {
                // The charge grows by 2 per second and is capped at 2, so it is full after 1 s. It
                // is shown as a percent: after 0.5 s, throwForce is 1 and the text reads "%50".
                throwForce += Time.deltaTime * 2;
                if (throwForce > 2)
                    throwForce = 2;

                UIManager.instance.interactText.text = "%" + (throwForce / 2 * 100f).ToString("F0");
            }
            else if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                // GetKey is already false on the release frame, so this branch is reached. It
                // throws with the charged force and then clears the charge.
                Pickable.current.OnThrow(throwForce, true);
                throwForce = 0;
            }
            else if (Input.GetKeyDown(KeyCode.G) || (Input.GetKeyDown(KeyCode.E) &&
                                                     SUPERCharacterAIO.instance.currentInteractable == null))
            {
                // G, or E when no other interactable is targeted, uses the item and then lets go
                // of it with no throw force.
                Pickable.current.OnUse();
                Pickable.current.OnThrow(0, false);
            }
        }
        else if (PumpHand.current)
        {
            // The nozzle goes back home when the player is more than 8 units from its home
            // position, clicks, or presses E with nothing else targeted. OnDeactived(true) also
            // clears PumpHand.current.
            if (Vector3.Distance(transform.position, PumpHand.current.baseNozzlePos) > 8 || Input.GetKeyDown(KeyCode.Mouse0) ||(Input.GetKeyDown(KeyCode.E) &&
                                                                                                                        SUPERCharacterAIO.instance.currentInteractable == null))
            {
                PumpHand.current.OnDeactived(true);
                SoundManager.instance.PlaySound(SoundManager.SoundType.Drop, 1);
            }
        }
        else if (InflateHand.current)
        {
            // Same release rules as the pump nozzle, measured from the inflate nozzle's own home
            // position.
            if (Vector3.Distance(transform.position, InflateHand.current.baseNozzlePos) > 8 || Input.GetKeyDown(KeyCode.Mouse0) || (Input.GetKeyDown(KeyCode.E) &&
                                                                                                                        SUPERCharacterAIO.instance.currentInteractable == null))
            {
                InflateHand.current.OnDeactived(true);
                SoundManager.instance.PlaySound(SoundManager.SoundType.Drop, 1);
            }
        }
    }
}
