/*
 * Checks a UIInput with a Username validator and a five-character limit: assigned text is filtered
 * and then cut, onChange fires once per real change, and a trailing newline submits through the
 * event listener.
 */
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class UIInputValidatorTests
{
    [Fact]
    public void TypedTextPassesTheValidatorAndEnterSubmits()
    {
        GameObject go = new GameObject("name input");
        UIInput input = go.AddComponent<UIInput>();
        input.characterLimit = 5;
        go.AddComponent<UIInputValidator>().logic = UIInputValidator.ValidationMode.Username;
        UnityHost.Frame();

        int changes = 0;
        GameObject submitted = null;
        input.onChange.Add(new EventDelegate(() => changes++));
        go.GetEventListener().onSubmit = g => submitted = g;

        // Usernames fold capitals to lower case and drop other characters; the limit cuts at 5.
        input.value = "Ab_c9!xyz";
        Assert.Equal("abc9x", input.value);
        Assert.Equal(1, changes);
        Assert.Null(submitted);

        // The newline acts as Enter: the value stays abc9x, so changes stays at 1, and onSubmit
        // receives the input's GameObject.
        input.value = "abc9x\n";
        Assert.Equal(1, changes);
        Assert.Same(go, submitted);
        Object.DestroyImmediate(go);
    }
}
