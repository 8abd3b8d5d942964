using System;
using System.Drawing;

namespace AldaVex
{
    // One way of writing a color as text, for copying and for the main window.
    internal sealed class ColorFormat
    {
        private readonly Func<Color, string> write;

        public ColorFormat(string id, string name, Func<Color, string> write)
        {
            Id = id;
            Name = name;
            this.write = write;
        }

        /// <summary>
        /// Id is what settings.ini keeps; Name is what the menus show.
        /// </summary>
        public string Id { get; }
        public string Name { get; }

        public string Write(Color color) { return write(color); }
    }
}
