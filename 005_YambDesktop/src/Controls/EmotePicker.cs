/*
 * Zakaci builds one popup per call: a five-column grid of emoji buttons placed above the button,
 * which closes on a click elsewhere. A chosen emoji is inserted at the caret, the caret moves past
 * it, the popup closes and focus returns to the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace YambDesktop.Controls;

/// <summary>
/// Emoji picker for the chat box: the button opens a popup of emojis, and the chosen one is
/// typed into the text box at the caret.
/// </summary>
public static class EmotePicker
{
    private static readonly string[] Emoji =
    {
        "😀", "😂", "😊", "😉", "😍", "😎", "🤔", "😮", "😢", "😡",
        "👍", "👎", "👏", "🙏", "💪", "🎉", "🎲", "🍀", "🔥", "❤️",
    };

    public static void Zakaci(Button dugme, TextBox tekst)
    {
        if (dugme == null || tekst == null) return;
        UniformGrid mreza = new UniformGrid { Columns = 5 };
        Popup popup = new Popup
        {
            PlacementTarget = dugme,
            Placement = PlacementMode.Top,
            StaysOpen = false,
            Child = new Border
            {
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(2),
                Child = mreza
            }
        };
        foreach (string e in Emoji)
        {
            Button b = new Button { Content = e, FontSize = 16, Width = 30, Height = 30, Margin = new Thickness(1), Background = System.Windows.Media.Brushes.Transparent, BorderThickness = new Thickness(0) };
            b.Click += (s, a) =>
            {
                // The caret position is read before Text is replaced, because the insert is placed
                // at this saved index.
                int poz = tekst.CaretIndex;
                tekst.Text = tekst.Text.Insert(poz, e);
                // This uses e.Length in UTF-16 units: "😀" is a surrogate pair (2) and "❤️" is two
                // chars. The caret therefore lands after the whole emoji, not inside it.
                tekst.CaretIndex = poz + e.Length;
                popup.IsOpen = false;
                tekst.Focus();
            };
            mreza.Children.Add(b);
        }
        dugme.Click += (s, a) => popup.IsOpen = !popup.IsOpen;
    }
}
