/*
 * Carries a link's computed path points and arrow direction to OnUserDraw handlers, which may
 * replace the points or stop standard drawing.
 */
using System;
using Windows = System.Windows;

namespace MelriLia.GTP
{
    public class LinkUserDrawEventArgs :EventArgs
    {
        public TimeItemLink TimeItemLink;
        public Windows.Point[] Points;
        public int ArrowDir;
        public bool ContinueStandardDraw = true;
    }
}
