/*
 * Tests two scripts through the Play harness: pressing Escape makes ESCScript request the title
 * scene, and calling Atama shrinks its object's scale to zero.
 */
using UnityEngine;
using Xunit;
using static Play;

public class OtherScriptsTests
{
    [Fact]
    public void EscapeAsksForTheTitle()
    {
        Load("Empty");
        new GameObject("ESC").AddComponent<ESCScript>();
        // Five frames with no key confirm no scene is requested before Escape.
        Run(0.1f);
        Assert.Null(Loaded);
        Press(KeyCode.Escape);
        Assert.Equal("Title", Loaded);
    }

    [Fact]
    public void AtamaShrinksTheHeadToNothing()
    {
        AtamaScript atama = new GameObject("Atama").AddComponent<AtamaScript>();
        atama.Atama();
        Assert.Equal("(0.0, 0.0, 0.0)", atama.transform.localScale.ToString());
    }
}
