/*
 * Only holds references to a PlayableDirector and two terrain objects.
 */
using UnityEngine;
using Steamworks;
using UnityEngine.Playables;

public class CompileShaders : MonoBehaviour
{
    public PlayableDirector Director;
    public GameObject NatureRendererTerrain;
    public GameObject UnityTerrain;
}
