// Part of the stand-in for the phone (Android + Xamarin.Forms' Android platform): the text
// screen. It shows the page on screen and numbers each control that takes input.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SlideOverKit;
using Xamarin.Forms;

namespace PhoneStandIn
{
    /// <summary>A control shown on the screen: its number, kind and the texts that find it.</summary>
    sealed class Control
    {
        public int Number;
        public string Kind;      // entry, picker, button, tile, row, toolbar
        public string Text;      // what it shows (entry: placeholder; picker: title)
        public string Label;     // entry: the label shown just before it
        public object Target;    // the Entry, Editor, Picker, Button, tile View, Cell or ToolbarItem
        public ListView List;    // row: its list and index
        public int Index;
    }

    static class Screen
    {
        /// <summary>The pages on screen, outermost first: the last one is the page the user sees.</summary>
        public static List<Page> Chain()
        {
            var chain = new List<Page>();
            Page page = Application.Current?.MainPage;
            while (page != null)
            {
                chain.Add(page);
                if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is FlyoutPage flyout)
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else
                    page = null;
            }
            return chain;
        }

        /// <summary>The slide menu of the page on screen, when it has one.</summary>
        public static SlideMenuView SlideMenu(Page page) => (page as IMenuContainerPage)?.SlideMenu;

        public static string Render(List<Control> controls)
        {
            var writer = new Writer(controls);
            List<Page> chain = Chain();
            if (chain.Count == 0)
                return "=== (no page) ===\n";
            Page page = chain[chain.Count - 1];
            writer.Line("=== " + page.GetType().Name + (string.IsNullOrWhiteSpace(page.Title) ? "" : ": " + page.Title.Trim()) + " ===");
            SlideMenuView menu = SlideMenu(page);
            if (menu != null && menu.IsShown)
                writer.Walk(menu);
            else if (page is ContentPage content)
                writer.Walk(content.Content);
            foreach (ToolbarItem item in chain.SelectMany(p => p.ToolbarItems).Distinct())
            {
                string text = !string.IsNullOrEmpty(item.Text) ? item.Text : (item.IconImageSource as FileImageSource)?.File ?? "?";
                writer.Add("toolbar", text, item, "toolbar: " + text);
            }
            return writer.ToString();
        }

        /// <summary>The texts of the visible labels (and text cells) inside an element.</summary>
        public static IEnumerable<string> Texts(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (element is Label label)
            {
                string text = LabelText(label);
                if (!string.IsNullOrWhiteSpace(text))
                    yield return text.Trim();
                yield break;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                foreach (string text in Texts(child))
                    yield return text;
        }

        static string LabelText(Label label) => label.FormattedText?.ToString() ?? label.Text;

        sealed class Writer
        {
            readonly StringBuilder text = new StringBuilder();
            readonly List<Control> controls;
            string lastLabel;

            public Writer(List<Control> controls)
            {
                this.controls = controls;
                controls.Clear();
            }

            public void Line(string line) => text.Append(line).Append('\n');

            public Control Add(string kind, string shows, object target, string line)
            {
                var control = new Control { Number = controls.Count + 1, Kind = kind, Text = shows ?? "", Target = target };
                controls.Add(control);
                Line("[" + control.Number + "] " + line);
                return control;
            }

            public override string ToString() => text.ToString();

            public void Walk(Element element)
            {
                if (element == null || element is VisualElement visual && !visual.IsVisible)
                    return;
                switch (element)
                {
                    case Label label:
                        string shown = LabelText(label);
                        if (!string.IsNullOrWhiteSpace(shown))
                        {
                            Line("    " + shown.Trim());
                            lastLabel = shown.Trim();
                        }
                        break;
                    case Entry entry:
                        Field(entry, entry.Placeholder, entry.Text, entry.IsPassword);
                        break;
                    case Editor editor:
                        Field(editor, editor.Placeholder, editor.Text, false);
                        break;
                    case Picker picker:
                        Add("picker", picker.Title, picker, picker.Title + ": " + (picker.SelectedItem ?? "-") + "   (choose: N K)");
                        for (int i = 0; i < picker.Items.Count; i++)
                            Line("      " + (i + 1) + ". " + picker.Items[i]);
                        break;
                    case Button button:
                        Add("button", button.Text, button, button.Text + (button.IsEnabled ? "" : "   (disabled)"));
                        break;
                    case ListView list:
                        var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        for (int i = 0; i < cells.Count; i++)
                        {
                            Cell cell = cells[i];
                            string row = cell is TextCell textCell ? (textCell.Text + " " + textCell.Detail).Trim()
                                : cell is ViewCell viewCell ? string.Join(" ", Texts(viewCell.View))
                                : cell.BindingContext?.ToString();
                            Control control = Add("row", row, cell, "row: " + row);
                            control.List = list;
                            control.Index = i;
                        }
                        break;
                    case View tile when tile.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        string tileText = string.Join(" ", Texts(tile));
                        Add("tile", tileText, tile, "tile: " + tileText);
                        break;
                    default:
                        foreach (Element child in ((IElementController)element).LogicalChildren)
                            Walk(child);
                        break;
                }
            }

            void Field(InputView view, string placeholder, string value, bool password)
            {
                value = password ? new string('*', (value ?? "").Length) : value;
                Add("entry", placeholder, view, (string.IsNullOrEmpty(placeholder) ? "(entry)" : placeholder) + ": " + value).Label = lastLabel;
            }
        }
    }
}
