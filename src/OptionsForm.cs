using System;
using System.Drawing;
using System.Windows.Forms;

namespace AldaVex
{
    // The options window. OK writes the settings and saves; Cancelar leaves them as they were.
    internal sealed class OptionsForm : Form
    {
        /// <summary>
        /// The shortcut being edited; it reaches the settings only through OK, so Cancelar discards
        /// it.
        /// </summary>
        private Keys hotkey;

        public OptionsForm(Settings settings, Icon icon)
        {
            Text = "Opções do AldaVex";
            Icon = icon;
            Font = Fonts.Ui(FontStyle.Regular);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            hotkey = settings.Hotkey;
            TextBox shortcut = new TextBox { ReadOnly = true, Width = 180, Text = Hotkeys.Format(hotkey) };
            // A combination is taken when its key is typed; the modifiers alone wait for it.
            shortcut.KeyDown += delegate(object s, KeyEventArgs e)
            {
                // Every key is swallowed by the box; only its KeyData is kept.
                e.SuppressKeyPress = true;
                // Alt alone arrives as Keys.Menu; skipping these three means a bare modifier is
                // never stored.
                if (e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.Menu) return;
                // KeyData holds the key plus the Control, Shift and Alt bits, the form
                // Hotkeys.Format and Register read.
                hotkey = e.KeyData;
                shortcut.Text = Hotkeys.Format(hotkey);
            };
            Button reset = new Button { Text = "Padrão", AutoSize = true };
            reset.Click += delegate
            {
                hotkey = Settings.DefaultHotkey;
                shortcut.Text = Hotkeys.Format(hotkey);
            };
            ComboBox format = MainForm.FormatBox();
            format.SelectedIndex = Array.IndexOf(ColorFormats.All, settings.CurrentFormat);
            CheckBox autoCopy = Check("Copiar a cor ao pegar", settings.AutoCopy);
            CheckBox showToast = Check("Mostrar um aviso ao copiar", settings.ShowToast);
            CheckBox autostart = Check("Iniciar com o sistema", Autostart.IsEnabled);
            // The Click handler below runs before the DialogResult closes the dialog.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += delegate
            {
                settings.Hotkey = hotkey;
                // SelectedIndex maps into ColorFormats.All through the order in which FormatBox
                // adds the names.
                settings.Format = ColorFormats.All[format.SelectedIndex].Id;
                settings.AutoCopy = autoCopy.Checked;
                settings.ShowToast = showToast.Checked;
                settings.Save();
                Autostart.Set(autostart.Checked);
            };
            Controls.Add(MainForm.Column(MainForm.Title("Atalho para pegar uma cor"), MainForm.Row(shortcut, reset),
                MainForm.Title("Formato ao copiar"), format, autoCopy, showToast, autostart, MainForm.Row(ok, cancel)));
        }

        private static CheckBox Check(string text, bool on)
        {
            return new CheckBox { Text = text, Checked = on, AutoSize = true };
        }
    }
}
