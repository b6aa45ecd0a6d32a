/*
 * Runs a shopper character that walks over a navigation mesh to a car or antique on sale, haggles
 * with the player, then buys it or walks off. The spawner sets the target field and a one-shot
 * arrival callback. Update watches whether the target is still on sale, plays the idle animation
 * when standing, and fires that callback on arrival. Interact opens the price dialogue and stops
 * the agent. The dialogue outcome then calls OnBuy, GoBack or OnFight. The two buyer tutorials
 * switch the body outline on and off through shared event handlers.
 */
using System;
using System.Runtime.CompilerServices;
using EPOOutline;
using Group3d.Notifications;
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class Buyer : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Caches the Animator from a child object; Update and OnFight drive it.
    /// </summary>
    private void Awake()
    {
        this.animator = base.GetComponentInChildren<Animator>();
    }

    private void OnEnable()
    {
        this.startPosition = base.transform.position;
        this.navMeshAgent = base.GetComponent<NavMeshAgent>();
        if (this.lookingCarForBuy)
        {
            this.navMeshAgent.SetDestination(this.lookingCarForBuy.transform.position + this.lookingCarForBuy.transform.forward * 2f);
        }
        if (TutorialManager.instance)
        {

            TutorialManager.instance.GetTutorial(TutorialType.WaitForBuyer).OnStartAction += this.OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.WaitForBuyer).OnCompleteAction += this.OnTutorialComplete;

            TutorialManager.instance.GetTutorial(TutorialType.TalkWithBuyer).OnStartAction += this.OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.TalkWithBuyer).OnCompleteAction += this.OnTutorialComplete;
            
            // A tutorial that is already running has fired its start event before this
            // subscription, so the outline is switched on directly.
            if (TutorialManager.instance.IsActive(TutorialType.WaitForBuyer) || TutorialManager.instance.IsActive(TutorialType.TalkWithBuyer))
            {
                this.OnTutorialStart();
            }
        }
    }
    
    /// <summary>
    /// Both tutorials share these two handlers: starting either one highlights the buyer, and
    /// completing either one removes the highlight.
    /// </summary>
    private void OnTutorialStart()
    {
        if (this.bodyOutline)
        {
            this.bodyOutline.enabled = true;
        }
    }
    
    private void OnTutorialComplete()
    {
        if (this.bodyOutline)
        {
            this.bodyOutline.enabled = false;
        }
    }

    /// <summary>
    /// Removes the same four handlers that OnEnable added, so a disabled or destroyed buyer gets no
    /// more tutorial events.
    /// </summary>
    private void OnDisable()
    {
        TutorialManager.instance.GetTutorial(TutorialType.WaitForBuyer).OnStartAction -= this.OnTutorialStart;
        TutorialManager.instance.GetTutorial(TutorialType.WaitForBuyer).OnCompleteAction -= this.OnTutorialComplete;
            
        TutorialManager.instance.GetTutorial(TutorialType.TalkWithBuyer).OnStartAction -= this.OnTutorialStart;
        TutorialManager.instance.GetTutorial(TutorialType.TalkWithBuyer).OnCompleteAction -= this.OnTutorialComplete;
    }

    private void Update()
    {
        // Interact sets isStopped, so while talking the buyer stays idle and skips the leave check
        // until OnBuy or GoBack restarts the agent.
        if (this.navMeshAgent.isStopped)
        {
            this.animator.SetBool("Idle", true);
            return;
        }

        // The car or antique was sold, removed or taken off sale, so the buyer heads back to its
        // start point.
        if (this.lookingAntiqueForBuy ? !this.lookingAntiqueForBuy.onSaleVisualObject.activeSelf : !this.lookingCarForBuy || !CarStatus.OnSellCarsByPlayer.Contains(lookingCarForBuy))
        {
            // The hide callback is set again on every frame the buyer stands still and cleared
            // while it walks. This keeps the spawner's arrival callback from firing for a target
            // that is gone. The buyer is disabled only after it stops near startPosition.
            if (this.navMeshAgent.velocity.magnitude < 0.1f)
            {
                this.OnDestinationReached = delegate()
                {
                    base.gameObject.SetActive(false);
                };
                this.navMeshAgent.SetDestination(this.startPosition);
            }
            else
            {
                this.OnDestinationReached = null;
            }
        }
        
        // Arrival needs a finished path with no recalculation pending, within stoppingDistance
        // plus 0.1; for example, with a stopping distance of 1 it fires at 1.1 or less. The
        // callback is cleared after it runs, so it fires once.
        if (this.navMeshAgent.hasPath && !this.navMeshAgent.pathPending &&
            this.navMeshAgent.remainingDistance <= this.navMeshAgent.stoppingDistance + 0.1f &&
            this.OnDestinationReached != null)
        {
            this.OnDestinationReached();
            this.OnDestinationReached = null;
        }
        this.animator.SetBool("Idle", this.navMeshAgent.velocity.magnitude < 0.1f);
    }

    
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }
    /// <summary>
    /// A walking buyer cannot be talked to; the speed threshold is the same 0.1 used for the idle
    /// animation.
    /// </summary>
    public bool Usable()
    {
        return this.enabled && this.navMeshAgent.velocity.magnitude < 0.1f;
    }
    /// <summary>
    /// During the WaitForBuyer tutorial, the first talk only completes that step and returns; the
    /// next talk opens the dialogue.
    /// </summary>
    public void Interact()
    {
        if (this.lookingCarForBuy || this.lookingAntiqueForBuy)
        {
            if (TutorialManager.instance.IsActive(TutorialType.WaitForBuyer))
            {
                TutorialManager.instance.Complete(TutorialType.WaitForBuyer);
                return;
            }
            
            // The asking price is the one the player posted, else the car's or antique's price.
            int price = !this.lookingCarForBuy ? this.lookingAntiqueForBuy.price : this.lookingCarForBuy.overridePrice > 0 ? this.lookingCarForBuy.overridePrice : this.lookingCarForBuy.price;

            // Random.Range with ints excludes the maximum, so the discount is 2 to 9 percent,
            // truncated by integer division. For example, price 10000 with roll 5 gives discount
            // 500 and offer 9500, while price 15 with roll 5 gives 75/100 = 0 and offer 15.
            int discount = price * UnityEngine.Random.Range(2, 10) / 100;
            int offer = price - discount;

            // Only a negative price gives a negative offer; then the price itself is offered.
            if (offer < 0)
            {
                offer = price;
            }
            // The panel shows the asking price and the offer. dialogue.currentPrice starts at the
            // offer, and OnBuy later pays whatever currentPrice holds.
            UIManager.instance.dialoguePanelUI.arg0 = price;
            UIManager.instance.dialoguePanelUI.arg1 = offer;
            this.dialogue.currentPrice = UIManager.instance.dialoguePanelUI.arg1;
            this.dialogue.OnDialogueStarted();
            this.navMeshAgent.isStopped = true;
            // The buyer turns toward the camera only about the vertical axis, since the height
            // difference is zeroed.
            Vector3 toCamera = Camera.main.transform.position - base.transform.position;
            toCamera.y = 0;
            base.transform.rotation = Quaternion.LookRotation(toCamera);
            TutorialManager.instance.Complete(TutorialType.TalkWithBuyer);
        }
    }
    /// <summary>
    /// Each call pushes the pending Hide back to 0.1 s ahead, so the prompt stays while Show keeps
    /// being called and clears shortly after it stops.
    /// </summary>
    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Talk"), this.InteractKey().ToString());
        if (this.IsInvoking("Hide"))
        {
            this.CancelInvoke("Hide");
        }
        this.Invoke("Hide", 0.1f);
    }
    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
    
    /// <summary>
    /// Pays dialogue.currentPrice, or the item's list price when currentPrice is zero or less.
    /// </summary>
    public void OnBuy()
    {
        if (this.lookingAntiqueForBuy)
        {
            // An antique is paid for and taken away with the buyer.
            MoneyUI.instance.AddMoney(this.dialogue.currentPrice > 0 ? this.dialogue.currentPrice : this.lookingAntiqueForBuy.price);
            VFXManager.instance.OnPoof(this.lookingAntiqueForBuy.transform.position + Vector3.up);
            Destroy(this.lookingAntiqueForBuy.gameObject);
            VFXManager.instance.OnPoof(base.transform.position + Vector3.up);
            Destroy(base.gameObject);
            return;
        }

        if (this.lookingCarForBuy)
        {
            // For a car, OnSell runs first, then the agent resumes and the paid amount is stored
            // as the car's purchasePrice.
            this.lookingCarForBuy.OnSell();
        }

        this.navMeshAgent.isStopped = false;
        MoneyUI.instance.AddMoney(this.dialogue.currentPrice > 0 ? this.dialogue.currentPrice : this.lookingCarForBuy.price);
        if (this.lookingCarForBuy)
        {
            this.lookingCarForBuy.purchasePrice = dialogue.currentPrice > 0 ? this.dialogue.currentPrice : this.lookingCarForBuy.price;
        }
        AchievementManager.instance.AddStat("stat_sellcar");
        VFXManager.instance.OnPoof(this.lookingCarForBuy.transform.position + Vector3.up);
        // A car with save set is only deactivated; any other car is destroyed.
        if (this.lookingCarForBuy.save)
        {
            this.lookingCarForBuy.gameObject.SetActive(false);
        }
        else
        {
            Destroy(this.lookingCarForBuy.gameObject);
        }
        VFXManager.instance.OnPoof(base.transform.position + Vector3.up);
        Destroy(base.gameObject);
    }

    /// <summary>
    /// Ends the dialogue. If a mesh point lies within 10 units of the start, the buyer walks back
    /// and is destroyed on arrival. ForceDestroy also removes it after 5 s if it has not arrived.
    /// With no such point it is destroyed at once.
    /// </summary>
    public void GoBack()
    {
        this.dialogue.OnDialogueEnded();
        NavMeshHit navMeshHit;
        if (NavMesh.SamplePosition(this.startPosition, out navMeshHit, 10f, NavMesh.AllAreas))
        {
            this.OnDestinationReached = delegate()
            {
                Destroy(base.gameObject);
            };
            this.navMeshAgent.isStopped = false;
            this.navMeshAgent.SetDestination(this.startPosition);
            this.Invoke("ForceDestroy", 5f);
            return;
        }
        Destroy(base.gameObject);
    }

    /// <summary>
    /// Plays an emote through the EmoteIndex parameter and trigger, and leaves after 2 s so the
    /// animation shows first.
    /// </summary>
    public void OnFight()
    {
        this.animator.SetInteger("EmoteIndex", 25);
        this.animator.SetTrigger("Emote");
        this.Invoke("GoBack", 2f);
    }

    private void ForceDestroy()
    {
        Destroy(base.gameObject);
    }

    /// <summary>
    /// BuyerManager.Get sets just one of these two targets. Update and OnBuy check the antique
    /// first, while the price in Interact comes from the car whenever it is set.
    /// </summary>
    public CarStatus lookingCarForBuy;
    public Antique lookingAntiqueForBuy;
    
    private NavMeshAgent navMeshAgent;

    private Vector3 startPosition;
    /// <summary>
    /// One-shot callback for the next arrival; Update calls it and then clears it.
    /// </summary>
    public Action OnDestinationReached;
    [Range(5,15)]
    public int tolerance = 10;

    private Animator animator;
    public Dialogue dialogue;

    public Outlinable bodyOutline;
}
