/*
 * A paid teleport for the player character. If the night restriction allows it, Interact deducts
 * price from MoneyUI.targetCount and moves the player to teleportTo. It then awards an achievement
 * for night-only teleporters and mutes or restores ambience according to stopMusic. Show either
 * explains the night restriction or shows the use prompt with the price, each cleared by a 0.1
 * second timer.
 */
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using UnityEngine;
using SUPERCharacter;
using UnityEngine.Localization.Settings;

public class Teleporter : MonoBehaviour, IInteractable
{
    public Transform teleportTo;
    public bool onlyNight;
    public bool stopMusic;
    public int price = 50;

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    public void Interact()
    {
        // During the day a night-only teleporter refuses silently here, and Show tells the player
        // why.
        if (onlyNight && !EnviroSkyMgr.instance.IsNight())
        {
            return;
        }
        
        // Without enough money nothing happens, and no message is sent.
        if (MoneyUI.instance.targetCount >= price)
        {
            MoneyUI.instance.targetCount -= price;
            // The CharacterController is disabled around the move so it does not override the
            // direct position change. It is re-enabled afterwards.
            SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = false;
            SUPERCharacterAIO.instance.transform.position = teleportTo.position;
            SUPERCharacterAIO.instance.transform.rotation = teleportTo.rotation;
            // The camera script's target rotation is overwritten too, so the view keeps the
            // destination heading instead of turning back.
            Demo_FirstPersonCamera.instance.m_CharacterTargetRot = teleportTo.rotation;
            SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = true;
            
            if (onlyNight)
            {
                AchievementManager.instance.SetAchievement("Visit Night Club");
            }

            if (stopMusic)
            {
                if (MusicPlayer.instance)
                {
                    MusicPlayer.instance.Stop();
                }
                // stopMusic teleporters mute the ambience, and every other teleporter sets it back
                // to full volume, so any normal teleport undoes the mute.
                SoundManager.instance.ambianceAudioSource.volume = 0;
            }
            else
            {
                SoundManager.instance.ambianceAudioSource.volume = 1;
            }
        }
    }
    
    public void Show()
    {
        if (onlyNight && !EnviroSkyMgr.instance.IsNight())
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You must come at night.");
            if (IsInvoking("Hide"))
            {
                CancelInvoke("Hide");
            }

            Invoke("Hide", 0.1f);

            return;
        }
        
        UIManager.instance.interactText.text = string.Format(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), 
            InteractKey().ToString()) + "\n" + (price > 0 ? price.ToString() + "$" : "");
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }

        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
