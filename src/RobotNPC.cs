/*
 * An NPC that stays near its start point, follows a nearby player and offers to buy what the
 * player carries. Each frame, Update steers the agent and derives a price from Pickable.current.
 * It stores that price in targetPrice and writes it to the floating text. Usable, Show and the
 * hold coroutine all read that same field. Holding the key for one second destroys the carried
 * object and credits the price.
 */
using System.Collections;
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization.Settings;

public class RobotNpc : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Captured in Start. Update sends the NPC back here whenever it is more than 10 units away.
    /// </summary>
    private Vector3 startPosition;
    private Animator animator;
    private NavMeshAgent navMeshAgent;
    private NavMeshPath path;

    public TextMeshPro priceText;
    
    private float t;

    /// <summary>
    /// The offered price. Zero means no offer, which makes Usable false and lets Update restore the
    /// default text only once instead of every frame.
    /// </summary>
    private float targetPrice;
    
    void Start()
    {
        path = new NavMeshPath();
        startPosition = transform.position;
        animator = GetComponentInChildren<Animator>();
        navMeshAgent = GetComponent<NavMeshAgent>();

        priceText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "I can buy your products");
    }

    private void Update()
    {
        // Returning home takes priority. Beyond 10 units the player is ignored, and the final else
        // branch drops any offer while the NPC walks back.
        if (Vector3.Distance(startPosition, transform.position) > 10)
        {
            navMeshAgent.SetDestination(startPosition);
        }
        else if (Vector3.Distance(SUPERCharacterAIO.instance.transform.position, transform.position) <= 8)
        {
            // The NPC follows the player only within 8 units. Farther away, the last branch resets
            // the offer.
            navMeshAgent.SetDestination(SUPERCharacterAIO.instance.transform.position);

            // Boxes and sellable, placeable or decoration items get a price. Anything else held
            // falls to the reset branch below.
            if (Pickable.current && (Pickable.current.GetComponent<Box>() || Pickable.current.pickableType == PickableType.Sellable || Pickable.current.pickableType == PickableType.Placeable || Pickable.current.pickableType == PickableType.Decoration))
            {
                Order order = null;
                if (Pickable.current.GetComponent<Box>())
                {
                    if (Pickable.current.GetComponent<Box>().order != null)
                    {
                        order = Pickable.current.GetComponent<Box>().order;
                    }
                    else
                    {
                        // A box without its order is looked up by the name it carries.
                        order = OrderManager.instance.GetOrder(Pickable.current.pickableName);
                    }
                }
                else
                {
                    order = OrderManager.instance.GetOrder(Pickable.current.pickableName);
                }
                
                if (order != null)
                {
                    // Half the order price: an order priced 60 gives 30. Without a matching order,
                    // a flat 100 is offered.
                    targetPrice = order.price / 2f;
                }
                else
                {
                    targetPrice = 100;
                }

                // "N1" prints one decimal, so the text reads, for example, "30.0$" followed by
                // "[F]" on the next line.
                priceText.text = targetPrice.ToString("N1") + "$\n[" + InteractKey().ToString() + "]";
            }
            else if (targetPrice > 0)
            {
                targetPrice = 0;
                priceText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "I can buy your products");
            }
        }else if (targetPrice > 0)
        {
            targetPrice = 0;
            priceText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "I can buy your products");
        }
        // The 0.2 threshold keeps tiny residual agent speeds from triggering the walk animation.
        animator.SetBool("Move", navMeshAgent.velocity.magnitude > 0.2f);
    }

    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        return Pickable.current && targetPrice > 0;
    }

    public void Interact()
    {
        StartCoroutine(Hold());
    }

    private IEnumerator Hold()
    {
        t = 0;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;

        if (t >= 1)
        {
            // Destroys whatever Pickable.current is when the hold completes and credits
            // targetPrice as Update last set it.
            Destroy(Pickable.current.gameObject);
            MoneyUI.instance.AddMoney(targetPrice);
        }
    }
    
    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Sell"),
            InteractKey().ToString(), targetPrice.ToString("N1"));
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }

        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }
}
