/*
 * Test button handler that, outside the editor, opens the store page for the configured app id
 * when the ViewApp button is clicked; other names are ignored.
 */
using UnityEngine;

public class AppstoreTestScene : MonoBehaviour 
{
	public string m_appID_IOS = "YOUR_IOS_APP_ID";
	public string m_appID_Android = "YOUR_ANDROID_APP_ID";

	public void OnButtonClick(string buttonName)
	{
		if(buttonName == "ViewApp")
		{
			if(!Application.isEditor)
				Singleton<AppstoreHandler>.Instance.openAppInStore(m_appID_Android);
			else
				Debug.Log("AppstoreTestScene:: Cannot view app in Editor.");
		}
	}
}
