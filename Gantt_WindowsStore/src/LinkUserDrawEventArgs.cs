/*
 * Carries a link's points and arrow direction to a custom draw handler; ContinueStandardDraw
 * starts true.
 */
using Windows.Foundation;
using System;
namespace MelriLia.GTP
{
    public class LinkUserDrawEventArgs : EventArgs
    {
        public TimeItemLink TimeItemLink;
        public Point[] Points;
        public int ArrowDir;
        public bool ContinueStandardDraw=true;
    }
}
