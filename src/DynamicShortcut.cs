/*
 * Describes one home-screen shortcut and converts it to and from a flat JSON object by hand.
 * ToJson writes every field as an escaped string except icon, which it writes as the enum's
 * number. FromJson reads the pairs back with a small quote-driven state machine and routes each
 * one through SetProperty. StringHelpers handles the escaping in both directions.
 */
using System.Text;

[System.Serializable]
public class DynamicShortcut
{
	public string type;
	public UIApplicationShortcutIconType icon = UIApplicationShortcutIconType.None;
	public string image;
	public string title;
	public string subtitle;

	public string ToJson(){

		string icon =  ((int)this.icon).ToString();

		return string.Format("{{\"type\":\"{0}\",\"icon\":{1},\"image\":\"{2}\",\"title\":\"{3}\",\"subtitle\":\"{4}\"}}" , StringHelpers.ToJsonString(type) , icon , StringHelpers.ToJsonString(image) , StringHelpers.ToJsonString(title) , StringHelpers.ToJsonString(subtitle));
	}


	/// <summary>
	/// Names other than the five known ones are ignored. For icon, int.Parse throws FormatException
	/// if the value is not an integer.
	/// </summary>
	public static void SetProperty(DynamicShortcut shortcut , string propertyName , string propertyValue){
		
		switch(propertyName){

		case "type":
			shortcut.type = StringHelpers.FromJsonString(propertyValue);
			break;

		case "icon":
			shortcut.icon = (UIApplicationShortcutIconType)int.Parse(propertyValue);
			break;


		case "image":
			shortcut.image = StringHelpers.FromJsonString(propertyValue);
			break;

		case "title":
			shortcut.title = StringHelpers.FromJsonString(propertyValue);
			break;

		case "subtitle":
			shortcut.subtitle = StringHelpers.FromJsonString(propertyValue);
			break;


		}
	}

	public static DynamicShortcut FromJson(string json){

		DynamicShortcut dynamicShortcut = new DynamicShortcut ();

		//the icon property is an unquoted number, so quote it on the fly to parse every value the same way
		json = json.Replace ("\"icon\":" , "\"icon\":\"");
		// Closes the quote opened above: with icon 3, "icon":3,"image": becomes
		// "icon":"3","image":. This relies on icon being directly followed by image, as ToJson
		// writes it.
		json = json.Replace (",\"image\":" , "\",\"image\":");

		// State 0 waits for a name's opening quote, 1 collects the name, 2 waits for the value's
		// opening quote, and 3 collects the value and then applies it. Colons, commas and braces
		// are skipped in states 0 and 2.
		int state = 0;
		bool escaped = false;
		string propertyName = string.Empty;
		string propertyValue = string.Empty;
		StringBuilder builder = new StringBuilder ();


		char[] jsonChars = json.ToCharArray ();

		for (int i = 0; i < jsonChars.Length; i++) {

			switch (state) {
			case 0:

				if (jsonChars [i] == '"') {
					builder.Length = 0;
					state = 1;
				}
				break;

			case 1:
				// A quote after an escaping backslash is kept as text, backslash included;
				// FromJsonString later decodes the escape.
				if (jsonChars [i] == '"' && !escaped) {
					propertyName = builder.ToString ();
					builder.Length = 0;
					state = 2;
				} else {
					builder.Append (jsonChars [i]);
				}
				break;

			case 2:
				if (jsonChars [i] == '"') {
					builder.Length = 0;
					state = 3;
				}


				break;
			case 3:


				// Unknown names still get a full value read, so the parser stays in step with the
				// following pairs.
				if (jsonChars [i] == '"' && !escaped) {
					propertyValue = builder.ToString ();
					builder.Length = 0;
					state = 0;

					SetProperty (dynamicShortcut, propertyName , propertyValue);

				} else {
					builder.Append (jsonChars [i]);
				}
				break;
			default:
				break;
			}
			// A backslash escapes the next character unless it is itself escaped.
			escaped = !escaped && jsonChars [i] == '\\';

		}



		return dynamicShortcut;
	}

	public override string ToString ()
	{
		return ToJson ();
	}
}

public class StringHelpers
{

	/// <summary>
	/// Puts a leading backslash before backslash, quote and slash, and turns control characters
	/// into two-character escapes, so a"b/c becomes a\"b\/c. Null and empty both give an empty
	/// string.
	/// </summary>
	public static string ToJsonString(string s){

		if (s == null || s.Length == 0) {
			return string.Empty;
		}

		char c = '\0';
		int i;
		int len = s.Length;
		StringBuilder sb = new StringBuilder(len + 4);

		for (i = 0; i < len; i++) {
			c = s[i];
			switch (c) {
			case '\\':
			case '"':
				sb.Append('\\');
				sb.Append(c);
				break;
			case '/':

				sb.Append('\\');
				sb.Append(c);

				break;
			case '\b':
				sb.Append("\\b");
				break;
			case '\t':
				sb.Append("\\t");
				break;
			case '\n':
				sb.Append("\\n");
				break;
			case '\f':
				sb.Append("\\f");
				break;
			case '\r':
				sb.Append("\\r");
				break;
			default:
				sb.Append(c);
				break;
			}
		}
		return sb.ToString();
	
	}

	public static string FromJsonString(string s){

		if (s == null || s.Length == 0) {
			return string.Empty;
		}

		// Decodes each escape of ToJsonString, so a\"b\/c gives a"b/c and \n a newline.
		StringBuilder sb = new StringBuilder(s.Length);
		for (int i = 0; i < s.Length; i++) {
			char c = s[i];
			if (c == '\\' && i + 1 < s.Length) {
				c = s[++i];
				int escape = "btnfr".IndexOf(c);
				if (escape >= 0) {
					c = "\b\t\n\f\r"[escape];
				}
			}
			sb.Append(c);
		}
		return sb.ToString();
	}
}
