/*
 * A small test value for the data-save test screen: a flag and a text, stored as JSON by Json.NET
 * (the constructor's parameter names match the fields, so it reads back) and printed by ToString.
 */
public class MyClass
{
    public bool isPublic;
    public string text;

    public MyClass(bool isPublic, string text)
    {
        this.isPublic = isPublic;
        this.text = text;
    }

    public override string ToString()
    {
        return "MyClass(isPublic: " + isPublic + ", text: " + text + ")";
    }
}
