/*
 * Tests small UI scripts one at a time on objects built in code with Make, driving them by running
 * frames or by invoking their events directly. Scroll maps the content's vertical offset to a
 * clamped scrollbar value, MenuButtonsMove shifts buttons against a scroll rect's content,
 * ButtonToggleColor recolours its targets on select and deselect, and the smile lists map indices
 * and strings to textures with clamping. Message is followed through its show, change and hide
 * sequence, whose timing rests on the 0.5-second clips that MakeMessage gives its Animation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class EngineScriptsTests : EngineTest
{
    [Fact]
    public void ScrollbarFollowsTheContentClamped()
    {
        var content = Make<RectTransform>("Content");
        // With the rect given as (100, 200), an offset of 50 gives 50 / 200 = 0.25, while 500
        // clamps to 1 and -30 to 0.
        content.rect = new Rect(100, 200);
        var bar = Make<Scrollbar>("Bar");
        Make<Scroll>("Scroll", null, s => { s.scrollbar = bar; s.rectTransform = content; });
        Engine.RunFrame(0.1f);
        Assert.Equal(0f, bar.value);
        content.localPosition = new Vector3(0, 50, 0);
        Engine.RunFrame(0.1f);
        Assert.Equal(0.25f, bar.value, 3);
        content.localPosition = new Vector3(0, 500, 0);
        Engine.RunFrame(0.1f);
        Assert.Equal(1f, bar.value);
        content.localPosition = new Vector3(0, -30, 0);
        Engine.RunFrame(0.1f);
        Assert.Equal(0f, bar.value);
    }

    [Fact]
    public void MenuButtonsMoveAgainstTheContentWhileEnabled()
    {
        var content = Make<RectTransform>("Content");
        var scroll = Make<ScrollRect>("ScrollView", null, s => s.content = content);
        var a = Make<RectTransform>("A");
        var b = Make<RectTransform>("B");
        b.anchoredPosition = new Vector2(5, 5);
        // Buttons move from where they started by the content's y times -range: y 10 with range 2
        // gives -20, so A goes from (0, 0) to (0, -20) and B from (5, 5) to (5, -15).
        var move = Make<MenuButtonsMove>("Buttons", null, m => { m.scrollRect = scroll; m.buttonRects = new List<RectTransform> { a, b }; m.range = 2; });

        content.anchoredPosition = new Vector2(0, 10);
        scroll.onValueChanged.Invoke(Vector2.zero);
        Assert.Equal(new Vector2(0, -20), a.anchoredPosition);
        Assert.Equal(new Vector2(5, -15), b.anchoredPosition);

        // Once disabled, the script ignores later scroll events, so A stays where it was.
        move.gameObject.SetActive(false);
        content.anchoredPosition = new Vector2(0, 40);
        scroll.onValueChanged.Invoke(Vector2.zero);
        Assert.Equal(new Vector2(0, -20), a.anchoredPosition);
    }

    [Fact]
    public void ToggleColorPaintsEveryTargetOnSelection()
    {
        var text = Make<Text>("Label");
        var image = Make<Image>("Back");
        // The null entry checks that a missing target is skipped; a Toggle must come with the
        // script.
        var toggle = Make<ButtonToggleColor>("Toggle", null, t => t.target = new MaskableGraphic[] { text, null, image });
        Assert.NotNull(toggle.GetComponent<Toggle>());
        toggle.OnSelect(new BaseEventData(null));
        Assert.Equal(toggle.selectedColor, text.color);
        Assert.Equal(toggle.selectedColor, image.color);
        toggle.OnDeselect(new BaseEventData(null));
        // On deselect the Text gets a fixed grey while the Image takes deselectedColor.
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), text.color);
        Assert.Equal(toggle.deselectedColor, image.color);
    }

    [Fact]
    public void SmileListsClampAndFindTheirTextures()
    {
        var one = new Texture2D(1, 1);
        var two = new Texture2D(2, 2);
        var list = new ChatSmilesList2 { Smiles = new List<Texture2D> { one, two } };
        // Indices clamp into the list: 5 gives the last smile and -3 the first; numeric strings
        // are parsed and clamped the same way.
        Assert.Same(two, list.GetSmile(5));
        Assert.Same(one, list.GetSmile(-3));
        Assert.Same(two, list.GetSmile("1"));
        Assert.Same(two, list.GetSmile("9"));
        Assert.Equal(1, list.GetSmileID(two));
        // A texture not in the list gives id 0, and a string that is no number a new 1-pixel-wide
        // texture.
        Assert.Equal(0, list.GetSmileID(new Texture2D(3, 3)));
        var blank = list.GetSmile("smile");
        Assert.Equal(1, blank.width);
        Assert.NotSame(one, blank);

        var empty = new ChatSmilesList1();
        // An empty list still returns a 1-pixel texture for both lookups.
        Assert.Equal(1, empty.GetSmile(0).height);
        Assert.Equal(1, empty.GetSmile("0").height);
    }

    /// <summary>
    /// Builds a hidden Message at (1, 2, 3) whose three clips each last 0.5 s, with a red child
    /// Text holding the template "+* coins".
    /// </summary>
    static Message MakeMessage(out Text text)
    {
        var go = new GameObject("Message");
        var anim = go.AddComponent<Animation>();
        foreach (var clip in new[] { "StartMessage", "ChangeMessage", "EndMessage" })
            anim.clips.Add(new AnimationState { name = clip, length = 0.5f });
        var label = new GameObject("Text");
        label.transform.SetParent(go.transform);
        text = label.AddComponent<Text>();
        text.text = "+* coins";
        text.color = new Color(1, 0, 0, 1);
        go.transform.localPosition = new Vector3(1, 2, 3);
        var message = go.AddComponent<Message>();
        message.Init();
        return message;
    }

    [Fact]
    public void MessageShowsChangesAndHides()
    {
        var message = MakeMessage(out var text);
        Assert.False(message.gameObject.activeSelf);

        // Show adds the offset to the starting position, (1, 2) + (10, 20), sets the z angle and
        // starts StartMessage.
        message.Show(false, new Vector2(10, 20), 15);
        Assert.True(message.gameObject.activeSelf);
        Assert.Equal(new Vector3(11, 22, 3), message.transform.localPosition);
        Assert.Equal(15, message.transform.eulerAngles.z);
        Assert.Equal("StartMessage", message.GetComponent<Animation>().LastPlayed);
        // Change fills the * in the template, so 50 gives "+50 coins"; with true it replaces the
        // whole text and plays ChangeMessage.
        message.Change("50");
        Assert.Equal("+50 coins", text.text);
        Frames(0.6f);
        Assert.True(message.isShowed);
        Assert.True(message.gameObject.activeSelf);
        message.Change("Perfect!", true);
        Assert.Equal("Perfect!", text.text);
        Assert.Equal("ChangeMessage", message.GetComponent<Animation>().LastPlayed);

        // Show with true restores the template text and colour, plays EndMessage once the 0.5 s
        // start clip is over, then hides the object with its text faded to alpha 0.
        message.Show(true, Vector2.zero);
        Assert.Equal("+* coins", text.text);
        Assert.Equal(new Color(1, 0, 0, 1), text.color);
        Frames(0.6f);
        Assert.Equal("EndMessage", message.GetComponent<Animation>().LastPlayed);
        Frames(0.6f);
        Assert.False(message.gameObject.activeSelf);
        Assert.Equal(0f, text.color.a, 3);
    }

    [Fact]
    public void HideBeforeTheStartAnimationEndsWaitsForIt()
    {
        var message = MakeMessage(out var text);
        message.Show(false, Vector2.zero);
        Engine.RunFrame(0.1f);
        // Hide during the start clip is deferred: text changes are ignored, EndMessage waits for
        // StartMessage to end at 0.5 s, and the object hides after the end clip.
        message.Hide();
        message.Change("ignored");
        Assert.Equal("+* coins", text.text);
        Assert.Equal("StartMessage", message.GetComponent<Animation>().LastPlayed);
        Frames(0.5f);
        Assert.Equal("EndMessage", message.GetComponent<Animation>().LastPlayed);
        Frames(0.6f);
        Assert.False(message.gameObject.activeSelf);
    }
}
