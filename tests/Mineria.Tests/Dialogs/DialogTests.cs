/*
 * Drives dialogs the way a user would. A click is sent by invoking the UIEventListener onClick of
 * a child of "_bottomButtonContainer", and the back key by UIDialog.HandleBackButton, which
 * returns whether any dialog took it. The tests cover stacking order, button callbacks, queued
 * messages, pages inside a full-screen host, ItemGrid sub-list history and a popup button that
 * must survive a garbage collection.
 */
using System.Collections.Generic;
using GameHost.GUI.Dialog;
using Mineria.GUI;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class DialogTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every one. It empties the
    /// dialog stack left over from earlier tests and gives new dialogs a container under a UIRoot.
    /// </summary>
    public DialogTests()
    {
        UIDialog.ClearAllDialogs();
        GameObject container = new GameObject("dialogs");
        container.transform.parent = new GameObject("ui").AddComponent<UIRoot>().transform;
        DialogRoot.SetContainer(container);
    }

    static void Click(GameObject go)
    {
        UIEventListener.Get(go).onClick(go);
    }

    static GameObject Button(UIDialog dialog, int index)
    {
        // The index counts the container's children in order, so 0 is the first button.
        return dialog.GetChildObject("_bottomButtonContainer").transform.GetChild(index).gameObject;
    }

    [Fact]
    public void BackClosesTheFrontDialogAndReturnsToTheOneBelow()
    {
        ConfirmDialog first = ConfirmDialog.Alert("a", "first");
        ConfirmDialog second = ConfirmDialog.Alert("b", "second");

        // Back closes the dialog shown last, leaving the earlier one open.
        Assert.True(UIDialog.HandleBackButton());
        Assert.True(second.IsDisposed);
        Assert.False(first.IsDisposed);
        Assert.True(UIDialog.HandleBackButton());
        Assert.True(first.IsDisposed);
        // With no dialog left, back is not consumed.
        Assert.False(UIDialog.HandleBackButton());
    }

    [Fact]
    public void ConfirmDialogReportsTheButtonPressed()
    {
        List<int> pressed = new List<int>();
        int confirmed = 0;
        ConfirmDialog question = ConfirmDialog.ShowQuestion("title", "text");
        // The int callback receives the index of the pressed button. The parameterless one is not
        // called for button 1, but the second half shows it is called for button 0.
        question.fzp(new ConfirmDialog.ConfirmCallback(pressed.Add));
        question.fzp(() => confirmed++);
        Click(Button(question, 1));
        Assert.Equal(new[] { 1 }, pressed);
        Assert.Equal(0, confirmed);
        Assert.True(question.IsDisposed);

        // SetCallback returns the dialog itself, so it can be chained after ShowQuestion.
        question = ConfirmDialog.ShowQuestion("title", "text").SetCallback(pressed.Add);
        question.fzp(() => confirmed++);
        Click(Button(question, 0));
        Assert.Equal(new[] { 1, 0 }, pressed);
        Assert.Equal(1, confirmed);
    }

    [Fact]
    public void MessageBoxRunsItsActionOnlyWhenTheMessageIsTappedAndItsObserverOnClose()
    {
        int runs = 0, observed = 0;
        MessageBox box = MessageBox.Notify("text").SetObserver(() => observed++);
        box.AddAction(() => runs++);
        // Button 0 closes the box without running the added action.
        Click(Button(box, 0));
        Assert.True(box.IsDisposed);
        Assert.Equal(0, runs);
        // The observer count is checked only after 0.2 s of host time has run.
        UnityHost.Run(0.2f);
        Assert.Equal(1, observed);

        box = MessageBox.Alert("text");
        box.AddAction(() => runs++);
        // Tapping the message label itself runs the action and closes the box.
        Click(box.GetChildObject("_message"));
        Assert.True(box.IsDisposed);
        Assert.Equal(1, runs);
    }

    [Fact]
    public void QueuedMessagesShowOneAtATime()
    {
        MessageBox.Enqueue("one");
        MessageBox.Enqueue("two");
        // After two Enqueue calls only one box is found, and it shows the first text; the second
        // appears once the first is clicked away.
        MessageBox first = (MessageBox)UIDialog.GetFirstDialogOfType(typeof(MessageBox));
        Assert.Equal("one", first.GetChildComponent<UILabel>("_message").text);
        Click(Button(first, 0));
        MessageBox second = (MessageBox)UIDialog.GetFirstDialogOfType(typeof(MessageBox));
        Assert.Equal("two", second.GetChildComponent<UILabel>("_message").text);
        Click(Button(second, 0));
        Assert.Null(UIDialog.GetFirstDialogOfType(typeof(MessageBox)));
    }

    /// <summary>
    /// OnRemoved hides the page when another page is pushed after it and disposes it when nothing
    /// follows. GoBack shows it again and returns it as the page to display.
    /// </summary>
    sealed class Page : UIDialog, IHostedDialog, IHostedDialogBackAction
    {
        public UIDialog Dialog { get { return this; } }
        public IHostedDialogBackAction BackAction { get { return this; } }
        public bool OnBack(IHostingDialog host) { return true; }
        public void OnRemoved(IHostingDialog host, IHostedDialog next)
        {
            if (next != null) DialogObject.SetActive(false); else Dispose();
        }
        public IHostedDialog GoBack(IHostingDialog host, IHostedDialog child)
        {
            DialogObject.SetActive(true);
            return this;
        }
    }

    [Fact]
    public void FullScreenHostReturnsToThePreviousPage()
    {
        FullScreenDialog host = FullScreenDialog.ShowRed();
        Page first = UIDialog.CreateDialog<Page>(host, "Dialogs/FullScreenBlue");
        host.HostDialog(first);
        Page second = UIDialog.CreateDialog<Page>(host, "Dialogs/FullScreenBlue");
        host.HostDialog(second);
        // Hosting the second page hid the first through OnRemoved.
        Assert.False(first.DialogObject.activeSelf);

        // Closing the top page shows the previous one again while the host stays open.
        second.CloseDialog();
        Assert.True(second.IsDisposed);
        Assert.True(first.DialogObject.activeSelf);
        Assert.False(host.IsDisposed);

        // Back on the host's last page disposes both the page and the host.
        Assert.True(UIDialog.HandleBackButton());
        Assert.True(first.IsDisposed);
        Assert.True(host.IsDisposed);
    }

    [Fact]
    public void ItemGridBackReturnsToTheEntryThatOpenedTheSubList()
    {
        ItemGrid grid = new ItemGrid(new GameObject("grid"));
        List<string> selected = new List<string>();
        grid.SetSelectionCallback((g, item, on) => selected.Add(item.Key));
        grid.SetPages(null, new[] { new ListItem { Key = "a" }, new ListItem { Key = "b" } });
        grid.SelectPage("b");
        grid.SetPages("b", new[] { new ListItem { Key = "b1" } });
        // Clicks the last child of the grid root, the b1 entry, which adds a second history step.
        Click(grid.GetRoot().transform.GetChild(grid.GetRoot().transform.childCount - 1).gameObject);
        Assert.Equal(2, grid.GetHistoryCount());

        grid.Back();
        Assert.Equal(1, grid.GetHistoryCount());
        Assert.Equal(2, grid.GetCount());
        // Selections are b from SelectPage, b1 from the click and b again when Back returns to the
        // entry that opened the sub-list.
        Assert.Equal(new[] { "b", "b1", "b" }, selected);
    }

    sealed class Popup : DialogBase3
    {
        public int Clicks;
        protected override void _InitializeDialog()
        {
            // Passes one DialogButton whose duv handler increments Clicks.
            dum(DialogObject, new[] { new DialogButton { dut = "ok", duv = () => Clicks++ } });
        }
    }

    [Fact]
    public void PopupButtonOutlivesAGarbageCollection()
    {
        Popup popup = UIDialog.CreateDialog<Popup>(DialogRoot.kiu(), "1990660116");
        // Forces a collection and runs finalizers before the next frame, so the click handler has
        // to still be reachable afterwards for the click below to count.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        UnityHost.Frame();
        GameObject button = popup.DialogObject.FindChildByName("1990715880(Clone)");
        Assert.True(button != null);
        Click(button);
        Assert.Equal(1, popup.Clicks);
    }
}
