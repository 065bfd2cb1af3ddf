/*
 * Loads the rule packs from a Rules folder under the application's base directory and builds one
 * card per loaded pack, showing its name, an official badge when set, its description, version,
 * rule count and author. Any load errors the engine reports are joined into the error panel under
 * the list. Everything is built in code while the window is constructed, and the close button only
 * closes the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelreNix;

namespace PelreNix;

public partial class RulePackWindow : Window
{
    /// <summary>
    /// Holds the engine whose Packs and LoadErrors are read right after its LoadPacks call.
    /// </summary>
    private RulePackEngine _engine;

    public RulePackWindow()
    {
        // Must run before LoadPacks, since it creates PackListPanel, ErrorPanel and TxtErrors,
        // which LoadPacks fills.
        InitializeComponent();
        _engine = new RulePackEngine();
        LoadPacks();
    }

    private void LoadPacks()
    {
        // Resolved from the application's base directory rather than the working directory, so the
        // folder is found wherever the process was started from.
        string rulesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Rules");
        _engine.LoadPacks(rulesDir);

        // Clearing first keeps a second call from appending duplicate cards.
        PackListPanel.Children.Clear();

        foreach (var pack in _engine.Packs)
        {
            var card = new Border
            {
                Background = Brush("#111820"),
                BorderBrush = Brush("#1C2A3A"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 12, 16, 12),
                Margin = new Thickness(0, 0, 0, 8)
            };

            var cardGrid = new Grid();
            // The star column gives the pack details all the width left after the auto column fits
            // the status text on the right.
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // 左: パック情報
            var infoPanel = new StackPanel();

            // パック名 + 公式バッジ
            var namePanel = new StackPanel { Orientation = Orientation.Horizontal };
            namePanel.Children.Add(new TextBlock
            {
                Text = pack.Name,
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Foreground = Brush("#C0D8E8"),
                VerticalAlignment = VerticalAlignment.Center
            });
            // Packs that are not official get no badge, leaving the name alone in the row.
            if (pack.IsOfficial)
            {
                var badge = new Border
                {
                    Background = Brush("#0A2A1A"),
                    BorderBrush = Brush("#0F6E56"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                badge.Child = new TextBlock
                {
                    Text = "公式",
                    FontSize = 10,
                    Foreground = Brush("#5DCAA5")
                };
                namePanel.Children.Add(badge);
            }
            infoPanel.Children.Add(namePanel);

            // 説明
            infoPanel.Children.Add(new TextBlock
            {
                Text = pack.Description,
                FontSize = 11,
                Foreground = Brush("#4A6A7A"),
                Margin = new Thickness(0, 4, 0, 4),
                TextWrapping = TextWrapping.Wrap
            });

            // 情報行
            var infoRow = new StackPanel { Orientation = Orientation.Horizontal };
            infoRow.Children.Add(new TextBlock
            {
                Text = $"v{pack.Version}",
                FontSize = 10,
                Foreground = Brush("#3A5A6A"),
                Margin = new Thickness(0, 0, 12, 0)
            });
            // A pack holding 12 rules shows "12 ルール".
            infoRow.Children.Add(new TextBlock
            {
                Text = $"{pack.Rules.Count} ルール",
                FontSize = 10,
                Foreground = Brush("#3A5A6A"),
                Margin = new Thickness(0, 0, 12, 0)
            });
            infoRow.Children.Add(new TextBlock
            {
                Text = pack.Author,
                FontSize = 10,
                Foreground = Brush("#3A5A6A")
            });
            infoPanel.Children.Add(infoRow);

            Grid.SetColumn(infoPanel, 0);
            cardGrid.Children.Add(infoPanel);

            // 右: 有効状態
            var statusText = new TextBlock
            {
                Text = "有効",
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Foreground = Brush("#5DCAA5"),
                VerticalAlignment = VerticalAlignment.Center
            };
            // Column 1 is the auto column, so the label sits at the card's right edge; its text is
            // the same on every card.
            Grid.SetColumn(statusText, 1);
            cardGrid.Children.Add(statusText);

            card.Child = cardGrid;
            PackListPanel.Children.Add(card);
        }

        // エラー表示
        if (_engine.LoadErrors.Count > 0)
        {
            // The panel starts collapsed in the XAML and is shown only when loading reported
            // errors, each on its own line.
            ErrorPanel.Visibility = Visibility.Visible;
            TxtErrors.Text = string.Join("\n", _engine.LoadErrors);
        }
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Parses a hex string such as "#111820" into a new solid brush, so each call yields a separate
    /// brush instance.
    /// </summary>
    private static SolidColorBrush Brush(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));
}
