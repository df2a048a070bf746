/*
 * Hub scene controller: InitScene drops the scene's own camera in favour of the main camera,
 * enables the hub page controller and plays the Open animation; Close plays the Close animation
 * and destroys this object after a 0.7 delay.
 */
using AlreNor.Services.GameTools;
using AlreNor.Tools.Unity;
using UnityEngine;
using UnityEngine.Video;
using AlreNor.Hub;
using AlreNor.Services.DevTools;

using RSG;

using AlreNor.Tools.Extensions;

using AlreNor.Services.MetaGame.Shop;


namespace AlreNor.Template
{
	public class SceneController : ASceneController
	{
		[SerializeField] Camera SceneCamera;
		[SerializeField] Canvas[] canvases;

		[SerializeField] Animator anim = null;
		[SerializeField] VideoPlayer loaderPlayer;

		[SerializeField] HubPageController hubPageContoller;

		public override void InitScene()
		{
			Destroy(SceneCamera.gameObject);
			// The loader video is pointed at Camera.main because SceneCamera is destroyed just
			// above.
			loaderPlayer.targetCamera = Camera.main;
			
			hubPageContoller.enabled = true;
			Open();
		}
		
		protected void Open()
		{
			anim.SetTrigger("Open");
		}

		public void Close()
		{
			anim.SetTrigger("Close");
			Sequence.Run(() =>
			{
				//Some bug avoidance, when scene is destroyed during transition.
				if (!this) return;

				Destroy(gameObject);
			}, 0.7f);
		}
	}
}
