/*
 * Runs the program as a tray-only ApplicationContext: it builds the tray icon and its menu,
 * registers a global shortcut through HotkeyWindow and hands the actual picking to Picker. A pick
 * can start from the shortcut, a left click on the icon or the menu. Picker reports the result
 * through Picked, and OnPicked stores it in the shared Settings, saves, refreshes the main window
 * and, if enabled, copies it and shows a toast. MainForm, OptionsForm and ToastForm are created on
 * demand, each held in one field that is cleared when its window goes away, so a second request
 * reuses or replaces the open one. ExitThreadCore tears everything down and saves the settings
 * last.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace AldaVex
{
    // O aplicativo em si: só o ícone na bandeja, um menu e o atalho global.
    internal sealed class TrayApp : ApplicationContext
    {
        /// <summary>
        /// The Pressed handler ignores the id because this is the only shortcut registered.
        /// </summary>
        private const int HotkeyPick = 1;

        private readonly NotifyIcon tray;
        private readonly Icon trayIcon, windowIcon;
        /// <summary>
        /// Loaded once during field initialisation, before the constructor body runs. The same
        /// instance is shared with Picker, MainForm and OptionsForm, so their changes are all seen
        /// here.
        /// </summary>
        private readonly Settings settings = Settings.Load();
        private readonly Picker picker;
        private readonly HotkeyWindow hotkeys = new HotkeyWindow();
        private ToolStripMenuItem pickItem, formatMenu;
        private MainForm main;
        private OptionsForm options;
        private ToastForm toast;

        public TrayApp()
        {
            // The small size is for the tray icon and the large one for the windows' title bars.
            trayIcon = LoadAppIcon(SystemInformation.SmallIconSize);
            windowIcon = LoadAppIcon(SystemInformation.IconSize);

            picker = new Picker(settings);
            picker.Picked += OnPicked;

            hotkeys.Pressed += delegate(int id)
            {
                // Pressed again while already open, it confirms the highlighted pixel.
                if (picker.Active) picker.PickNow();
                else StartPicking(false);
            };

            tray = new NotifyIcon
            {
                Icon = trayIcon,
                ContextMenuStrip = BuildMenu(),
                Visible = true,
            };
            // Passes true because the left button is still down while MouseDown runs.
            tray.MouseDown += delegate(object s, MouseEventArgs e)
            {
                // One click picks a color; a right-click opens the menu instead.
                if (e.Button == MouseButtons.Left && !picker.Active) StartPicking(true);
            };

            // ApplyHotkey writes to pickItem and tray.Text, so it must run after BuildMenu and
            // after the NotifyIcon exists.
            bool registered = ApplyHotkey();
            string combo = Hotkeys.Format(settings.Hotkey);
            // When the stored Keys value has no key code (only modifiers or nothing), a failed
            // registration is not reported as a conflict. The first-run tip shows instead if it
            // applies.
            if (!registered && (settings.Hotkey & Keys.KeyCode) != Keys.None)
                tray.ShowBalloonTip(10000, "AldaVex",
                    "O atalho " + combo + " está em uso por outro programa. "
                    + "Escolha outro em Opções (botão direito no ícone).",
                    ToolTipIcon.Warning);
            else if (settings.FirstRun)
                tray.ShowBalloonTip(5000, "AldaVex",
                    "Pronto! Pressione " + combo + " ou clique no ícone para pegar uma cor.",
                    ToolTipIcon.Info);

            // The flag is cleared and saved at once, so the welcome tip appears only once even if
            // the app never exits normally.
            if (settings.FirstRun)
            {
                settings.FirstRun = false;
                settings.Save();
            }
        }

        // (Re)registers the pick-color shortcut, e.g. after changing it in the options window.
        private bool ApplyHotkey()
        {
            // Unregistering first keeps an old combination from staying active after the shortcut
            // changes.
            hotkeys.UnregisterAll();
            bool ok = hotkeys.Register(HotkeyPick, settings.Hotkey, false);
            // Left blank on failure so the menu does not advertise a shortcut that does not work.
            pickItem.ShortcutKeyDisplayString = ok ? Hotkeys.Format(settings.Hotkey) : "";
            string tip = ok ? "AldaVex — " + Hotkeys.Format(settings.Hotkey) + " para pegar uma cor"
                            : "AldaVex";
            tray.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;   // NotifyIcon caps the text at 63 chars
            return ok;
        }

        // ---- The tray menu ----

        private ContextMenuStrip BuildMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip { Font = Fonts.Ui(FontStyle.Regular) };

            // Goes through PickSoon, not StartPicking, so the closing menu is out of the way
            // before the screen is captured.
            pickItem = new ToolStripMenuItem("Pegar uma cor", null, delegate { PickSoon(); });
            pickItem.Font = new Font(menu.Font, FontStyle.Bold);
            menu.Items.Add(pickItem);

            menu.Items.Add("Abrir o AldaVex", null, delegate { ShowMain(); });

            formatMenu = new ToolStripMenuItem("Formato ao copiar");
            foreach (ColorFormat f in ColorFormats.All)
            {
                // Each closure captures its own f, because the foreach variable is fresh on every
                // pass, so each item sets its own format.
                ToolStripMenuItem item = new ToolStripMenuItem(f.Name, null, delegate
                {
                    settings.Format = f.Id;
                    settings.Save();
                    if (main != null) main.RefreshAll();
                });
                // The Id stored here is what the Opening handler compares with settings.Format to
                // place the check mark.
                item.Tag = f.Id;
                formatMenu.DropDownItems.Add(item);
            }
            menu.Opening += delegate(object s, System.ComponentModel.CancelEventArgs e)
            {
                // Re-checked every time the menu opens, so changing the format in the
                // main window or the options is reflected here too.
                foreach (ToolStripMenuItem item in formatMenu.DropDownItems)
                    item.Checked = (string)item.Tag == settings.Format;
            };
            menu.Items.Add(formatMenu);

            menu.Items.Add("Opções…", null, delegate { ShowOptions(); });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Verificar atualizações", null, delegate { OpenInBrowser(AppInfo.UpdateCheckUrl); });
            menu.Items.Add("Sobre", null, delegate { ShowAbout(); });
            // ExitThread leads to ExitThreadCore, which does the cleanup.
            menu.Items.Add("Sair", null, delegate { ExitThread(); });
            return menu;
        }

        // The menu is animating closed when this callback runs, so the pick waits for
        // it to finish — otherwise its last frame ends up in the screenshot.
        private void PickSoon()
        {
            // This is a Windows Forms timer, so Tick runs on the UI thread. Stopping and disposing
            // it in the first Tick makes it fire only once, 200 ms later.
            Timer t = new Timer { Interval = 200 };
            t.Tick += delegate
            {
                t.Stop();
                t.Dispose();
                StartPicking(false);
            };
            t.Start();
        }

        // ---- Opening and closing the picker window is handled by Picker ----

        private void StartPicking(bool buttonHeld)
        {
            if (options != null) { options.Activate(); return; }   // settings window is open — don't hide it
            // A false return from Picker.Start is shown as an error balloon; nothing else reacts
            // to it.
            if (!picker.Start(buttonHeld))
                tray.ShowBalloonTip(5000, "AldaVex", "Não foi possível iniciar o conta-gotas.", ToolTipIcon.Error);
        }

        // A color was picked: keep it, refresh the main window and copy it.
        private void OnPicked(Color color)
        {
            // The color is stored and saved before the main window refreshes, so that window shows
            // the new state.
            settings.Current = color;
            settings.AddRecent(color);
            settings.Save();
            if (main != null) main.RefreshAll();
            // The text uses whichever format is selected at the moment of the pick.
            if (settings.AutoCopy) Copy(settings.CurrentFormat.Write(color), color);
        }

        private void Copy(string text, Color color)
        {
            // When the clipboard write fails, the warning replaces the toast, so no toast appears.
            if (!ClipboardText.Set(text))
            {
                tray.ShowBalloonTip(5000, "AldaVex", "Não foi possível copiar: a área de transferência está ocupada.", ToolTipIcon.Warning);
                return;
            }
            if (!settings.ShowToast) return;

            // At most one toast is shown; the previous one closes before the next is made.
            if (toast != null) toast.Close();
            Point cursor = Cursor.Position;
            ToastForm made = new ToastForm(color, text, cursor, Screen.FromPoint(cursor).WorkingArea);
            made.FormClosed += delegate
            {
                // The check keeps a late-closing old toast from clearing the field that now points
                // to a newer one. When A is closed here, toast is still A and becomes null, and
                // then B is assigned.
                if (toast == made) toast = null;
                made.Dispose();
            };
            toast = made;
            made.Show();
        }

        // ---- Opening the other windows ----

        private void ShowMain()
        {
            if (main == null)
            {
                main = new MainForm(settings, windowIcon);
                main.PickRequested += delegate { StartPicking(false); };
                // The toast for a copy from the main window shows the current color next to the
                // copied text.
                main.Copied += delegate(string text) { Copy(text, settings.Current); };
                // Saves once more on close, then drops the reference so the next ShowMain builds a
                // fresh window.
                main.FormClosed += delegate
                {
                    settings.Save();
                    main.Dispose();
                    main = null;
                };
                main.Show();
            }
            // Runs for a new window and for an existing one alike, bringing it to the front.
            main.Activate();
        }

        private void ShowOptions()
        {
            if (options != null) { options.Activate(); return; }

            picker.Cancel();            // the settings window takes the screen for itself
            hotkeys.UnregisterAll();    // so the shortcut can still reach the field

            options = new OptionsForm(settings, windowIcon);
            // ShowDialog blocks until the window closes. The finally clears options even on an
            // exception, so StartPicking's guard cannot stay stuck.
            try { options.ShowDialog(); }
            finally { options.Dispose(); options = null; }

            if (main != null) main.RefreshAll();
            // Re-registers the shortcut that was dropped before the dialog, now with whatever
            // Hotkey the user chose.
            if (!ApplyHotkey() && (settings.Hotkey & Keys.KeyCode) != Keys.None)
                MessageBox.Show("O atalho " + Hotkeys.Format(settings.Hotkey)
                    + " já está sendo usado por outro programa.\n\n"
                    + "Escolha outro em Opções.",
                    "AldaVex", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void ShowAbout()
        {
            if (MessageBox.Show(
                    "AldaVex " + AppInfo.Version + "\n\n"
                    + "Conta-gotas de cores simples e 100% offline: o aplicativo "
                    + "não se conecta à internet e as suas cores ficam só no seu computador.\n\n"
                    + "Fonte Barlow: SIL Open Font License 1.1.\n\n"
                    + "Site: https://colorpicker.example/app/\n\nDeseja abrir o site no navegador?",
                    "Sobre o AldaVex", MessageBoxButtons.YesNo, MessageBoxIcon.Information)
                == DialogResult.Yes)
                OpenInBrowser("https://colorpicker.example/app/");
        }

        private void OpenInBrowser(string url)
        {
            // UseShellExecute must be true for a URL to open in the default handler instead of
            // being started as an executable.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) { tray.ShowBalloonTip(5000, "AldaVex", "Não foi possível abrir o navegador: " + ex.Message, ToolTipIcon.Error); }
        }

        private static Icon LoadAppIcon(Size size)
        {
            try
            {
                // The icon is an embedded resource. A missing resource or an unreadable icon falls
                // back to the system application icon.
                System.IO.Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("AldaVex.app.ico");
                if (s != null)
                    using (s) return new Icon(s, size);
            }
            catch (Exception) { }
            return SystemIcons.Application;
        }

        protected override void ExitThreadCore()
        {
            picker.Dispose();
            if (toast != null) toast.Close();
            if (main != null) main.Close();
            // Hiding the icon before disposing it removes it from the notification area right
            // away.
            tray.Visible = false;
            tray.Dispose();
            hotkeys.Dispose();
            // Saved last, after the windows are closed, so changes made while closing them are
            // included.
            settings.Save();
            base.ExitThreadCore();
        }
    }
}
