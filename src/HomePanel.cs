/*
 * A component with no fields or methods, so adding it changes nothing by itself.
 */
using UnityEngine;

public class HomePanel : MonoBehaviour
{
}
