/*
 * A serializable record of plain float and int fields with no behaviour of its own, so Unity can
 * serialize it.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;

[Serializable]
public class Coin
{
    public string name;
    public float value;
    public float changeRateMin;
    public float changeRateMax;
    public float minValue;
    public float maxValue;
    public int haveAmount;
    public float oldValue;
}
