using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AldaVex
{
    // The main window: the current color in every format, the copy format and the palettes.
    internal sealed class MainForm : Form
    {
        private readonly Settings settings;
        private readonly Panel swatch = new Panel { Size = new Size(260, 48), BorderStyle = BorderStyle.FixedSingle };
        private readonly List<Label> texts = new List<Label>();
        private readonly ComboBox format = FormatBox();
        private readonly CheckBox favorite = new CheckBox { Text = "Favorita", AutoSize = true };
        private readonly FlowLayoutPanel recent = Palette(), favorites = Palette();
        private bool refreshing;   // set while RefreshAll writes the controls, so their events don't echo

        public event Action PickRequested;
        public event Action<string> Copied;

        public MainForm(Settings settings, Icon icon)
        {
            this.settings = settings;
            Text = "AldaVex";
            Icon = icon;
            Font = Fonts.Ui(FontStyle.Regular);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            AutoSize = true;
            // With AutoSize and GrowAndShrink the window follows the layout panel as the palettes
            // fill.
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            Button pick = new Button { Text = "Pegar uma cor", AutoSize = true };
            pick.Click += delegate { if (PickRequested != null) PickRequested(); };
            FlowLayoutPanel body = Column(swatch, Row(pick, favorite));
            foreach (ColorFormat f in ColorFormats.All)
            {
                Button copy = new Button { Text = "Copiar", AutoSize = true };
                // Reads settings.Current at click time; foreach gives each handler its own f.
                copy.Click += delegate { if (Copied != null) Copied(f.Write(settings.Current)); };
                Label text = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
                // texts is in the same order as ColorFormats.All; RefreshAll relies on index i
                // matching.
                texts.Add(text);
                body.Controls.Add(Row(copy, text));
            }
            body.Controls.AddRange(new Control[]
            {
                Title("Formato ao copiar"), format, Title("Recentes"), recent, Title("Favoritas"), favorites,
            });
            Controls.Add(body);

            format.SelectedIndexChanged += delegate
            {
                if (refreshing) return;
                // SelectedIndex is an index into ColorFormats.All, since FormatBox adds the names
                // in that order.
                settings.Format = ColorFormats.All[format.SelectedIndex].Id;
                settings.Save();
            };
            favorite.CheckedChanged += delegate
            {
                if (refreshing) return;
                // Toggled rather than set from Checked: after RefreshAll the box mirrors
                // IsFavorite, so a user click always flips it.
                settings.ToggleFavorite(settings.Current);
                RefreshAll();
            };
            RefreshAll();
        }

        public void RefreshAll()
        {
            refreshing = true;
            swatch.BackColor = settings.Current;
            for (int i = 0; i < texts.Count; i++) texts[i].Text = ColorFormats.All[i].Write(settings.Current);
            format.SelectedIndex = Array.IndexOf(ColorFormats.All, settings.CurrentFormat);
            favorite.Checked = settings.IsFavorite(settings.Current);
            Fill(recent, settings.Recent);
            Fill(favorites, settings.Favorites);
            refreshing = false;
        }

        // A click on a swatch makes its color the current one.
        private void Fill(FlowLayoutPanel palette, List<Color> colors)
        {
            // Backwards, because disposing a control removes it from the collection and shifts the
            // later indexes.
            for (int i = palette.Controls.Count - 1; i >= 0; i--) palette.Controls[i].Dispose();
            foreach (Color c in colors)
            {
                Panel s = new Panel { BackColor = c, Size = new Size(24, 24), BorderStyle = BorderStyle.FixedSingle, Cursor = Cursors.Hand };
                // Refreshed after the click, since the refresh disposes the clicked swatch.
                s.Click += delegate { settings.Current = c; BeginInvoke((MethodInvoker)RefreshAll); };
                palette.Controls.Add(s);
            }
        }

        // ---- Layout helpers, shared with the options window ----

        internal static ComboBox FormatBox()
        {
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
            foreach (ColorFormat f in ColorFormats.All) box.Items.Add(f.Name);
            return box;
        }

        internal static FlowLayoutPanel Column(params Control[] controls)
        {
            // A Column is a Row turned top-down with 10-pixel padding.
            FlowLayoutPanel panel = Row(controls);
            panel.FlowDirection = FlowDirection.TopDown;
            panel.Padding = new Padding(10);
            return panel;
        }

        internal static FlowLayoutPanel Row(params Control[] controls)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            panel.Controls.AddRange(controls);
            return panel;
        }

        internal static Label Title(string text)
        {
            return new Label { Text = text, AutoSize = true, Font = Fonts.Ui(FontStyle.Bold), Margin = new Padding(3, 8, 3, 0) };
        }

        private static FlowLayoutPanel Palette()
        {
            // A 24-pixel swatch with the default 3-pixel margin on each side takes 30 pixels, so
            // eight fit in a row; 60 fits two rows.
            return new FlowLayoutPanel { Size = new Size(8 * 30, 60) };
        }
    }
}
