using System;
using System.Drawing;
using System.Windows.Forms;

namespace AldaVex
{
    // A small note beside the cursor with the copied color; it closes by itself.
    internal sealed class ToastForm : Form
    {
        public ToastForm(Color color, string text, Point cursor, Rectangle workingArea)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = SystemColors.Info;
            Font = Fonts.Ui(FontStyle.Bold);
            Label label = new Label { Text = text, AutoSize = true, Location = new Point(34, 9) };
            Controls.Add(new Panel { BackColor = color, Bounds = new Rectangle(8, 8, 20, 20), BorderStyle = BorderStyle.FixedSingle });
            Controls.Add(label);
            ClientSize = new Size(label.PreferredWidth + 44, 36);
            // Below and right of the cursor, kept inside the working area.
            Location = new Point(Math.Max(workingArea.Left, Math.Min(cursor.X + 16, workingArea.Right - Width)),
                                 Math.Max(workingArea.Top, Math.Min(cursor.Y + 16, workingArea.Bottom - Height)));

            Timer timer = new Timer { Interval = 1500 };
            timer.Tick += delegate { Close(); };
            FormClosed += delegate { timer.Dispose(); };
            timer.Start();
        }

        // Shown without taking the focus from the program the user is in.
        protected override bool ShowWithoutActivation { get { return true; } }
    }
}
