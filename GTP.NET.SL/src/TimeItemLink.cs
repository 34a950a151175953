/*
 * A Canvas element that names a dependency link by the identities of its start and stop time items
 * and holds the brushes, thicknesses and drawing canvas used to render it. When either identity
 * changes, it finds its visual parent TimeItemLinkItem, registers itself there and marks that item
 * invalid, so a later layout pass can redraw the link. The drawing itself happens in
 * TimeItemLinkItem, which fills DrawCanvas with line segments and an arrow. When UserDraw is set,
 * that code first passes the computed points through OnUserDraw. CleanForFree detaches the link
 * for good: the parent reference is dropped, reconnection is blocked and DrawCanvas leaves its
 * panel.
 */
using System;
using Windows = System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelriLia.GTP
{
    public class TimeItemLink : Canvas
    {
        /// <summary>
        /// Changing either identity runs EnsureTimeItemLinkItemConnection and then Update. The
        /// identities are later compared with == against each TimeItem.Identity; as both are
        /// object, that is a reference comparison.
        /// </summary>
        public static Windows.DependencyProperty StartIdentityProperty = Windows.DependencyProperty.Register("StartIdentity", typeof(object), typeof(TimeItemLink),
            new Windows.PropertyMetadata(null, StartIdentityChanged));
        public static Windows.DependencyProperty StopIdentityProperty = Windows.DependencyProperty.Register("StopIdentity", typeof(object), typeof(TimeItemLink),
            new Windows.PropertyMetadata(null, StopIdentityChanged));
        /// <summary>
        /// Defaults to StartToStart. TimeItemLinkItem reads this value to pick attachment points
        /// and routing, but no change callback is registered, so setting it does not itself start a
        /// redraw.
        /// </summary>
        public static readonly Windows.DependencyProperty TimeItemLinkStyleProperty = Windows.DependencyProperty.Register("TimeItemLinkStyle", typeof(TimeItemLinkStyle), typeof(TimeItemLink),
            new Windows.PropertyMetadata(TimeItemLinkStyle.StartToStart));

        /// <summary>
        /// Set by CleanForFree; once it is true, EnsureTimeItemLinkItemConnection never attaches a
        /// parent again.
        /// </summary>
        internal bool _iscleanedforfree;

        public TimeItemLink():base()
        {
            // Replaces the Transparent initial value of _linkStrokeNonSelected with white at alpha
            // 1 of 255, so the wide, unselected hit line is almost invisible.
            Color c = Color.FromArgb(1, 255, 255, 255);
            _linkStrokeNonSelected = new SolidColorBrush(c);
     
        }

        public object StartIdentity
        {
            get { return GetValue(StartIdentityProperty); }
            set { SetValue(StartIdentityProperty, value); }
        }

        public object StopIdentity
        {
            get { return GetValue(StopIdentityProperty); }
            set { SetValue(StopIdentityProperty, value); }
        }

        /// <summary>
        /// Null until the link is registered with its parent. Otherwise the parent's getter
        /// resolves the item and may connect or disconnect items from that parent as a side effect.
        /// </summary>
        public TimeItem StartTimeItem
        {
            get
            {
                if (TimeItemLinkItem == null) return null;
                return TimeItemLinkItem.StartTimeItem;
            }
        }

        public TimeItem StopTimeItem
        {
            get
            {
                if (TimeItemLinkItem == null) return null;
                return TimeItemLinkItem.StopTimeItem;
            }
           
        }

        public TimeItemLinkStyle TimeItemLinkStyle
        {
            get { return (TimeItemLinkStyle)GetValue(TimeItemLinkStyleProperty); }
            set { SetValue(TimeItemLinkStyleProperty, value); }
        }


        /// <summary>
        /// Thickness and brush of the visible line; LinkStroke also fills the arrow head.
        /// </summary>
        double _linkStrokeThickness = 1;
        Brush _linkStroke = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// TimeItemLinkItem.DrawLine gives the hit line this thickness whether or not the link is
        /// selected; only its brush switches between LinkStrokeSelected and LinkStrokeNonSelected.
        /// </summary>
        double _linkStrokeSelectedThickness = 5;
        Brush _linkStrokeSelected = new SolidColorBrush(Colors.Yellow);
        Brush _linkStrokeNonSelected = new SolidColorBrush(Colors.Transparent);
       


        public double LinkStrokeThickness
        {
            get { return _linkStrokeThickness; }
            set { _linkStrokeThickness = value; }
        }

        public Brush LinkStroke
        {
            get { return _linkStroke; }
            set { _linkStroke = value; }
        }

        public double LinkStrokeSelectedThickness
        {
            get { return _linkStrokeSelectedThickness; }
            set { _linkStrokeSelectedThickness = value; }
        }

        public Brush LinkStrokeSelected
        {
            get { return _linkStrokeSelected; }
            set { _linkStrokeSelected = value; }
        }

        public Brush LinkStrokeNonSelected
        {
            get { return _linkStrokeNonSelected; }
            set { _linkStrokeNonSelected = value; }
        }

        /// <summary>
        /// Connect runs first so that Update has a parent to invalidate. If the link is not yet in
        /// the visual tree, both calls do nothing, and the next identity change tries again.
        /// </summary>
        private static void StartIdentityChanged(Windows.DependencyObject d, Windows.DependencyPropertyChangedEventArgs e)
        {
            (d as TimeItemLink).EnsureTimeItemLinkItemConnection();
            (d as TimeItemLink).Update();
        }

        private static void StopIdentityChanged(Windows.DependencyObject d, Windows.DependencyPropertyChangedEventArgs e)
        {
            (d as TimeItemLink).EnsureTimeItemLinkItemConnection();
            (d as TimeItemLink).Update();
        }

        private void Update()
        {
            if (TimeItemLinkItem != null)
            {
                TimeItemLinkItem.Update();
            }
        }

        TimeItemLinkItem _li = null;
        public TimeItemLinkItem TimeItemLinkItem
        {
            get
            {
                return _li;
            }
        }

        /// <summary>
        /// The parent comes from the visual tree, so this succeeds only when the link sits directly
        /// inside a TimeItemLinkItem. A null parent leaves _li null, so a later call can retry.
        /// </summary>
        private void EnsureTimeItemLinkItemConnection()
        {
            if (_li == null && !_iscleanedforfree)
            {
                _li = VisualTreeHelper.GetParent(this) as TimeItemLinkItem;
                if(_li != null) _li.SetTimeItemLink(this);
            }
        }

        /// <summary>
        /// Holds the drawn segments and arrow. TimeItemLinkItem.TryToUpdate adds it as a child of
        /// this link when it is not already one, and CleanForFree removes it from whatever panel
        /// holds it.
        /// </summary>
        Canvas _drawCanvas = new Canvas();

        public Canvas DrawCanvas
        {
            get { return _drawCanvas; }
        }

        bool _userDraw = false;

        /// <summary>
        /// Only when this is true does TimeItemLinkItem.DrawLink call HandleUserDraw before the
        /// standard drawing.
        /// </summary>
        public bool UserDraw
        {
            get { return _userDraw; }
            set { _userDraw = value; }
        }

        /// <summary>
        /// After this, StartTimeItem and StopTimeItem return null, and identity changes reach no
        /// TimeItemLinkItem.
        /// </summary>
        internal void CleanForFree()
        {
            _iscleanedforfree = true;
            _li = null;
            if (_drawCanvas.Parent is Panel) (_drawCanvas.Parent as Panel).Children.Remove(_drawCanvas);
        }

        event EventHandler<LinkUserDrawEventArgs> _linkUserDrawEvent;

        public event EventHandler<LinkUserDrawEventArgs> OnUserDraw
        {
            add { _linkUserDrawEvent += value; }
            remove { _linkUserDrawEvent -= value; }
        }

        /// <summary>
        /// With no subscribers, points and continueStandardDraw are left unchanged. Handlers
        /// receive the same points array, which they may edit in place or replace, and they may set
        /// ContinueStandardDraw to false to skip the built-in lines and arrow. A replacement array
        /// needs at least six points, because DrawLink reads indexes 0 to 5.
        /// </summary>
        internal void HandleUserDraw(ref Windows.Point[] points, ref bool continueStandardDraw, int arrowDir)
        {
            if (_linkUserDrawEvent != null)
            {
                LinkUserDrawEventArgs e = new LinkUserDrawEventArgs() { Points = points, ArrowDir = arrowDir };
                e.TimeItemLink = this;
                _linkUserDrawEvent(this, e);
                continueStandardDraw = e.ContinueStandardDraw;
                points = e.Points;
            }
        }

    }
}
