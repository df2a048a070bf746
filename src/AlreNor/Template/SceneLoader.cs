/*
 * Loads the AlreNorHUB scene additively on start, keeping the current scene, and on completion
 * looks the scene up by name and reads the transform of its first root object.
 */
using AlreNor.Services.GameTools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using RSG;
using UnityEngine.UI;

namespace AlreNor.Template
{
    public class SceneLoader : MonoBehaviour
    {
        private void Start()
        {
            var result = SceneManager.LoadSceneAsync("AlreNorHUB", LoadSceneMode.Additive);
            result.completed += (res) =>
            {
                Scene hubScene = SceneManager.GetSceneByName("AlreNorHUB");
                
                Transform gameRoot = hubScene.GetRootGameObjects()[0].transform;
            };
        }
    }
}
