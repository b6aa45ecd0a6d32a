/*
 * Runs a cat that wanders the NavMesh, picks resting poses by time of day, grows hungry, and can
 * be fed or petted by the player. Update lets the agent move only while the animator is in a
 * Walk-tagged state. While the agent has no path, Update picks a pose every 20 seconds and a new
 * destination after a random delay. It drains hunger once the tutorial is complete and deactivates
 * the cat at zero. Interact starts a one-second hold whose outcome is feeding with the held item
 * or petting. Hunger is saved and loaded through SaveManager events under a key built from
 * catName.
 */
using System.Collections;
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;


public class Cat : MonoBehaviour, IInteractable
{
    private Animator animator;
    private NavMeshAgent navMeshAgent;
    public string catName = "Default";
    /// <summary>
    /// Scale tops out at 100 on feeding and drains 0.025 per second, so a full cat reaches zero
    /// after 4000 seconds; Usable, Interact and Show test it against 80, 40 and 30.
    /// </summary>
    public float hunger = 100;
    private float wanderTime = 0;
    private float wanderDelay = 10;
    /// <summary>
    /// The first wander waits 10 s; afterwards each delay is drawn between 10 and 85 s.
    /// </summary>
    private float lastStateChangeTime = 0;
    
    /// <summary>
    /// Matched against the held item's pickableName and looked up as keys in the Items table for
    /// the Wants prompt.
    /// </summary>
    public List<string> wantItemNames = new List<string>();

    private bool IsIdle()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle");
    }
    private bool IsWalk()
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsTag("Walk");
    }

    /// <summary>
    /// The agent counts as stopped below 0.2 units per second.
    /// </summary>
    private bool IsStopped()
    {
        return navMeshAgent.velocity.magnitude < 0.2f;
    }
    
    void Start()
    {
        // Subscribed in Start and unsubscribed in OnDestroy.
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
        navMeshAgent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
    }

    void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    void OnSave()
    {
        // Cats sharing a catName share one save key.
        ES3.Save<float>("Cat_"+catName+"_Hunger",hunger);
    }
    void OnLoad()
    {
        // The current hunger is the fallback when no saved value exists.
        hunger = ES3.Load<float>("Cat_"+catName+"_Hunger",hunger);
    }

    // Update is called once per frame
    void Update()
    {
        // Animation drives movement: the agent halts whenever the animator is outside a
        // Walk-tagged state.
        navMeshAgent.isStopped = !(IsWalk());
        if (!navMeshAgent.hasPath)
        {
            
            // Poses change at most every 20 s: sleep at night, otherwise a random choice of lie,
            // sit or neither.
            if (Time.time > lastStateChangeTime + 20)
            {
                lastStateChangeTime = Time.time;
                if (EnviroSkyMgr.instance.IsNight())
                {
                    animator.SetBool("Sleep",true);
                    animator.SetBool("Lie",false);
                    animator.SetBool("Sit",false);
                }
                else
                { 
                    animator.SetBool("Sleep",false);
                    // With int arguments Range returns 0 to 99: 61–99 lies, 31–60 sits, 0–30 sets
                    // neither.
                    float r = Random.Range(0, 100);
                    animator.SetBool("Lie",r>60);
                    animator.SetBool("Sit",r>30 && r <= 60);
                }
            }
            
            // wanderTime is refreshed every frame while a path exists, so the delay counts from
            // when the cat stops having one.
            if (Time.time>wanderTime + wanderDelay)
            {
                wanderTime = Time.time;
                wanderDelay = Random.Range(10f, 85f);
                // A cat under 30 hunger, while UIManager has a nearestStation, heads for a random
                // point within 10 units of the player.
                if (UIManager.instance.nearestStation && hunger < 30)
                {
                    navMeshAgent.SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent,SUPERCharacterAIO.instance.transform.position,10));
                }
                else if(Vector3.Distance(transform.position,StationManager.GetNearest(transform.position,1000).transform.position)> 70)
                {
                    // When the nearest station found within 1000 units is more than 70 away, the
                    // cat wanders within 40 units of that station.
                    navMeshAgent.SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent,StationManager.GetNearest(transform.position,1000).transform.position,40));
                }
                else
                {
                    navMeshAgent.SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent,40));
                }
            }
            
            animator.SetBool("Idle",true);
        }
        else
        {
            wanderTime = Time.time;
            animator.SetBool("Idle",false);
            animator.SetBool("Sleep",false);
            animator.SetBool("Lie",false);
            animator.SetBool("Sit",false);
        }

        // Hunger is frozen until the tutorial is complete.
        if (!TutorialManager.instance.IsCompleted())
        {
            return;
        }
        hunger -= Time.deltaTime*0.025f;
        if (hunger <= 0)
        {
            // Deactivation does not run OnDestroy, so the cat stays subscribed to the save events.
            gameObject.SetActive(false);
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        if (enabled)
        {
            // Not usable while the animator is in a Disable-tagged state.
            return !animator.GetCurrentAnimatorStateInfo(0).IsTag("Disable");
        }

        return false;
    }

    public void Interact()
    {
        // A cat under 80 starts the hold only when the held item is one it wants; a fuller cat
        // always starts it.
        if (hunger < 80)
        {
            if (Pickable.current&&wantItemNames.Contains(Pickable.current.pickableName))
            {
                StartCoroutine(Hold());
            }
        }
        else
        {
            StartCoroutine(Hold());
        }
    }
    
    float t = 0;
    /// <summary>
    /// Same hold pattern as the other interactables: one second of held key with the slider
    /// mirroring t.
    /// </summary>
    IEnumerator Hold()
    {
        
        t = 0;
        while (t<1f && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1f)
        {
            
            // Only a cat under 80 hunger eats; a full one is petted whatever the player holds.
            if (hunger < 80 && Pickable.current&&wantItemNames.Contains(Pickable.current.pickableName))
            {
                animator.SetTrigger("Eat");

                // If no grocery data matches, the Eat trigger has already fired but hunger and the
                // held item stay unchanged.
                var grocery = GroceryManager.instance.GetGroceryData(Pickable.current.pickableName);
                if (grocery!=null)
                {
                    // A copy spawns 0.4 m in front, loses its Pickable and any GroceryObject so it
                    // cannot be taken, and is destroyed after 3 s.
                    Rigidbody ingredientRb = Instantiate(grocery.spawnObject, transform.position+transform.forward*0.4f, Quaternion.identity).GetComponent<Rigidbody>();
                    Destroy(ingredientRb.GetComponent<Pickable>());
                    if (ingredientRb.GetComponent<GroceryObject>())
                    {
                        Destroy(ingredientRb.GetComponent<GroceryObject>());
                    }
                    Destroy(ingredientRb.gameObject,3);
                    hunger = 100;
                    // The player's held item is consumed.
                    Destroy(Pickable.current.gameObject);
                }
            }
            else
            {
                // Petting plays a meow and sets the Cat achievement on every completed hold.
                animator.SetTrigger("Pet");
                SoundManager.instance.PlaySound(SoundManager.SoundType.Meow);
                AchievementManager.instance.SetAchievement("Cat");
            }
        }
    }

    public void Show()
    {
        if (hunger < 80)
        {
            if (Pickable.current&&wantItemNames.Contains(Pickable.current.pickableName))
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Hold to Feed"),InteractKey().ToString());
            }
            else
            {
                // Builds a comma-joined list of localized item names with no spaces, e.g. two
                // items give A,B.
                string s = "";
                for (int i = 0;i < wantItemNames.Count;i++)
                {
                    s += string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("Items",wantItemNames[i]));
                    if (i < wantItemNames.Count - 1)
                    {
                        s += ",";
                    }
                }
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Wants"),s);
            }
           
        }
        else
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Hold to Pet"),InteractKey().ToString());
        }
        // Second line by tier: under 40 Hungry, 40 to under 80 Little Hungry, 80 or more Not
        // Hungry.
        if (hunger < 40)
        {
            UIManager.instance.secondInteractText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI","Hungry");
        }
        else if(hunger<80)
        {
            UIManager.instance.secondInteractText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI","Little Hungry");
        }
        else
        {
            UIManager.instance.secondInteractText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI","Not Hungry");
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide",0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
        UIManager.instance.secondInteractText.text = "";
    }
}
