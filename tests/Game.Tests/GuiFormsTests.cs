/*
 * Drives the GUI's forms in a running game. Each test opens a form and lets frames pass so its
 * layout builds and draws. It then clicks widgets or feeds keys, mouse and typed text, and checks
 * the drawn texts, the widgets' state and the answer passed to the callback. Texts are set by key
 * (such as MT_Info) and read back as the strings actually drawn. A closed form can no longer be
 * found by its type name in Manager.Singleton, and most tests check that last.
 */
using Gui;
using UnityEngine;
using Xunit;

// Forms open from their layouts, draw their texts, and answer clicks and keys through OnButtonEvent.
public class GuiFormsTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so GameRun.Start runs before every test.
    /// </summary>
    public GuiFormsTests()
    {
        GameRun.Start();
    }

    private static InfoMessageForm OpenMessage(InfoMessageForm.DialogMode theMode, InfoMessageForm.OnButtonClicked theCallback)
    {
        InfoMessageForm form = InfoMessageForm.show();
        form.setTitle("MT_Info");
        form.setText("MT_ConnectionLost");
        // The mode decides which buttons the box has: YesNo has noButton, OkOnly has closeButton.
        // The callback receives the button pressed. The title and text keys are set before init.
        form.init(theMode, InfoMessageForm.BackType.Princess, theCallback);
        // Two frames let the form lay out and draw, so that GameRun.Texts() sees its strings.
        GameRun.Frames(2);
        return form;
    }

    [Fact]
    public void MessageBoxShowsItsTextAndAnswersTheButtonPressed()
    {
        InfoMessageForm.InfoButton? pressed = null;
        InfoMessageForm form = OpenMessage(InfoMessageForm.DialogMode.YesNo, b => pressed = b);
        // The keys set in OpenMessage come back as their translated texts: MT_ConnectionLost is
        // drawn as the lost-connection sentence and MT_Info as "Information".
        Assert.Contains("The connection to the game server was lost.", GameRun.Texts());
        Assert.Contains("Information", GameRun.Texts());

        GameRun.Click(GameRun.Find<ButtonExWidget>(form, "noButton"));
        Assert.Equal(InfoMessageForm.InfoButton.NO, pressed);
        // Answering closes the box: it is no longer found by its type name, and its text is no
        // longer drawn.
        Assert.Null(Manager.Singleton.FindForm(InfoMessageForm.TypeName));
        Assert.DoesNotContain("The connection to the game server was lost.", GameRun.Texts());

        form = OpenMessage(InfoMessageForm.DialogMode.OkOnly, b => pressed = b);
        GameRun.Click(GameRun.Find<ButtonExWidget>(form, "closeButton"));
        // In OkOnly mode the single close button answers YES.
        Assert.Equal(InfoMessageForm.InfoButton.YES, pressed);
    }

    [Fact]
    public void AKeyClosesTheMessageBoxWithItsDefaultAnswer()
    {
        InfoMessageForm.InfoButton? pressed = null;
        OpenMessage(InfoMessageForm.DialogMode.YesNo, b => pressed = b);
        // In YesNo mode, Escape gives the same answer as the no button and also closes the box.
        GameRun.Press(KeyCode.Escape);
        Assert.Equal(InfoMessageForm.InfoButton.NO, pressed);
        Assert.Null(Manager.Singleton.FindForm(InfoMessageForm.TypeName));
    }

    [Fact]
    public void ScrollTestFormFillsAndEditsItsLists()
    {
        Form form = Manager.Singleton.ActivateForm(TestScrollForm.TypeName);
        GameRun.Frames(2);
        ListWidget list0 = GameRun.Find<ListWidget>(form, "list0");
        ListWidget list1 = GameRun.Find<ListWidget>(form, "list1");
        // list0 holds 11 items as soon as the form opens.
        Assert.Equal(11, list0.GetItemCount());
        Assert.Contains("text1", GameRun.Texts());

        GameRun.Click(GameRun.Find<ButtonWidget>(form, "max_button"));
        GameRun.Click(GameRun.Find<ButtonWidget>(form, "max_button"));
        // Each click on max_button adds one item to list1, so two clicks give two items.
        Assert.Equal(2, list1.GetItemCount());
        GameRun.Click(list1.GetItem(0));
        Assert.Same(list1.GetItem(0), list1.SelectedItem);
        GameRun.Click(GameRun.Find<ButtonWidget>(form, "cancel_button"));
        // With item 0 selected, cancel_button takes list1 from 2 items to 1.
        Assert.Equal(1, list1.GetItemCount());

        ComboBoxWidget combo = GameRun.Find<ComboBoxWidget>(form, "combo");
        // Clicking the combo opens its list. Picking item 1 from it writes "two" into the text
        // widget.
        GameRun.Click(combo);
        GameRun.Click(combo.FindWidget<ListWidget>().GetItem(1));
        Assert.Equal("two", GameRun.Find<RichTextWidget>(form, "text").Text);

        ScrollBarWidget scroll = GameRun.Find<ScrollBarWidget>(form, "scroll1");
        // The pointer is placed inside the scroll bar, 8 across and 100 down from its corner. One
        // frame passes before the wheel turns, so the wheel event goes to that bar.
        Input.SetMouse(scroll.WorldRect.X + 8, scroll.WorldRect.Y + 100);
        GameRun.Frames(1);
        Input.Scroll(-1f);
        GameRun.Frames(2);
        Assert.True(scroll.ScrollPos > 0);
        // text2 shows the bar's scroll position as a number.
        Assert.Equal(scroll.ScrollPos.ToString(), GameRun.Find<RichTextWidget>(form, "text2").Text);

        GameRun.Click(GameRun.Find<ButtonWidget>(form, "close_button"));
        Assert.Null(Manager.Singleton.FindForm(TestScrollForm.TypeName));
    }

    [Fact]
    public void WidgetTestFormStepsItsProgressAndDisablesByCheckbox()
    {
        Form form = Manager.Singleton.ActivateForm(TestWidgetForm.TypeName);
        GameRun.Frames(2);
        ProgressWidget progress = GameRun.Find<ProgressWidget>(form, "progress0");
        float before = progress.Value;
        ButtonWidget button = GameRun.Find<ButtonWidget>(form, "button1");
        GameRun.Click(button);
        // One click adds 0.05 to the progress, compared to three decimal places.
        Assert.Equal(before + 0.05f, progress.Value, 3);

        // Ticking the checkbox disables button1, so the next click leaves the progress at before +
        // 0.05.
        GameRun.Click(GameRun.Find<CheckboxWidget>(form, "checkbox1"));
        Assert.False(button.Enabled);
        GameRun.Click(button);
        Assert.Equal(before + 0.05f, progress.Value, 3);

        GameRun.Click(GameRun.Find<ButtonWidget>(form, "close_button"));
        Assert.Null(Manager.Singleton.FindForm(TestWidgetForm.TypeName));
    }

    [Fact]
    public void TypedTextShowsInTheEditAndEnterAppliesIt()
    {
        Form form = Manager.Singleton.ActivateForm(TestForm.TypeName);
        GameRun.Frames(2);
        // The click gives the edit the keyboard focus that Input.Type writes into.
        GameRun.Click(GameRun.Find<EditWidget>(form, "edit"));
        Input.Type("hello");
        GameRun.Frames(2);
        Assert.Contains("hello", GameRun.Texts());
        // Return copies the edit's text into the text widget.
        GameRun.Press(KeyCode.Return);
        Assert.Equal("hello", GameRun.Find<RichTextWidget>(form, "text").Text);
        GameRun.Click(GameRun.Find<ButtonWidget>(form, "close_button"));
        Assert.Null(Manager.Singleton.FindForm(TestForm.TypeName));
    }
}
