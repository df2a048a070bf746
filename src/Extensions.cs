/*
 * Static extension helpers. The list and array pickers return default(T) when empty, and the
 * shuffles swap items in place, with copying variants built on top of them. Transform setters read
 * a vector, change one component and write it back. CountTo drives an eased coroutine on
 * MainThreadExecutor.instance using real time, and both MoveTo overloads are built on the float
 * CountTo. ExecuteWithDelay and Wait instead run on the caller's own MonoBehaviour.
 */
using static AlreNor.Services.GameTools.Easings;
using AlreNor.Tools.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

	public static class Extensions {

		/// <summary>
		/// Range with int arguments excludes its maximum, so the index is always 0 to Length-1. An
		/// empty array yields default(T), which looks the same as a stored default value.
		/// </summary>
		public static T Random<T>(this T[] array){
			return array.Length > 0 ? array[UnityEngine.Random.Range(0, array.Length)] : default(T);
		}

		public static T Random<T>(this List<T> array){
			return array.Count > 0 ? array[UnityEngine.Random.Range(0, array.Count)] : default(T);
		}

		public static T Last<T>(this List<T> array){
			return array.Count > 0 ? array[array.Count - 1] : default (T);
		}

		public static T Last<T>(this T[] array){
			return array.Length > 0 ? array[array.Length - 1] : default (T);
		}

		public static T First<T>(this List<T> array){
			return array.Count > 0 ? array[0] : default (T);
		}

		public static T First<T>(this T[] array){
			return array.Length > 0 ? array[0] : default (T);
		}

		/// <summary>
		/// This is a Fisher–Yates shuffle. Next(count + 1) returns a value from 0 to count, so with
		/// 3 items it first swaps slot 2 with any of slots 0–2, then swaps slot 1 with slot 0 or 1.
		/// It uses System.Random, so UnityEngine.Random seeding does not affect the result.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)  
		{  
			var rnd = new System.Random();
			var count = list.Count;  
			while (count > 1) {  
				count--;  
				var index = rnd.Next (count + 1);  
				var value = list [index];  
				list [index] = list [count];  
				list [count] = value;  
			}  
		}

		public static void Shuffle<T>(this T[] list)  
		{  
			var rnd = new System.Random();
			var count = list.Length;  
			while (count > 1) {  
				count--;  
				var index = rnd.Next (count + 1);  
				var value = list [index];  
				list [index] = list [count];  
				list [count] = value;  
			}  
		}

		public static List<T> Shuffled<T>(this List<T> list)  
		{  
			// GetRange makes a shallow copy, so the caller's list keeps its order while the copy
			// is shuffled.
			var copy = list.GetRange(0, list.Count);
			copy.Shuffle ();
			return copy;
		}  

		public static T[] Shuffled<T>(this T[] list)  
		{
			// Clone also makes a shallow copy, so element objects are shared with the original
			// array.
			var copy = (T[])list.Clone ();
			copy.Shuffle ();
			return copy;
		}  


		/// <summary>
		/// Logs as a warning in the form "[3]: a, b, c", with no trailing separator.
		/// </summary>
		public static void Print<T>(this List<T> list){
			var text = "[" + list.Count + "]: ";

			for (int i = 0; i < list.Count; i++) {
				text += list[i];
				if(i < list.Count - 1){
					text += ", ";
				}
			}

			Debug.LogWarning (text);
		}

		public static void Print<T>(this T[] list){
			var text = "[" + list.Length + "]: ";

			for (int i = 0; i < list.Length; i++) {
				text += list[i];
				if(i < list.Length - 1){
					text += ", ";
				}
			}

			Debug.LogWarning (text);
		}

		/// <summary>
		/// Every pair, including the last, is followed by ", ", and a null value makes ToString
		/// throw NullReferenceException.
		/// </summary>
		public static void Print<T,U>(this Dictionary<T,U> dict){
			var keys = dict.Keys.ToArray();
			var text = string.Empty;

			foreach(var key in keys){
				text += key.ToString() + ": " + dict[key].ToString () + ", ";
			}

			Debug.LogWarning (text);
		}

		/// <summary>
		/// Unity's overloaded == returns true both for a real null and for a destroyed object.
		/// </summary>
		public static bool IsDestroyed(this GameObject gameObject)
		{
			return gameObject == null;
		}

		public static void ForAllChildren(this GameObject go, Action<Transform> action){
			go.transform.ForAllChildren (action);
		}

		/// <summary>
		/// Enumerating a Transform yields only its direct children, so grandchildren are never
		/// visited.
		/// </summary>
		public static void ForAllChildren(this Transform t, Action<Transform> action){
			foreach(Transform childT in t){
				action(childT);
			}
		}

		public static GameObject FindChildWithName(this GameObject go, string name){
			var t = go.transform.FindChildWithName (name);
			return t == null ? null : t.gameObject;
		}

		/// <summary>
		/// Returns the first direct child whose name matches exactly, or null if there is none; the
		/// search does not descend further.
		/// </summary>
		public static Transform FindChildWithName(this Transform t, string name){
			foreach(Transform childT in t){
				if(childT.gameObject.name == name){
					return childT;
				}
			}
			return null;
		}

		public static void SetScale(this GameObject go, float scale){
			go.transform.SetScale (scale);
		}

		public static void SetScale(this Transform t, float scale){
			// Only this overload checks for null; the other setters dereference t directly.
			if (t == null) {
				return;
			}
			// localScale returns a copy of the struct, so changes only take effect when the whole
			// vector is assigned back.
			var s = t.localScale;
			s.x = s.y = s.z = scale;
			t.localScale = s;
		}

		public static void SetScaleX(this GameObject go, float scaleX){
			go.transform.SetScaleX (scaleX);
		}

		public static void SetScaleX(this Transform t, float scaleX){
			var s = t.localScale;
			s.x = scaleX;
			t.localScale = s;
		}

		public static void SetScaleY(this GameObject go, float scaleY){
			go.transform.SetScaleY (scaleY);
		}

		public static void SetScaleY(this Transform t, float scaleY){
			var s = t.localScale;
			s.y = scaleY;
			t.localScale = s;
		}

		public static void SetScaleZ(this GameObject go, float scaleZ){
			go.transform.SetScaleZ (scaleZ);
		}

		public static void SetScaleZ(this Transform t, float scaleZ){
			var s = t.localScale;
			s.z = scaleZ;
			t.localScale = s;
		}

		public static void SetPosition(this GameObject go, Vector3 pos){
			go.transform.position = pos;
		}

		public static void SetPosition(this Transform t, Vector3 pos){
			t.position = pos;
		}

		public static void SetPositionX(this GameObject go, float posX){
			go.transform.SetPositionX (posX);
		}

		public static void SetPositionX(this Transform t, float posX){
			// This sets world position; the SetLocalPosition family sets localPosition relative to
			// the parent.
			var s = t.position;
			s.x = posX;
			t.position = s;
		}

		public static void SetPositionY(this GameObject go, float posY){
			go.transform.SetPositionY (posY);
		}

		public static void SetPositionY(this Transform t, float posY){
			var s = t.position;
			s.y = posY;
			t.position = s;
		}

		public static void SetPositionZ(this GameObject go, float posZ){
			go.transform.SetPositionZ (posZ);
		}

		public static void SetPositionZ(this Transform t, float posZ){
			var s = t.position;
			s.z = posZ;
			t.position = s;
		}

		public static void SetLocalPosition(this GameObject go, Vector3 pos){
			go.transform.localPosition = pos;
		}

		public static void SetLocalPosition(this Transform t, Vector3 pos){
			t.localPosition = pos;
		}

		public static void SetLocalPositionX(this GameObject go, float posX){
			go.transform.SetLocalPositionX (posX);
		}

		public static void SetLocalPositionX(this Transform t, float posX){
			var s = t.localPosition;
			s.x = posX;
			t.localPosition = s;
		}

		public static void SetLocalPositionY(this GameObject go, float posY){
			go.transform.SetLocalPositionY (posY);
		}

		public static void SetLocalPositionY(this Transform t, float posY){
			var s = t.localPosition;
			s.y = posY;
			t.localPosition = s;
		}

		public static void SetLocalPositionZ(this GameObject go, float posZ){
			go.transform.SetLocalPositionZ (posZ);
		}

		public static void SetLocalPositionZ(this Transform t, float posZ){
			var s = t.localPosition;
			s.z = posZ;
			t.localPosition = s;
		}

		public static void SetTimeScale(this float timeScale){
			Time.timeScale = timeScale;
			// Scaling the fixed step keeps the number of physics steps per real second constant:
			// at timeScale 0.5, the step is 0.01 of game time, and game time advances 0.5 per real
			// second, so there are still 50 steps per real second.
			Time.fixedDeltaTime = 0.02f * timeScale;
		}

		public static void CountTo(this int start, int target, float duration, Action<int> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear){
			// The coroutine is owned by MainThreadExecutor.instance rather than by the caller, and
			// no handle is returned, so it cannot be stopped from here.
			MainThreadExecutor.instance.StartCoroutine (SubCountTo(start, target, duration, stepAction, finishAction, easing));
		}

		static IEnumerator SubCountTo(int start, int target, float duration, Action<int> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear){
			var diff = target - start;
			var startVal = start;
			// realtimeSinceStartup ignores Time.timeScale, so counting continues even while the
			// game is paused.
			var startTime = Time.realtimeSinceStartup;
			var runTime = 0f;
			// If duration is 0 or less the loop never runs, and because a coroutine runs
			// synchronously up to its first yield, stepAction(target) and finishAction fire inside
			// the CountTo call itself.
			while(runTime < duration){
				var val = runTime / duration;
				val = val.Interpolate (easing);
				// The int cast truncates toward zero; for example, start 0, target 10 and an eased
				// value of 0.55 report 5. The exact target is therefore only guaranteed by the
				// step call after the loop.
				start = (int)(startVal + val * diff);
				stepAction (start);
				yield return null;
				// Each frame's real elapsed time is added, so runTime reaches duration within
				// about one frame of the real deadline.
				runTime += (Time.realtimeSinceStartup - startTime);
				startTime = Time.realtimeSinceStartup;
			}
			stepAction (target);
			if (finishAction != null) {
				finishAction ();
			}
		}

		public static void CountTo(this float start, float target, float duration, Action<float> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear){
			MainThreadExecutor.instance.StartCoroutine (SubCountTo(start, target, duration, stepAction, finishAction, easing));
		}

		static IEnumerator SubCountTo(float start, float target, float duration, Action<float> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear){
			var diff = target - start;
			var startVal = start;
			var startTime = Time.realtimeSinceStartup;
			var runTime = 0f;
			while(runTime < duration){
				var val = runTime / duration;
				val = val.Interpolate (easing);
				// Same flow as the int version but without truncation, so intermediate values are
				// fractional.
				start = startVal + val * diff;
				stepAction (start);
				yield return null;
				runTime += (Time.realtimeSinceStartup - startTime);
				startTime = Time.realtimeSinceStartup;
			}
			stepAction (target);
			if (finishAction != null) {
				finishAction ();
			}
		}

		public static void MoveTo(this Vector2 start, Vector2 target, float duration, Action<Vector2> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear){
			// diff is computed once and start is captured by value, so later changes to the
			// caller's vectors do not affect the motion; for example, start (0, 0), target (4, 2)
			// and an eased value of 0.5 give (2, 1).
			var diff = target - start;
			0f.CountTo (1f, duration, val => {
				stepAction (start + diff * val);
			}, finishAction, easing);
		}

		/// <summary>
		/// Multiplies component by component rather than taking a dot or cross product.
		/// </summary>
		public static Vector2 Multiply(this Vector2 a, Vector2 b){
			return new Vector2 (a.x * b.x, a.y * b.y);
		}

		public static void MoveTo(this Vector3 start, Vector3 target, float duration, Action<Vector3> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear){
			var diff = target - start;
			0f.CountTo (1f, duration, val => {
				stepAction (start + diff * val);
			}, finishAction, easing);
		}

		public static Vector3 Multiply(this Vector3 a, Vector3 b){
			return new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static bool IsDestroyed(this MonoBehaviour mono)
		{
			// The component is checked before gameObject is read, so the short-circuit avoids
			// touching gameObject on a destroyed component.
			return mono == null || mono.gameObject == null || mono.gameObject.IsDestroyed ();
		}

		public static void ExecuteWithDelay(this MonoBehaviour mono, float delay, Action action, bool usesRealTime = false){
			// The coroutine belongs to mono, so destroying or deactivating it stops the wait and
			// the action never runs.
			mono.StartCoroutine (subExecuteWithDelay (delay, action, usesRealTime));
		}

		static IEnumerator subExecuteWithDelay(float delay, Action action, bool usesRealTime = false){
			// With delay 0 or less, the action runs synchronously inside the ExecuteWithDelay
			// call; WaitForSeconds follows timeScale, while WaitForSecondsRealtime does not.
			if (delay > 0) {
				if (usesRealTime) {
					yield return new WaitForSecondsRealtime (delay);
				} else {
					yield return new WaitForSeconds (delay);
				}
			}

			action ();
		}

		public static void Wait(this MonoBehaviour mono, Func<bool> f, Action a){
			mono.StartCoroutine (SubWait (f, a));
		}

		static IEnumerator SubWait(Func<bool> f, Action a){
			// f is checked immediately and then once per frame, so if it is already true, a runs
			// inside the Wait call.
			while (!f ()) {
				yield return null;
			}
			a ();
		}

		public static bool IsTouchOverUIObject(this EventSystem es)
		{
			var m_PointerEventData = new PointerEventData(EventSystem.current);
			m_PointerEventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			{
				List<RaycastResult> results = new List<RaycastResult>();
				// The raycast uses EventSystem.current and the mouse position, and returns every
				// UI hit under that point.
				EventSystem.current.RaycastAll(m_PointerEventData, results);

				foreach (RaycastResult result in results)
				{
					// Only an active hit that has a Button counts, so hits on plain panels or
					// images return false.
					if (result.gameObject.activeInHierarchy && result.gameObject.GetComponent<Button> () != null)
					{
						return true;
					}
				}
				return false;
			}
		}

		public static void SetAndStretchToParentSize(this RectTransform _mRect) 
		{
			_mRect.anchoredPosition = Vector2.zero;
			_mRect.anchorMin = new Vector2(0, 0);
			_mRect.anchorMax = new Vector2(1, 1);
			_mRect.pivot = new Vector2 (0.5f, 0.5f);
			_mRect.offsetMin = new Vector2 (_mRect.offsetMin.x, 0);
			_mRect.offsetMax = new Vector2 (_mRect.offsetMax.x, 0);
			// With anchors stretched from 0 to 1, a zero sizeDelta makes the rect exactly the size
			// of its parent.
			_mRect.sizeDelta = Vector2.zero;
		}
	}
