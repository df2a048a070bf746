/*
 * Wraps the shortcut list in a {"shortcuts":[...]} object. Writing joins each shortcut's JSON with
 * commas; reading cuts off the wrapper and splits on the boundaries between objects.
 */
using System.Text;
using System.Collections.Generic;

[System.Serializable]
public class DynamicShortcutList
{
	public List<DynamicShortcut> shortcuts;


	public string ToJson(){

		StringBuilder builder = new StringBuilder("{\"shortcuts\":[" );


		// shortcuts must be set; an empty list gives {"shortcuts":[]}.
		for (int i = 0; i < shortcuts.Count; i++) {

			if (i > 0) {
				builder.Append (",");
			}
			builder.Append (shortcuts [i].ToJson ());

		}

		builder.Append ("]}");



		return builder.ToString ();

	}


	public static DynamicShortcutList FromJson(string json){

		List<DynamicShortcut> dynamicShortcuts = new List<DynamicShortcut> ();

		int len = "{\"shortcuts\":[".Length;

		// Input must start with exactly this prefix and end with ]}, with no whitespace; input
		// that is too short makes Substring throw.
		json = json.Substring (len, json.Length - len - 2);

		//now look for each shortcuts:
		if (json.Length > 0) {
			// Removes the first { and the last }, so {A},{B} becomes A},{B and splits into A and
			// B. DynamicShortcut.FromJson only needs the quotes inside each piece.
			json = json.Substring (1,json.Length - 2);

			string[] split = json.Split (new string[]{ "},{" }, System.StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < split.Length; i++) {

				dynamicShortcuts.Add ( DynamicShortcut.FromJson (split[i]));

			}
		}

		DynamicShortcutList dynamicShortcutList = new DynamicShortcutList ();
		dynamicShortcutList.shortcuts = dynamicShortcuts;

		return dynamicShortcutList;

	}
		
	public override string ToString ()
	{
		return ToJson ();
	}
}
