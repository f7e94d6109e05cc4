/*
 * Runs a centered modal that edits one line of text. It takes focus when created, reads typed
 * characters, Backspace/Delete and the cursor keys each frame, and draws the title, an input box
 * and a blinking underscore cursor. Enter or the OK button passes the current text to the confirm
 * callback, while Cancel discards it. Each of these exits hides the modal and gives focus back to
 * whatever held it before. Every edit keeps _cursorPosition between 0 and _text.Length.
 */
using System.Numerics;
using Raylib_cs;
using TrickyTracker.Input;

namespace TrickyTracker.UI;

public class UITextInputModal : UIModal
{
    private readonly string _title;
    private readonly int _maxLength;
    private string _text;
    private int _cursorPosition;
    private readonly Action<string> _onConfirm;
    private readonly UIComponent? _previousFocus;

    private UIButton _okButton;
    private UIButton _cancelButton;

    private const int ModalWidth = 400;
    private const int ModalHeight = 150;
    private const int Padding = 16;

    /// <summary>
    /// Holding Backspace or Delete repeats the edit: one step on press, then one after a 0.5 s
    /// delay, then every 0.05 s.
    /// </summary>
    private readonly KeyRepeater _backspaceRepeater = new(KeyboardKey.Backspace, 0.5f, 0.05f);
    private readonly KeyRepeater _deleteRepeater = new(KeyboardKey.Delete, 0.5f, 0.05f);

    public UITextInputModal(string title, string initialText, int maxLength, Action<string> onConfirm)
    {
        _title = title;
        _text = initialText;
        _maxLength = maxLength;
        // Starts at the end, so typing appends to the initial text. If the initial text is already
        // at or above maxLength, it is kept, but nothing can be typed until it gets shorter.
        _cursorPosition = _text.Length;
        _onConfirm = onConfirm;

        // Captured before RequestFocus replaces it, so that confirm and cancel can restore it.
        _previousFocus = CurrentFocus;
        RequestFocus();

        _okButton = new UIButton(
            "OK",
            () =>
            {
                _onConfirm(_text);
                CurrentFocus = _previousFocus;
                Hide();
            }
        );
        AddChild(_okButton);

        _cancelButton = new UIButton(
            "Cancel",
            () =>
            {
                OnCancel();
            }
        );
        AddChild(_cancelButton);
    }

    public override void Update()
    {
        if (!IsVisible) return;
        base.Update();
    }

    public override void ProcessKeyboard()
    {
        // Enter is checked first and returns at once, so characters typed in the same frame are
        // not part of the confirmed text.
        if (Raylib.IsKeyPressed(KeyboardKey.Enter) || Raylib.IsKeyPressed(KeyboardKey.KpEnter))
        {
            _onConfirm(_text);
            Hide();
            CurrentFocus = _previousFocus;
            return;
        }

        HandleTextInput();
        HandleEditingKeys();
        HandleCursorMovement();
    }

    private void HandleTextInput()
    {
        // GetCharPressed pops one queued character per call and returns 0 once the queue is empty,
        // so the loop drains everything typed this frame.
        int charValue = Raylib.GetCharPressed();
        while (charValue > 0)
        {
            // Only printable ASCII (32 to 126) is accepted, and the length limit is checked for
            // each character. With maxLength 10 and 9 characters present, typing three at once
            // keeps only the first.
            if (charValue >= 32 && charValue <= 126 && _text.Length < _maxLength)
            {
                _text = _text.Insert(_cursorPosition, ((char)charValue).ToString());
                _cursorPosition++;
            }
            charValue = Raylib.GetCharPressed();
        }
    }

    private void HandleEditingKeys()
    {
        var dt = Raylib.GetFrameTime();

        // A repeater reports true on the press and on each repeat step. Backspace removes the
        // character left of the cursor and moves the cursor back; at position 0 it does nothing.
        if (_backspaceRepeater.Update(dt))
        {
            if (_cursorPosition > 0)
            {
                _text = _text.Remove(_cursorPosition - 1, 1);
                _cursorPosition--;
            }
        }

        if (_deleteRepeater.Update(dt))
        {
            // Delete removes the character at the cursor. The cursor stays put because the rest of
            // the text shifts left onto it.
            if (_cursorPosition < _text.Length)
            {
                _text = _text.Remove(_cursorPosition, 1);
            }
        }
    }

    private void HandleCursorMovement()
    {
        if (Raylib.IsKeyPressed(KeyboardKey.Left) && _cursorPosition > 0)
            _cursorPosition--;
        if (Raylib.IsKeyPressed(KeyboardKey.Right) && _cursorPosition < _text.Length)
            _cursorPosition++;
        if (Raylib.IsKeyPressed(KeyboardKey.Home))
            _cursorPosition = 0;
        if (Raylib.IsKeyPressed(KeyboardKey.End))
            _cursorPosition = _text.Length;
    }

    public override void Draw()
    {
        if (!IsVisible) return;

        base.Draw();

        Raylib.DrawRectangleRec(Bounds, UITheme.BackgroundColor);
        Raylib.DrawRectangleLinesEx(Bounds, 2, UITheme.TextPrimary);

        Raylib.DrawTextEx(
            UITheme.DefaultFont,
            _title,
            new Vector2(Bounds.X + Padding, Bounds.Y + Padding),
            16,
            1,
            UITheme.TextPrimary
        );

        var inputRect = new Rectangle(
            Bounds.X + Padding,
            Bounds.Y + Padding + 30,
            Bounds.Width - Padding * 2,
            30
        );
        Raylib.DrawRectangleRec(inputRect, UITheme.DialogTint);
        Raylib.DrawRectangleLinesEx(inputRect, 1, UITheme.TextSecondary);

        // Blinks once per second. At t = 1.3 s, 2.6 truncates to 2, which is even, so the cursor
        // is shown; at t = 1.7 s, 3.4 truncates to 3, which is odd, so it is hidden.
        var showCursor = ((int)(Raylib.GetTime() * 2)) % 2 == 0;
        // An empty string is swapped for one space only for drawing. _text stays empty, so the
        // cursor measure below still gets zero width.
        var displayText = _text;
        if (string.IsNullOrEmpty(displayText))
        {
            displayText = " ";
        }

        Raylib.DrawTextEx(
            UITheme.DefaultFont,
            displayText,
            new Vector2(inputRect.X + 8, inputRect.Y + 8),
            15,
            1,
            UITheme.TextPrimary
        );
        // The underscore stands after the text left of the cursor, where typing inserts.
        if (showCursor)
        {
            float cursorX = Raylib.MeasureTextEx(UITheme.DefaultFont, _text[.._cursorPosition], 15, 1).X;
            Raylib.DrawTextEx(UITheme.DefaultFont, "_", new Vector2(inputRect.X + 8 + cursorX, inputRect.Y + 8), 15, 1, UITheme.TextPrimary);
        }
    }

    protected override void RecalculateBounds()
    {
        int screenWidth = Raylib.GetScreenWidth();
        int screenHeight = Raylib.GetScreenHeight();
        // Centered on screen: in a 1280x720 window the box starts at (440, 285). Both buttons sit
        // 10 px above the bottom edge, with OK spanning X+230 to X+310 and Cancel X+320 to X+390.
        Bounds = new Rectangle((screenWidth - ModalWidth) / 2, (screenHeight - ModalHeight) / 2, ModalWidth, ModalHeight);

        _okButton.Bounds = new Rectangle(Bounds.X + Bounds.Width - 170, Bounds.Y + Bounds.Height - 40, 80, 30);
        _cancelButton.Bounds = new Rectangle(Bounds.X + Bounds.Width - 80, Bounds.Y + Bounds.Height - 40, 70, 30);
    }

    protected override void OnCancel()
    {
        // Same exit as the Cancel button: focus goes back to the holder captured in the
        // constructor, and the text is not passed on.
        CurrentFocus = _previousFocus;
        Hide();
    }
}
