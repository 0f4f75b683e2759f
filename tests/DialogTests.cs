/*
 * Tests the credits panel and the shared dialog window. The credits test times the scroll with
 * Frames, then counts presses on the cheat area: the tenth turns on the debug overlay, and a later
 * DebugFacade.Init adds no second one. The dialog test shows two dialogs in a row and checks that
 * only the second one's text, button and callback remain.
 */
using System.Linq;
using Lorvizo.DebugModule;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DialogTests : EngineTest
{
    static GameObject Overlay()
    {
        return Engine.Roots.SingleOrDefault(r => r.name == "DebugOverlay");
    }

    [Fact]
    public void CreditsScrollAfterASecondAndTheTenthPressTurnsTheOverlayOn()
    {
        var credits = CreditsPanel.instance;
        credits.Show();
        Assert.Equal(1f, credits.Scroll.value);
        // The scroll waits a second before moving: still 1 after 0.9 s, near 0.5 after 11 s in
        // all, and 0 after 22 s, roughly 20 s from top to bottom.
        Frames(0.9f);
        Assert.Equal(1f, credits.Scroll.value);
        Frames(10.1f);
        Assert.InRange(credits.Scroll.value, 0.45f, 0.55f);
        Frames(11);
        Assert.Equal(0f, credits.Scroll.value);

        for (int i = 0; i < 9; i++) credits.PressCheat();
        Assert.Null(Overlay());
        credits.PressCheat();
        Assert.False(credits.gameObject.activeSelf);
        Assert.Equal(MCCheats.CreateCheats, DebugFacade.CustomAction);
        var overlay = Overlay();
        Assert.NotNull(overlay.GetComponent<HUDFPS>());
        Frames(1);
        Assert.Equal("10.0 FPS", overlay.GetComponentInChildren<Text>().text);

        // With the overlay already on, one press on the reopened panel changes nothing.
        DebugFacade.CustomAction = null;
        credits.Show();
        credits.PressCheat();
        Assert.True(credits.gameObject.activeSelf);
        Assert.Null(DebugFacade.CustomAction);
        DebugFacade.Init();
        Assert.Same(overlay, Overlay());
    }

    [Fact]
    public void DialogShowsItsTextAndClosesOnAPress()
    {
        int pressed = 0;
        Window.instance.Show("Warning!", "Please choose a different username", new ButtonInfo("OK", () => pressed++));
        // The second Show replaces the first: one active button, whose press runs only its own
        // callback, 10 and not 11, and closes the window.
        Window.instance.Show("Connection lost!", "Check your internet connection", new ButtonInfo("OK", () => pressed += 10, -1));
        var window = Window.instance;
        Assert.True(window.gameObject.activeSelf);
        Assert.Equal("Connection lost!", window.Title.text);
        Assert.Equal("Check your internet connection", window.Text.text);
        var buttons = window.Buttons.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
        Assert.Single(buttons);
        Assert.Equal("OK", buttons[0].GetComponentInChildren<Text>().text);
        buttons[0].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(10, pressed);
        Assert.False(window.gameObject.activeSelf);
    }
}
