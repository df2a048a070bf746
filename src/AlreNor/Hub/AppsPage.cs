/*
 * After init, waits until the feature image stops loading, then fetches the other apps and
 * instantiates one line per app into the grid. It then grows the list height to fit, reveals the
 * container and hides the loader.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame.HubApps;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using AlreNor.Services.MetaGame.CrossPromotion;

namespace AlreNor.Hub
{
    public class AppsPage : AbstractPage
    {
        [SerializeField]
        AppLineBehaviour AppIconPrefab;

        [SerializeField]
        RectTransform AppList;

        [SerializeField]
        GameObject AppContainer;

        [SerializeField]
        CrossPromotionBehaviour FeatureImage;

        public override string Name
        {
            get { return "Apps"; }
        }

        protected override void AfterInit()
        {
            Sequence.Create()
                .AddAction(WaitForFeature())
                .AddAction(() =>
                {
                    Canvas.ForceUpdateCanvases();
                    GlobalAppManager.GetOtherApps()
                        .ThenInMainThread(list =>
                        {
                            foreach (var info in list)
                            {
                                // Each line is parented to AppList at creation, then its local
                                // position and rotation are reset so the grid layout places it.
                                var line = Instantiate(AppIconPrefab, Vector3.zero, Quaternion.identity, AppList);
                                line.Init(info);
                                line.transform.localPosition = Vector3.zero;
                                line.transform.localRotation = Quaternion.identity;
                            }

                            var layout = AppList.GetComponent<GridLayoutGroup>();
                            var newSize = AppList.sizeDelta;
                            // Three apps per row; for example, 7 apps gives ceil(2.33) = 3 rows.
                            var rows = Mathf.CeilToInt(list.Count / 3f);
                            // Height is added to the existing sizeDelta. For 3 rows this is three
                            // cell heights, two spacings and the top padding.
                            newSize.y += layout.cellSize.y*rows + layout.spacing.y*(rows - 1) + layout.padding.top;
                            AppList.sizeDelta = newSize;
                            AppContainer.SetActive(true);
                            // Forces the canvas rebuild so the grid uses the new size before the
                            // loader disappears.
                            Canvas.ForceUpdateCanvases();
                            Loader.SetActive(false);
                        }).Catch(err =>
                        {
                            // On failure the loader stays visible and the container stays hidden.
                            Debug.LogError(err);
                        });
                })
                .Run();
        }

        IEnumerator WaitForFeature()
        {
            const float waitTime = 0.1f;
            WaitForSeconds wait = new WaitForSeconds(waitTime);
            // Polls every 0.1 s, reusing one WaitForSeconds instance.
            while (FeatureImage.IsLoading)
            {
                yield return wait;
            }
        }
    }
}
