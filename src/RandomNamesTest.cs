/*
 * Debug screen for RandomNames: Start initialises the name pool, a UI button calls getRandomName
 * to show one drawn name, and Update periodically rewrites the lists of available and used names.
 */
using UnityEngine;
using AlreNor.Services;
using UnityEngine.UI;
using System.Collections.Generic;
using AlreNor.Services.GameTools;
using AlreNor.Services.DevTools.Cache;

public class RandomNamesTest : MonoBehaviour
{
    public Text availableNamesText;
    public Text usedNamesText;
    public Text currentNameText;

    int currentFrames = 0;
    int framesToUpdateTexts = 10;

    void Start()
    {
        RandomNames.Init(1, TIME_UNIT.Minutes, 20, null, null);
    }

    void Update()
    {
        // Refreshes on frames 0, 10, 20 and so on, since currentFrames counts up from 0 and
        // framesToUpdateTexts is 10.
        if (currentFrames % framesToUpdateTexts == 0)
        {
            UpdateTexts();
        }
        currentFrames++;
    }

    public void getRandomName()
    {
        currentNameText.text = RandomNames.GetRandomName();
    }

    private void UpdateTexts()
    {
        availableNamesText.text = getString(RandomNames.availableNames);
        usedNamesText.text = getString(RandomNames.usedNames);
    }

    /// <summary>
    /// Puts a comma and a newline between neighbours and nothing after the last, so two names print
    /// on two lines with a comma after the first; an empty list yields an empty string.
    /// </summary>
    private string getString(List<string> l)
    {
        string str = string.Empty;
        for (int i = 0; i < l.Count; i++)
        {
            str += l[i];
            if (i < l.Count - 1)
            {
                str += ",\n";
            }
        }
        return str;
    }
}
