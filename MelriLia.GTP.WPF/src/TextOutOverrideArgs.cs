/*
 * Event data carrying a TextBlock with its time, area, resolution and band flags, plus a Canvas
 * field a handler can set.
 */
namespace MelriLia.GTP
{
    using System;
    using System.Windows.Controls;

    public class TextOutOverrideArgs : EventArgs
    {
        public TextBlock TextBlock;

        public bool IsLargeSchemaText;

        public bool IsUpperBand;

        public DateTime Time;

        public AreaEnum Area;

        public TimeResolution Resolution;

        /// <summary>
        /// Starts as null, like every reference field here, until code assigns it.
        /// </summary>
        public Canvas ReturnCanvasToUseInstead;
    }
}
