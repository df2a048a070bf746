/*
 * Static quick-action entry points that report no support. GetSupportState always returns
 * NoSupport, and the dynamic-shortcut calls ignore their argument and return new empty lists.
 * GetShortcut returns the static field, which ClearShortcut sets to null.
 */
using UnityEngine;

public class QuickActionsPlugin : MonoBehaviour{
	#region Android Code
	private static QuickAction shortcut;
	#endregion

	public static QuickAction GetShortcut (){

		return shortcut;

	}



	#region iOS Code
	public static QuickActionSupportState GetSupportState (){

		return QuickActionSupportState.NoSupport;

	}

	public static void ClearShortcut (){
		shortcut = null;


	}

	public static System.Collections.Generic.List<DynamicShortcut> SetDynamicShortcuts(System.Collections.Generic.List<DynamicShortcut> shortcuts){		

		return new System.Collections.Generic.List<DynamicShortcut>();
	}

	public static System.Collections.Generic.List<DynamicShortcut> GetDynamicShortcuts(){

		return new System.Collections.Generic.List<DynamicShortcut> ();

	}
	#endregion
}
