/*
 * Builds a two-column help viewer from HelpCatalog.Sections: the left column lists section
 * headings with one toggle per topic, and the right column shows the selected topic. The
 * constructor builds every toggle, then selects the first so the detail pane has content whenever
 * at least one topic exists. Select keeps exactly one toggle checked and reads the topic back from
 * the button's Tag. ShowTopic then rebuilds DetailHost from scratch for that topic. Brushes and
 * styles are looked up with FindResource each time an element is created.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NameCardVerifierWpf
{
    // Instruction manual — the 사용 방법 menu item opens this "How to" window. Topics come from
    // HelpCatalog's fixed texts. Layout here uses theme tokens so the window follows the current
    // theme.
    public partial class HelpWindow : Window
    {
        /// <summary>
        /// Every topic toggle, in the order it was created. Select walks it to uncheck the others,
        /// and the constructor treats index 0 as the default topic.
        /// </summary>
        private readonly List<ToggleButton> _topicButtons = new List<ToggleButton>();

        public HelpWindow()
        {
            InitializeComponent();
            ThemeManager.Attach(this);
            BuildTopics();
            // When the catalog has no topics, nothing is selected and DetailHost keeps whatever
            // the markup gives it.
            if (_topicButtons.Count > 0)
            {
                Select(_topicButtons[0]);
            }
        }

        // Left column: topics grouped under their sections, one toggle each.
        private void BuildTopics()
        {
            foreach (HelpSection section in HelpCatalog.Sections)
            {
                // Section titles are plain text, not buttons. A section with an empty Topics list
                // still gets its heading.
                TopicHost.Children.Add(new TextBlock
                {
                    Text = section.Title,
                    Margin = new Thickness(20, 14, 16, 4),
                    FontSize = 11.5,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = (Brush)FindResource("Theme.TextMuted")
                });
                foreach (HelpTopic topic in section.Topics)
                {
                    // Tag carries the HelpTopic itself, so Select can recover the topic from the
                    // button without a separate lookup table.
                    ToggleButton button = new ToggleButton
                    {
                        Content = topic.Title,
                        Tag = topic,
                        Style = (Style)FindResource("HelpTopicButton")
                    };
                    button.Click += Topic_Click;
                    // Buttons go into the list and the panel in the same order, so
                    // _topicButtons[0] is the first topic of the first section.
                    _topicButtons.Add(button);
                    TopicHost.Children.Add(button);
                }
            }
        }

        /// <summary>
        /// A ToggleButton flips its own IsChecked before raising Click. Clicking the topic that is
        /// already checked therefore unchecks it first, and Select then turns it back on.
        /// </summary>
        private void Topic_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (button != null)
            {
                Select(button);
            }
        }

        private void Select(ToggleButton button)
        {
            foreach (ToggleButton other in _topicButtons)
            {
                // Setting each button's state from reference identity leaves only the chosen
                // button checked. This also restores a button that the user's click had just
                // toggled off.
                other.IsChecked = ReferenceEquals(other, button);
            }
            if (button.IsChecked != true)
            {
                button.IsChecked = true;
            }
            // If Tag is not a HelpTopic, the checked state still moves but the detail pane keeps
            // its previous content.
            HelpTopic topic = button.Tag as HelpTopic;
            if (topic != null)
            {
                ShowTopic(topic);
            }
        }

        // Right column: heading, lead, then the body blocks (with optional glyph rows and steps).
        private void ShowTopic(HelpTopic topic)
        {
            // Each selection discards and rebuilds all detail elements, even when the same topic
            // is selected again.
            DetailHost.Children.Clear();

            DetailHost.Children.Add(new TextBlock
            {
                Text = topic.Title,
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brush("Theme.TextPrimary"),
                Margin = new Thickness(0, 0, 0, 8)
            });
            DetailHost.Children.Add(new TextBlock
            {
                Text = topic.Lead,
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 22,
                Foreground = Brush("Theme.TextSecondary"),
                Margin = new Thickness(0, 0, 0, 8)
            });

            foreach (HelpBlock block in topic.Blocks)
            {
                // Empty Heading, Body or Steps are skipped. These members must not be null,
                // because Length and Count would throw.
                if (block.Heading.Length > 0)
                {
                    DetailHost.Children.Add(new TextBlock
                    {
                        Text = block.Heading,
                        FontSize = 15.5,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = Brush("Theme.TextPrimary"),
                        Margin = new Thickness(0, 18, 0, 6)
                    });
                }
                if (block.Body.Length > 0)
                {
                    DetailHost.Children.Add(BodyText(block.Body, block.Note, block.Glyph));
                }
                if (block.Steps.Count > 0)
                {
                    DetailHost.Children.Add(StepList(block.Steps));
                }
            }

            // A newly shown topic starts at the top instead of inheriting the previous topic's
            // scroll offset.
            DetailScroll.ScrollToTop();
        }

        private UIElement BodyText(string text, bool note, HelpGlyph glyph)
        {
            TextBlock paragraph = Paragraph(text, note);
            // With no glyph the paragraph stands alone. Otherwise it sits in column 1 beside an
            // inline button picture.
            UIElement inner = glyph != HelpGlyph.None ? GlyphRow(glyph, paragraph) : paragraph;
            // Notes get a rounded band behind them. Paragraph has already given note text the
            // band's foreground brush.
            if (!note)
            {
                return inner;
            }
            return new Border
            {
                Background = Brush("Theme.InfoBandBackground"),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 8, 0, 0),
                Child = inner
            };
        }

        private TextBlock Paragraph(string text, bool note)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = 13.5,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 22,
                Foreground = Brush(note ? "Theme.InfoBandForeground" : "Theme.TextSecondary"),
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        private Grid GlyphRow(HelpGlyph glyph, UIElement text)
        {
            Grid row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
            // The Auto column shrinks to the button's width, and the star column gives the
            // remaining width to the text so it can wrap.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.Children.Add(GlyphButton(glyph));
            // The glyph button stays in column 0 by default, so only the text needs an explicit
            // column.
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            return row;
        }

        private StackPanel StepList(IReadOnlyList<HelpStep> steps)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(0, 2, 0, 0) };
            for (int i = 0; i < steps.Count; i++)
            {
                HelpStep step = steps[i];
                // Adjacent row margins add up. Two plain steps end up 3 + 3 = 6 apart, while two
                // glyph steps end up 6 + 6 = 12 apart, which gives the taller button rows more
                // room.
                int vMargin = step.Glyph != HelpGlyph.None ? 6 : 3;
                Grid row = new Grid { Margin = new Thickness(0, vMargin, 0, vMargin) };
                // A fixed 28-wide number column keeps step texts aligned whether the label is "9."
                // or "10.".
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Numbering is 1-based, so i = 0 yields "1.". The number sits at the top beside
                // plain wrapped text, and is centred beside a glyph row so it lines up with the
                // button.
                row.Children.Add(new TextBlock
                {
                    Text = (i + 1) + ".",
                    FontSize = 13.5,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brush("Theme.Accent"),
                    VerticalAlignment = step.Glyph == HelpGlyph.None ? VerticalAlignment.Top : VerticalAlignment.Center,
                    Margin = new Thickness(0)
                });
                UIElement content = Paragraph(step.Text, false);
                if (step.Glyph != HelpGlyph.None)
                {
                    content = GlyphRow(step.Glyph, content);
                }
                Grid.SetColumn(content, 1);
                row.Children.Add(content);
                panel.Children.Add(row);
            }
            return panel;
        }

        // A non-interactive stand-in for the app's import / export buttons, used inline in the
        // manual to show users which button is meant: a PDF badge or an Excel tile plus a
        // matching arrow.
        private Button GlyphButton(HelpGlyph glyph)
        {
            StackPanel inner = new StackPanel { Orientation = Orientation.Horizontal };
            // Only PdfImport gets the PDF badge. Every other value gets the "X" tile, with a left
            // arrow only for HelpGlyph.ExcelExport and a right arrow otherwise. Callers never pass
            // HelpGlyph.None here.
            if (glyph == HelpGlyph.PdfImport)
            {
                inner.Children.Add(new Border
                {
                    Background = Brush("Theme.PdfBadgeBackground"),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(4, 1, 4, 1),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock { Text = "PDF", FontSize = 10, FontWeight = FontWeights.Bold, Foreground = Brush("Theme.PdfBadgeForeground") }
                });
                inner.Children.Add(Arrow("→"));
            }
            else
            {
                inner.Children.Add(new Border
                {
                    Width = 18,
                    Height = 18,
                    CornerRadius = new CornerRadius(3),
                    Background = new SolidColorBrush(Color.FromRgb(0x21, 0x73, 0x46)),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock { Text = "X", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, -1, 0, 0) }
                });
                inner.Children.Add(Arrow(glyph == HelpGlyph.ExcelExport ? "←" : "→"));
            }
            // The button only borrows the SecondaryButton look. Without hit testing, focus or a
            // tab stop it cannot be clicked or reached by keyboard, and the plain arrow cursor
            // avoids suggesting that it can.
            return new Button
            {
                Height = 32,
                Padding = new Thickness(8, 0, 8, 0),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Style = (Style)FindResource("SecondaryButton"),
                Content = inner,
                IsHitTestVisible = false,
                Focusable = false,
                IsTabStop = false,
                Cursor = Cursors.Arrow
            };
        }

        private TextBlock Arrow(string symbol)
        {
            return new TextBlock
            {
                Text = symbol,
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = Brush("Theme.TextPrimary"),
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// FindResource throws when the key is not found, and the cast fails when the resource is
        /// not a Brush. Every theme key used in this window must therefore resolve to a Brush.
        /// </summary>
        private Brush Brush(string key)
        {
            return (Brush)FindResource(key);
        }
    }
}
