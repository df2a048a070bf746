/*
 * Each time this object is enabled, it raises the race rewarded multiplier and shows the new value
 * after an "x".
 */
using TMPro;
using UnityEngine;

public class RewardedMultiplierTextSetter : MonoBehaviour
{
    public TextMeshProUGUI text;

    private void OnEnable()
    {
        SerializedSingleton<RaceGhostsManager>.Instance.IncrementRewardedMultiplier();
        text.text = "x" + SerializedSingleton<RaceGhostsManager>.Instance.GetRewardedMultiplier();
    }
}
