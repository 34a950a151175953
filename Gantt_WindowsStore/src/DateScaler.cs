using System;
using System.Collections.Generic;

#if WINDOWS_UWP
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using Windows.UI.Input;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;
#else
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
#endif

using System.Globalization;


namespace MelriLia.GTP
	{
	public class DateScaler : Canvas
		{
		private DispatcherTimer _timer;
		private int _updatecalls;
		private int _insideDependencyPropUpdate;
		private RepeatButton _minusbutton;
		private RepeatButton _plusbutton;
		private Canvas _buttonCanvas;
		private Canvas _plusbuttonCanvas;
		private Canvas _minusbuttonCanvas;
		private DateScalerGeneric _dateScalerGeneric;
		private Canvas _drawingpad;
		private userop _userop;

		/// <summary>
		/// Creates the engine, the redraw timer, the drawing pad and the scroll buttons, and wires
		/// their events. Until the caller sets its own, the scale shows the week from today.
		/// </summary>
		public DateScaler()
			{
			_dateScalerGeneric = new DateScalerGeneric();
			_dateScalerGeneric.OnInvalidate += _dateScalerGeneric_OnInvalidate;
			_dateScalerGeneric.OnInternalStartStopChangedNotify += _dateScalerGeneric_OnInternalStartStopChangedNotify;
			_dateScalerGeneric.OnScaleChangeEvent += _dateScalerGeneric_OnScaleChangeEvent;
			_dateScalerGeneric.OnBeforeScaleOrSpanChange += _dateScalerGeneric_OnBeforeScaleOrSpanChange;

			_timer = new DispatcherTimer();
			_timer.Interval = TimeSpan.FromMilliseconds(100);
			_timer.Tick += _timer_Tick;

			Background = new SolidColorBrush(Colors.Transparent);
			_drawingpad = new Canvas();
			Children.Add(_drawingpad);

			_minusbutton = new RepeatButton() { Content = "<" };
			_minusbutton.Click += _minusbutton_Click;
			_minusbuttonCanvas = new Canvas();
			_minusbuttonCanvas.Children.Add(_minusbutton);
			_plusbutton = new RepeatButton() { Content = ">" };
			_plusbutton.Click += _plusbutton_Click;
			_plusbuttonCanvas = new Canvas();
			_plusbuttonCanvas.Children.Add(_plusbutton);
			_buttonCanvas = new Canvas();
			_buttonCanvas.Children.Add(_minusbuttonCanvas);
			_buttonCanvas.Children.Add(_plusbuttonCanvas);
			Children.Add(_buttonCanvas);

			ScaleMarkerBrush = new SolidColorBrush(Colors.Gray);
			DateScalerTextBrush = new SolidColorBrush(Colors.Black);
			FishEyeBrush = new SolidColorBrush(Color.FromArgb(48, 0, 0, 255));
			FontSizeLowBand = 10;
			FontSizeHighBand = 12;

			SizeChanged += DateScaler_SL_SizeChanged;
			InitUserInput();

			StartTime = DateTime.Today;
			StopTime = DateTime.Today.AddDays(7);
			}

		#region Start
		public static DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(DateTime), typeof(DateScaler),
			new PropertyMetadata(DateTime.MinValue, StartTimeChanged));
		public DateTime StartTime
			{
			get
				{
				return (DateTime)GetValue(StartTimeProperty);
				}
			set
				{
				SetValue(StartTimeProperty, value);
				}
			}
		#endregion



		/// <summary>
		/// Counter raised around the forward to the generic scaler so the echo from its start/stop
		/// change notification is ignored and does not write the property back while this callback
		/// runs. The finally keeps the counter balanced even if the assignment throws.
		/// </summary>
		private static void StartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
			(d as DateScaler)._insideDependencyPropUpdate++;
			try
				{
				(d as DateScaler)._dateScalerGeneric.StartTime = (DateTime)e.NewValue;
				(d as DateScaler).NotifyGanttRows();
				}
			finally
				{
				(d as DateScaler)._insideDependencyPropUpdate--;
				}
			}

		/// <summary>
		/// Counts a pending position update. While a gesture keeps the timer running, notifications
		/// are coalesced and fired on the next tick. Otherwise the owning chart is told at once.
		/// </summary>
		private void NotifyGanttRows()
			{
			_updatecalls++;
			if (_timer != null && _timer.IsEnabled)
				{
				_timer.Start();
				}
			else
				{
				NotifyGanttRowsInternal();
				}
			}

		private void _timer_Tick(object sender, object e)
			{
			NotifyGanttRowsInternal();
			}

		/// <summary>
		/// Raises the out-of-date event at most once per batch of requests and resets the counter.
		/// With no pending request, for example a timer tick after the last batch was already sent,
		/// nothing is raised.
		/// </summary>
		private void NotifyGanttRowsInternal()
			{
			if (_updatecalls > 0)
				{
				if (OnTimeItemPositionsOutOfDate != null)
					OnTimeItemPositionsOutOfDate(this, EventArgs.Empty);
				}
			_updatecalls = 0;
			}

		#region Stop
		public static DependencyProperty StopTimeProperty = DependencyProperty.Register("StopTime", typeof(DateTime), typeof(DateScaler),
			new PropertyMetadata(DateTime.MaxValue, StopTimeChanged));
		public DateTime StopTime
			{
			get
				{
				return (DateTime)GetValue(StopTimeProperty);
				}
			set
				{
				SetValue(StopTimeProperty, value);
				}
			}
		private static void StopTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
			(d as DateScaler)._insideDependencyPropUpdate++;
			try
				{
				(d as DateScaler)._dateScalerGeneric.StopTime = (DateTime)e.NewValue;
				}
			finally
				{
				(d as DateScaler)._insideDependencyPropUpdate--;
				}
			}
		#endregion



		public Int64 Datescalergeneration
			{
			get { return _dateScalerGeneric.Datescalergeneration; }
			}

		internal event EventHandler<EventArgs> OnTimeItemPositionsOutOfDate;

		/// <summary>
		/// Pushes start/stop values that the generic scaler changed itself (by zoom, pan or bounds)
		/// back into the dependency properties. Skipped while a property callback is running, since
		/// then the values came from here in the first place. Each property is written only when it
		/// differs, so no change callback fires needlessly.
		/// </summary>
		protected virtual void _dateScalerGeneric_OnInternalStartStopChangedNotify(object sender, EventArgs e)
			{
			if (_insideDependencyPropUpdate == 0)
				{
				if (_dateScalerGeneric.StopTime != this.StopTime)
					this.StopTime = _dateScalerGeneric.StopTime;

				if (_dateScalerGeneric.StartTime != this.StartTime)
					this.StartTime = _dateScalerGeneric.StartTime;
				}
			}

		#region DateScalerTextBrush
		public static DependencyProperty DateScalerTextBrushProperty = DependencyProperty.Register("DateScalerTextBrush", typeof(Brush), typeof(DateScaler),
			null);
		public Brush DateScalerTextBrush
			{
			get
				{
				return (Brush)GetValue(DateScalerTextBrushProperty);
				}
			set
				{
				SetValue(DateScalerTextBrushProperty, value);
				}
			}
		#endregion


		public DateTime LowerBound
			{
			get
				{
				return _dateScalerGeneric.LowerBound;
				}
			set
				{
				_dateScalerGeneric.LowerBound = value;
				}
			}

		public DateTime UpperBound
			{
			get
				{
				return _dateScalerGeneric.UpperBound;
				}
			set
				{
				_dateScalerGeneric.UpperBound = value;
				}
			}


		public Style MinusbuttonStyle
			{
			get
				{
				return _minusbutton.Style;
				}
			set
				{
				_minusbutton.Style = value;
				}
			}

		public Style PlusbuttonStyle
			{
			get
				{
				return _plusbutton.Style;
				}
			set
				{
				_plusbutton.Style = value;
				}
			}

		public RepeatButton MinusButton
			{
			get
				{
				return _minusbutton;
				}
			protected set
				{
				_minusbutton = value;
				}
			}

		public RepeatButton PlusButton
			{
			get
				{
				return _plusbutton;
				}
			protected set
				{
				_plusbutton = value;
				}
			}

		public Visibility MinusbuttonVisibility
			{
			get
				{
				return MinusButton.Visibility;
				}
			set
				{
				MinusButton.Visibility = value;
				}
			}

		public Visibility PlusbuttonVisibility
			{
			get
				{
				return PlusButton.Visibility;
				}
			set
				{
				PlusButton.Visibility = value;
				}
			}




#if WINDOWS_UWP
		private GestureStuff _gestureStuff;

		/// <summary>
		/// Touch: a drag pans the scale and a pinch zooms it, through a gesture recognizer.
		/// </summary>
		private void InitUserInput()
			{
			_gestureStuff = new GestureStuff(this, this);
			_gestureStuff.GestureRecognizer.ManipulationStarted += GestureRecognizer_ManipulationStarted;
			_gestureStuff.GestureRecognizer.ManipulationUpdated += GestureRecognizer_ManipulationUpdated;
			_gestureStuff.GestureRecognizer.ManipulationCompleted += GestureRecognizer_ManipulationCompleted;
			}

		/// <summary>
		/// Ending the gesture stops the timer via CurrentUserOperation, so any request still queued
		/// must be flushed here or the chart would keep stale item positions.
		/// </summary>
		private void GestureRecognizer_ManipulationCompleted(Windows.UI.Input.GestureRecognizer sender, Windows.UI.Input.ManipulationCompletedEventArgs args)
			{
			this.CurrentUserOperation = userop.none;
			NotifyGanttRowsInternal();
			}

		/// <summary>
		/// A pinch takes priority over a drag. Expansion is clamped to plus or minus 10 so that one
		/// jumpy touch frame cannot zoom too far. Values within plus or minus 0.5 count as noise
		/// and fall through to panning. The sign is inverted so that spreading the fingers zooms
		/// in. In schedule mode the time axis is vertical, so the Y coordinate is used instead of
		/// X.
		/// </summary>
		private void GestureRecognizer_ManipulationUpdated(Windows.UI.Input.GestureRecognizer sender, Windows.UI.Input.ManipulationUpdatedEventArgs e)
			{
			Point pos = e.Position;

			double expansion = e.Delta.Expansion;
			if (expansion > 10)
				expansion = 10;
			else if (expansion < -10)
				expansion = -10;

			if (Math.Abs(expansion) > .5)
				{
				if (!ScheduleMode)
					{
					CurrentUserOperation = userop.zoom;
					_dateScalerGeneric.Zoom(-expansion, pos.X);
					}
				else if (ScheduleMode)
					{
					CurrentUserOperation = userop.zoom;
					_dateScalerGeneric.Zoom(-expansion, pos.Y);
					}

				}
			else
				{
				// Only the delta along the time axis pans. Movement across the axis is ignored.
				if (e.Delta.Translation.X != 0 && !ScheduleMode)
					{
					CurrentUserOperation = userop.pan;
					_dateScalerGeneric.Pan(-e.Delta.Translation.X);
					}
				else if (e.Delta.Translation.Y != 0 && ScheduleMode)
					{
					CurrentUserOperation = userop.pan;
					_dateScalerGeneric.Pan(-e.Delta.Translation.Y);
					}
				}

			}
		


		private void GestureRecognizer_ManipulationStarted(Windows.UI.Input.GestureRecognizer sender, Windows.UI.Input.ManipulationStartedEventArgs e)
			{
			}
#else
		/// <summary>
		/// Mouse: pressing and dragging pans the scale, the wheel zooms around the pointer.
		/// </summary>
		private void InitUserInput()
			{
			MouseLeftButtonDown += DateScaler_MouseLeftButtonDown;
			MouseMove += DateScaler_MouseMove;
			MouseLeftButtonUp += DateScaler_MouseLeftButtonUp;
			MouseWheel += DateScaler_MouseWheel;
			}

		private double AlongTimeAxis(Point p)
			{
			return ScheduleMode ? p.Y : p.X;
			}

		private void DateScaler_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
			{
			_mbDown = true;
			_mouseDownPoint = e.GetPosition(this);
			_previousMouseValue = AlongTimeAxis(_mouseDownPoint);
			CaptureMouse();
			}

		/// <summary>
		/// The scale follows the pointer: dragging to the right shows earlier times.
		/// </summary>
		private void DateScaler_MouseMove(object sender, MouseEventArgs e)
			{
			if (!_mbDown)
				return;
			double value = AlongTimeAxis(e.GetPosition(this));
			if (value != _previousMouseValue)
				{
				CurrentUserOperation = userop.pan;
				_dateScalerGeneric.Pan(_previousMouseValue - value);
				_previousMouseValue = value;
				}
			}

		/// <summary>
		/// As at the end of a gesture, requests still queued on the timer are flushed.
		/// </summary>
		private void DateScaler_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
			{
			_mbDown = false;
			ReleaseMouseCapture();
			CurrentUserOperation = userop.none;
			NotifyGanttRowsInternal();
			}

		/// <summary>
		/// Turning the wheel away from the user zooms in, keeping the time under the pointer.
		/// </summary>
		private void DateScaler_MouseWheel(object sender, MouseWheelEventArgs e)
			{
			_dateScalerGeneric.Zoom(-e.Delta / 12.0, AlongTimeAxis(e.GetPosition(this)));
			e.Handled = true;
			}
#endif



		protected virtual void _plusbutton_Click(object sender, RoutedEventArgs e)
			{
			_dateScalerGeneric.Pan(10);
			}

		protected virtual void _minusbutton_Click(object sender, RoutedEventArgs e)
			{
			_dateScalerGeneric.Pan(-10);
			}



		public int[] VisibleHours
			{
			get
				{
				return _dateScalerGeneric.VisibleHours;
				}
			set
				{
				_dateScalerGeneric.ShowHours(value);
				}
			}

		public DayOfWeek[] VisibleDays
			{
			get
				{
				return _dateScalerGeneric.VisibleDays;
				}
			set
				{
				_dateScalerGeneric.ShowDays(value);
				}
			}

		public System.Globalization.DateTimeFormatInfo CultureInfoDateTimeFormat
			{
			get
				{
				return _dateScalerGeneric.CultureInfoDateTimeFormat;
				}
			set
				{
				_dateScalerGeneric.CultureInfoDateTimeFormat = value;
				Invalidate();
				}
			}

		public bool ShowWeekNumbers
			{
			get
				{
				return _dateScalerGeneric.ShowWeekNumbers;
				}
			set
				{
				_dateScalerGeneric.ShowWeekNumbers = value;
				Invalidate();
				}
			}




		public virtual double TimeToPixel(DateTime time)
			{
			return _dateScalerGeneric.TimeToPixel(time);
			}

		public virtual DateTime PixelToTime(double pos)
			{
			return _dateScalerGeneric.PixelToTime(pos);
			}



		/// <summary>
		/// Any active operation starts the timer that batches chart notifications. Returning to
		/// none stops it, so later changes notify immediately again. Setting it assumes _timer is
		/// already created.
		/// </summary>
		public userop CurrentUserOperation
			{
			get
				{
				return _userop;
				}
			private set
				{
				_userop = value;
				if (_userop != userop.none)
					_timer.Start();
				else
					_timer.Stop();
				}
			}
		bool _mbDown;
		Point _mouseDownPoint;
		private double _previousMouseValue;

		public bool ScaleOperationInProgress
			{
			get
				{
				return _mbDown;
				}
			}

		protected virtual void DateScaler_SL_SizeChanged(object sender, SizeChangedEventArgs e)
			{
			InvalidateArrange();
			}

		protected virtual void _dateScalerGeneric_OnInvalidate(object sender, EventArgs e)
			{
			Invalidate();
			}

		bool _contentIsInvalidated = true;
		bool _inRender = false;

		/// <summary>
		/// Returns early while rendering, so work done during a render cannot schedule another
		/// arrange for itself, and while a redraw is already pending. A single arrange pass
		/// consumes the flag.
		/// </summary>
		public void Invalidate()
			{
			if (_inRender)
				return;
			if (_contentIsInvalidated)
				return;

			_contentIsInvalidated = true;
			InvalidateArrange();
			}


		/// <summary>
		/// Unbounded sizes are replaced by 50 pixels each way, so the scaler always calculates over
		/// a finite area. The owning chart is looked up on every arrange because the parent can
		/// change without notice.
		/// </summary>
		protected override Size ArrangeOverride(Size availableSize)
			{
			if (double.IsInfinity(availableSize.Height))
				availableSize.Height = 50;
			if (double.IsInfinity(availableSize.Width))
				availableSize.Width = 50;

			CheckForOwningGanttRef();

			// Recalculation and re-clipping happen only when the size actually changed. Otherwise
			// only the buttons are placed and a pending redraw, if any, is done.
			if (_dateScalerGeneric.CalcWidth != availableSize.Width
			|| _dateScalerGeneric.CalcHeight != availableSize.Height)
				{
				_dateScalerGeneric.CalcWidth = availableSize.Width;
				_dateScalerGeneric.CalcHeight = availableSize.Height;
				_dateScalerGeneric.CalculationAreaUpdate();

				_drawingpad.Width = _dateScalerGeneric.CalcWidth;
				_drawingpad.Height = _dateScalerGeneric.CalcHeight;
				RectangleGeometry r1 = new RectangleGeometry();
				r1.Rect = new Rect(0, 0, _drawingpad.Width, _drawingpad.Height);
				_drawingpad.Clip = r1;

				_contentIsInvalidated = true;
				}

			if (MinusButton != null)
				{
				Canvas.SetTop(_minusbuttonCanvas, 0);
				Canvas.SetLeft(_minusbuttonCanvas, 0);
				// In schedule mode the buttons are rotated 90 degrees about their top left corner.
				// That rotation swings them into negative X, so they are shifted right by their
				// own height. The plus button is also moved down to the bottom edge: for example,
				// with a height of 400 and a button width of 30 it lands at Y = 370.
				if (ScheduleMode)
					{
					TransformGroup tg = new TransformGroup();
					RotateTransform rt1 = new RotateTransform();
					rt1.Angle = 90;
					rt1.CenterX = 0;
					rt1.CenterY = 0;
					tg.Children.Add(rt1);
					TranslateTransform tr1 = new TranslateTransform();
					tr1.X = MinusButton.DesiredSize.Height;
					tg.Children.Add(tr1);
					_minusbuttonCanvas.RenderTransform = tg;

					}
				else
					{
					_minusbuttonCanvas.RenderTransform = null;
					}

				if (ScheduleMode)
					{
					TransformGroup tg = new TransformGroup();
					RotateTransform rt1 = new RotateTransform();
					rt1.Angle = 90;
					rt1.CenterX = 0;
					rt1.CenterY = 0;
					tg.Children.Add(rt1);
					TranslateTransform tr1 = new TranslateTransform();
					tr1.X = PlusButton.DesiredSize.Height;
					tr1.Y = availableSize.Height - PlusButton.DesiredSize.Width;
					tg.Children.Add(tr1);
					_plusbuttonCanvas.RenderTransform = tg;
					}
				else
					{
					Canvas.SetTop(_plusbuttonCanvas, 0);
					// In horizontal mode the plus button sits flush with the right edge, its left
					// at width minus its own width.
					Canvas.SetLeft(_plusbuttonCanvas, availableSize.Width - PlusButton.DesiredSize.Width);
					_plusbuttonCanvas.RenderTransform = null;
					}
				}


			RenderContent_Economic(availableSize);

			return base.ArrangeOverride(availableSize);
			}

        public Gantt OwningGanttRef
			{
			get
				{
				CheckForOwningGanttRef();
				return _owningGanttRef;
				}
			}

        Gantt _owningGanttRef;
        DependencyObject _lastseenparent;

		/// <summary>
		/// The full ancestor search runs only when the direct visual parent differs from the one
		/// seen last time. A null parent leaves the existing registration in place.
		/// </summary>
		protected virtual void CheckForOwningGanttRef()
			{
			DependencyObject curr = VisualTreeHelper.GetParent(this);

			if (curr != _lastseenparent)
				{
				_lastseenparent = curr;
				if (_lastseenparent != null)
					{
					InitAncestorGanttRef();
					}
				}
			}


		/// <summary>
		/// Walks up the visual tree to the nearest Gantt. Unregisters from the old chart before
		/// registering with the new one, so a scaler is registered with at most one chart found
		/// this way. If no Gantt is found, the reference stays null and the old chart is not
		/// unregistered.
		/// </summary>
		protected virtual void InitAncestorGanttRef()
			{
			Gantt oldparent = _owningGanttRef;
			_owningGanttRef = null;
			for (DependencyObject dop = VisualTreeHelper.GetParent(this); dop != null; dop = VisualTreeHelper.GetParent(dop))
				{
				if (dop is Gantt)
					{
					_owningGanttRef = dop as Gantt;
					if (oldparent != null)
						oldparent.UnRegisterDateScaler(this);

					_owningGanttRef.RegisterDateScaler(this);
					return;
					}
				}
			}

		/// <summary>
		/// The flag is cleared before drawing, so an Invalidate raised during drawing is dropped by
		/// the _inRender guard rather than looping. Drawing moves markers, so the chart is asked to
		/// refresh item positions after each real redraw.
		/// </summary>
		protected virtual void RenderContent_Economic(Size Size)
			{
			if (_contentIsInvalidated)
				{
				_contentIsInvalidated = false;
				try
					{
					_inRender = true;
					RenderContent(Size);
					NotifyGanttRows();

					LicenseCheck();
					}
				finally
					{
					_inRender = false;
					}
				}
			}

		private string _Serial;
		public string Serial
			{
			get
				{
				return _Serial;
				}
			set
				{
				_Serial = value;
				}

			}

		private string _RTKey;
		public string RTKey
			{
			get
				{
				return _RTKey;
				}
			set
				{
				_RTKey = value;
				}

			}

		/// <summary>
		/// Returns the first dot-separated segment of the application class's full name, or the
		/// whole name when it contains no dot.
		/// </summary>
		public static string GetAppName()
			{
			string res = Application.Current.GetType().FullName;
			string[] split = res.Split('.');
			
			if (split.Length > 0)
				res = split[0];
			return res;
			}

		private void LicenseCheck()
			{
			if (IsInDesignMode())
				return;
#if !WINDOWS_UWP
			LicenseState state = LicenseCheckCall.State(Serial ?? "", RTKey ?? "");
			if (state == LicenseState.evaluation || state == LicenseState.expired || state == LicenseState.error || state == LicenseState.requestRTKey)
				_drawingpad.Children.Add(new TextBlock() { Text = state.ToString(), FontSize = 9, Foreground = DateScalerTextBrush });
#endif
			}





		private bool IsInDesignMode()
			{
#if WINDOWS_UWP
			return DesignMode.DesignModeEnabled;
#else
			return DesignerProperties.GetIsInDesignMode(this);
#endif
			}



		/// <summary>
		/// Restricts drawing on the given canvas to the span from x1 to x2 along the time axis. The
		/// span is vertical when the view is flipped.
		/// </summary>
		protected virtual void SetClip(Size Size, Canvas dp, double x1, double x2)
			{
			RectangleGeometry clip = new RectangleGeometry();
			if (_dateScalerGeneric.FlipView)
				clip.Rect = new Rect(0, x1, Size.Width, x2 - x1);
			else
				clip.Rect = new Rect(x1, 0, x2 - x1, Size.Height);
			dp.Clip = clip;
			}


		public object ScrollButtonMinusContent
			{
			get
				{
				return MinusButton.Content;
				}
			set
				{
				MinusButton.Content = value;
				}
			}

		public object ScrollButtonPlusContent
			{
			get
				{
				return PlusButton.Content;
				}
			set
				{
				PlusButton.Content = value;
				}
			}

		public List<DateScaleMark> ScaleMarkersHigh
			{
			get
				{
				return _dateScalerGeneric.ScaleMarkersHigh;
				}
			}

		public List<DateScaleMark> ScaleMarkersLow
			{
			get
				{
				return _dateScalerGeneric.ScaleMarkersLow;
				}
			}

		/// <summary>
		/// The pad is cleared first because every render rebuilds all children. With the fish eye
		/// enabled, the axis is split into three clipped canvases: before the band, the band
		/// itself, and after it. The band uses its own resolution and gets a filled background.
		/// Exceptions are swallowed, so a failed draw leaves a partial or empty ruler and does not
		/// break layout.
		/// </summary>
		protected virtual void RenderContent(Size Size)
			{
			_drawingpad.Children.Clear();

			try
				{
				_dateScalerGeneric.InitValuesForDraw();

				double scaleMarkersHigh_boxyhigh = _dateScalerGeneric.UpperMarkerY;
				double scaleMarkersHigh_boxylow = _dateScalerGeneric.LowerMarkerY;
				double scaleMarkersLow_boxyhigh = scaleMarkersHigh_boxylow;
				double scaleMarkersLow_boxylow;

				double top = 0;
				double bottom;
				double fishEyeLow = _dateScalerGeneric.FishEyeLow;
				double fishEyeHigh = _dateScalerGeneric.FishEyeHigh;

				// When flipped, the time axis runs down the height and the marker depth across the
				// width. Otherwise the reverse applies. The lowest marker line sits one pixel
				// inside the edge.
				if (_dateScalerGeneric.FlipView)
					{
					scaleMarkersLow_boxylow = Size.Width - 1;
					bottom = Size.Height;
					}
				else
					{
					scaleMarkersLow_boxylow = Size.Height - 1;
					bottom = Size.Width;
					}

				if (_dateScalerGeneric.FishEyeEnabled)
					{
					Canvas firstCanvas = new Canvas();
					Canvas fishEyeCanvas = new Canvas();
					Canvas secondCanvas = new Canvas();
					_drawingpad.Children.Add(firstCanvas);
					_drawingpad.Children.Add(fishEyeCanvas);
					_drawingpad.Children.Add(secondCanvas);

					SetClip(Size, firstCanvas, top, fishEyeLow);
					SetClip(Size, fishEyeCanvas, fishEyeLow, fishEyeHigh);
					SetClip(Size, secondCanvas, fishEyeHigh, bottom);

					DoAllDateScalerDrawing(firstCanvas, _dateScalerGeneric.BackgroundResolution, AreaEnum.NormalFirst, top, fishEyeLow, scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow, scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);

					Rectangle r = new Rectangle();
					fishEyeCanvas.Children.Add(r);
					if (_dateScalerGeneric.FlipView)
						{
						r.Height = fishEyeHigh - fishEyeLow;
						r.Width = Size.Width;
						r.RenderTransform = new TranslateTransform() { X = 0, Y = fishEyeLow };
						}
					else
						{
						r.Width = fishEyeHigh - fishEyeLow;
						r.Height = Size.Height;
						r.RenderTransform = new TranslateTransform() { X = fishEyeLow, Y = 0 };
						}
					r.Fill = FishEyeBrush;
					r.Stroke = r.Fill;

					DoAllDateScalerDrawing(fishEyeCanvas, _dateScalerGeneric.FishEyeResolution, AreaEnum.FishEye, fishEyeLow, fishEyeHigh, scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow, scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);

					DoAllDateScalerDrawing(secondCanvas, _dateScalerGeneric.BackgroundResolution, AreaEnum.NormalSecond, fishEyeHigh, bottom, scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow, scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);

					}
				else
					{
					DoAllDateScalerDrawing(_drawingpad, _dateScalerGeneric.BackgroundResolution, AreaEnum.NormalFirst, 0, bottom, scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow, scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow);
					}
				}
			catch
				{
				}
			}


		/// <summary>
		/// Schedule layout for fine resolutions: the minute or second labels are right-aligned
		/// against xright minus 5. Each hour's first label is collected for a larger hour label
		/// placed to the left of the widest minute label.
		/// </summary>
		protected virtual void DoScheduleTimeLayoutForSmallIntervals(Canvas dp, TimeResolution resolution, AreaEnum aArea, double ystart, double ystop, double xleft, double xmiddle, double xright)
			{
			for (int i = 0; i < _dateScalerGeneric.AllRulerLines.Count; i++)
				{
				ScaleLine sl = _dateScalerGeneric.AllRulerLines[i];
				if (sl.area == aArea)
					DrawLine_FlipAware(dp, ScaleMarkerBrush, sl.x1, sl.y1, sl.x2, sl.y2);
				}

			List<DeferedTextOut> hourLabels = new List<DeferedTextOut>();

			int prevHour = -1;
			DeferedTextOut firstKept = null;
			DeferedTextOut firstkeptAfter = null;
			double textRight = xright - 5;
			double textwidthMax = 0;

			for (int i = 0; i < _dateScalerGeneric.DeferedTextOuts.Count; i++)
				{
				DeferedTextOut o = _dateScalerGeneric.DeferedTextOuts[i];
				if (o.area == aArea && !o.longIntervall)
					{
					o.text = _dateScalerGeneric.GetMinutesAndSeconds(resolution, o.drawMarker);

					// Remembers the first label past the start of the area, to use when the only
					// collected hour label begins before the visible area.
					if (firstkeptAfter == null && firstKept != null)
						if (o.center > ystart)
							{
							firstkeptAfter = o;
							}

					if (firstKept == null)
						firstKept = o;

					if (prevHour != o.drawMarker.Hour)
						{
						hourLabels.Add(o);
						}
					prevHour = o.drawMarker.Hour;
					FrameworkElement tb = CreateTextBlock(dp, o.text, textRight, o.center, false, o);
					tb.Measure(new Size(double.MaxValue, double.MaxValue));
					TranslateTransform tf = tb.RenderTransform as TranslateTransform;
					tf.X = tf.X - tb.DesiredSize.Width;
					if (tb.DesiredSize.Width > textwidthMax)
						textwidthMax = tb.DesiredSize.Width;
					}
				}

			// When no hour label was collected, the first label is used. When the single hour
			// label lies before ystart, the first one inside the area replaces it.
			if ((hourLabels.Count == 0) && (firstKept != null))
				hourLabels.Add(firstKept);

			if ((hourLabels.Count == 1) && (firstkeptAfter != null) && (hourLabels[0].center < ystart))
				{
				hourLabels.Clear();
				hourLabels.Add(firstkeptAfter);
				}


			for (int i = 0; i < hourLabels.Count; i++)
				{

				DeferedTextOut o = hourLabels[i];

				if (_dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm)
					o.text = o.drawMarker.Hour.ToString();
				else
					o.text = o.drawMarker.ToString("%h");
				o.longIntervall = true;

				FrameworkElement tb = CreateTextBlock(dp, o.text, textRight, o.center, true, o);
                tb.Measure(new Size(double.MaxValue, double.MaxValue));
                TranslateTransform tf = tb.RenderTransform as TranslateTransform;
				tf.X = tf.X - (tb.DesiredSize.Width + textwidthMax);

				// In 12-hour mode the AM/PM designator is drawn only once, next to the first
				// hour label.
				if (!_dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm)
					if (i == 0)
						CreateTextBlock(dp, o.drawMarker.ToString("tt"), textRight, o.center, false, o);
				}
			}



		#region OnTextOutOverride
		public event EventHandler<TextOutOverrideArgs> OnTextOutOverride;
		#endregion


		#region FontSizeLowBand
		private double _fontSizeLowBand;
		public double FontSizeLowBand
			{
			get
				{
				return _fontSizeLowBand;
				}
			set
				{
				_fontSizeLowBand = value;
				}

			}
		#endregion


		#region FontSizeHighBand
		private double _fontSizeHighBand;
		public double FontSizeHighBand
			{
			get
				{
				return _fontSizeHighBand;
				}
			set
				{
				_fontSizeHighBand = value;
				}
			}
		#endregion



		/// <summary>
		/// Builds a label and lets an OnTextOutOverride handler restyle it or supply a replacement
		/// element. Whatever element is finally used gets a fresh TranslateTransform at (x, y).
		/// Callers rely on that to shift it after measuring.
		/// </summary>
		private FrameworkElement CreateTextBlock(Canvas dp, string s, double x, double y, bool extralargetext, DeferedTextOut dto)
			{
			TextBlock tb = new TextBlock();
			if (DateScalerTextBrush != null)
				{
				tb.Foreground = DateScalerTextBrush;
				}
			if (extralargetext)
				{
				tb.FontSize = FontSizeHighBand;
				}
			else
				{
				tb.FontSize = FontSizeLowBand;
				}

			tb.Text = s;
			FrameworkElement res = tb;

			TextOutOverrideArgs overrideargs;
			if (OnTextOutOverride != null)
				{
				overrideargs = new TextOutOverrideArgs() { TextBlock = tb, IsLargeSchemaText = extralargetext, Time = dto.drawMarker, IsUpperBand = dto.longIntervall, ReturnCanvasToUseInstead = null, Area = dto.area, Resolution = dto.resolution };
				OnTextOutOverride(this, overrideargs);
				if (overrideargs.ReturnCanvasToUseInstead != null)
					res = overrideargs.ReturnCanvasToUseInstead;
				}
			dp.Children.Add(res);
			TranslateTransform tf = new TranslateTransform();
			res.RenderTransform = tf;
			tf.X = x;
			tf.Y = y;

			return res;
			}



		protected virtual void DoAllDateScalerDrawing(Canvas dp, TimeResolution resolution, AreaEnum aArea, double areapixmin, double areapixmax, double scaleMarkersHigh_boxyhigh, double scaleMarkersHigh_boxylow, double scaleMarkersLow_boxyhigh, double scaleMarkersLow_boxylow)
			{

			if (_dateScalerGeneric.GetUseScheduleTimeLayout(resolution))
				{
				DoScheduleTimeLayoutForSmallIntervals(dp, resolution, aArea, areapixmin, areapixmax, scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow, scaleMarkersLow_boxylow);
				}
			else
				{
				for (int i = 0; i < _dateScalerGeneric.DeferedTextOuts.Count; i++)
					{
					DeferedTextOut o = _dateScalerGeneric.DeferedTextOuts[i];
					if (o.area == aArea)
						{
						FrameworkElement tb = CreateTextBlock(dp, o.text, 0, 0, false, o);
						tb.Measure(new Size(double.MaxValue, double.MaxValue));
						// The label is centred on the marker. For example, a 40 pixel wide
						// label at center 100 spans 80 to 120.
						double textstartpos = o.center - tb.DesiredSize.Width / 2;
						double textendpos = o.center + tb.DesiredSize.Width / 2;
						TranslateTransform tf = tb.RenderTransform as TranslateTransform;

						// When flipped, the label is rotated -90 degrees. Rotating a block
						// upward lifts it by its width, so it is placed at its end position to
						// read bottom-to-top centred on the marker.
						if (_dateScalerGeneric.FlipView)
							{
							tf.X = o.y + _dateScalerGeneric.PixelsFromLineAboveToScalerText;
							tf.Y = textendpos;
							TransformGroup tg = new TransformGroup();
							tb.RenderTransform = tg;
							RotateTransform rt1 = new RotateTransform();
							rt1.Angle = -90;
							tg.Children.Add(rt1);
							tg.Children.Add(tf);
							}
						else
							{
							tf.X = textstartpos;
							tf.Y = o.y + _dateScalerGeneric.PixelsFromLineAboveToScalerText;
							}

						}
					}


				for (int i = 0; i < _dateScalerGeneric.AllRulerLines.Count; i++)
					{
					ScaleLine sl = _dateScalerGeneric.AllRulerLines[i];
					if (sl.area == aArea)
						DrawLine_FlipAware(dp, ScaleMarkerBrush, sl.x1, sl.y1, sl.x2, sl.y2);
					}

				if (_dateScalerGeneric.Boxes)
					{
					DrawBoxes1(dp, areapixmin, areapixmax, _dateScalerGeneric.ScaleMarkersHigh, scaleMarkersHigh_boxyhigh, scaleMarkersHigh_boxylow, aArea);
					DrawBoxes1(dp, areapixmin, areapixmax, _dateScalerGeneric.ScaleMarkersLow, scaleMarkersLow_boxyhigh, scaleMarkersLow_boxylow, aArea);
					}
				}
			}

		protected virtual void DrawBoxes1(Canvas dp, double pixmin, double pixmax, System.Collections.Generic.List<DateScaleMark> positions, double yhigh, double ylow, AreaEnum aArea)
			{
			for (int i = 0; i < positions.Count; i++)
				{
				DateScaleMark sm = positions[i];
				if (aArea == sm.Area)
					{
					if (!sm.LongIntervall)
						if (_dateScalerGeneric.RulerIsApplicable(sm))
							continue;

					double l = sm.LinePos;
					if (!((pixmax < l) || (pixmin > l)))
						{
						DrawLine_FlipAware(dp, ScaleMarkerBrush, l, yhigh, l, ylow);
						}
					}
				}

			if (_dateScalerGeneric.DrawBoxDivider)
				{
				DrawLine_FlipAware(dp, ScaleMarkerBrush, pixmin, yhigh, pixmax, yhigh);
				DrawLine_FlipAware(dp, ScaleMarkerBrush, pixmin, ylow, pixmax, ylow);
				}
			}


		/// <summary>
		/// Callers always pass coordinates with x along the time axis. When flipped, the axes are
		/// swapped here, so the drawing code never needs two versions.
		/// </summary>
		protected virtual void DrawLine_FlipAware(Canvas dp, Brush b, double x1, double y1, double x2, double y2)
			{
			Line l = new Line();
			dp.Children.Add(l);
			l.Stroke = b;
			l.StrokeThickness = 1;
			if (_dateScalerGeneric.FlipView)
				{
				l.X1 = y1;
				l.Y1 = x1;
				l.X2 = y2;
				l.Y2 = x2;
				}
			else
				{
				l.X1 = x1;
				l.Y1 = y1;
				l.X2 = x2;
				l.Y2 = y2;
				}
			}


		#region FishEyeBrush
		private Brush _fishEyeBrush;
		public Brush FishEyeBrush
			{
			get
				{
				return _fishEyeBrush;
				}
			set
				{
				_fishEyeBrush = value;
				Invalidate();
				}
			}
		#endregion



		public double PixelsFromLineAboveToScalerText
			{
			get
				{
				return _dateScalerGeneric.PixelsFromLineAboveToScalerText;
				}
			set
				{
				_dateScalerGeneric.PixelsFromLineAboveToScalerText = value;
				}
			}

		public double PixelsFromBottomUpperLine
			{
			get
				{
				return _dateScalerGeneric.PixelsFromBottomUpperLine;
				}
			set
				{
				_dateScalerGeneric.PixelsFromBottomUpperLine = value;
				}
			}


		public double PixelsFromBottomLowerLine
			{
			get
				{
				return _dateScalerGeneric.PixelsFromBottomLowerLine;
				}
			set
				{
				_dateScalerGeneric.PixelsFromBottomLowerLine = value;
				}
			}

		public double PixelsForModeSwitch
			{
			get
				{
				return _dateScalerGeneric.PixelsForModeSwitch;
				}
			set
				{
				_dateScalerGeneric.PixelsForModeSwitch = value;
				}
			}

		public double PixelsForModeSwitch_NarrowDays
			{
			get
				{
				return _dateScalerGeneric.PixelsForModeSwitch_NarrowDays;
				}
			set
				{
				_dateScalerGeneric.PixelsForModeSwitch_NarrowDays = value;
				}
			}


		/// <summary>
		/// Schedule mode is the flipped, vertical layout of the generic scaler.
		/// </summary>
		public bool ScheduleMode
			{
			get
				{
				return _dateScalerGeneric.FlipView;
				}
			set
				{
				_dateScalerGeneric.FlipView = value;
				}
			}

		public bool ReScaleWithControl
			{
			get
				{
				return _dateScalerGeneric.ReScaleWithControl;
				}
			set
				{
				_dateScalerGeneric.ReScaleWithControl = value;
				}
			}

		public bool FishEyeEnabled
			{
			get
				{
				return _dateScalerGeneric.FishEyeEnabled;
				}
			set
				{
				_dateScalerGeneric.FishEyeEnabled = value;
				}
			}

		public double FishEyeHigh
			{
			get
				{
				return _dateScalerGeneric.FishEyeHigh;
				}
			set
				{
				_dateScalerGeneric.FishEyeHigh = value;
				}
			}

		public double FishEyeLow
			{
			get
				{
				return _dateScalerGeneric.FishEyeLow;
				}
			set
				{
				_dateScalerGeneric.FishEyeLow = value;
				}
			}

		public bool UseScheduleTimeLayoutForSmallIntervals
			{
			get
				{
				return _dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals;
				}
			set
				{
				_dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals = value;
				}
			}


		public bool UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm
			{
			get
				{
				return _dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm;
				}
			set
				{
				_dateScalerGeneric.UseScheduleTimeLayoutForSmallIntervals24HourNotAmPm = value;
				}
			}



		public TimeResolution ZoomIntoResolution
			{
			get
				{
				return _dateScalerGeneric.ZoomIntoResolution;
				}
			set
				{
				_dateScalerGeneric.ZoomIntoResolution = value;
				}
			}

		public bool UseDayNumbersNotWeeks
			{
			get
				{
				return _dateScalerGeneric.UseDayNumbersNotWeeks;
				}
			set
				{
				_dateScalerGeneric.UseDayNumbersNotWeeks = value;
				}
			}


		public bool DrawBoxDivider
			{
			get
				{
				return _dateScalerGeneric.DrawBoxDivider;
				}
			set
				{
				_dateScalerGeneric.DrawBoxDivider = value;
				}
			}

		public bool Boxes
			{
			get
				{
				return _dateScalerGeneric.Boxes;
				}
			set
				{
				_dateScalerGeneric.Boxes = value;
				}
			}


		public bool BoxesOnDaysRulerOnTime
			{
			get
				{
				return _dateScalerGeneric.BoxesOnDaysRulerOnTime;
				}
			set
				{
				_dateScalerGeneric.BoxesOnDaysRulerOnTime = value;
				}
			}


		public string WeekSpanFirstFormat
			{
			get
				{
				return _dateScalerGeneric.WeekSpanFirstFormat;
				}
			set
				{
				_dateScalerGeneric.WeekSpanFirstFormat = value;
				}
			}

		public string WeekSpanSecondFormat
			{
			get
				{
				return _dateScalerGeneric.WeekSpanSecondFormat;
				}
			set
				{
				_dateScalerGeneric.WeekSpanSecondFormat = value;
				}
			}




		public virtual void Zoom(double level, double downPoint)
			{
			_dateScalerGeneric.Zoom(level, downPoint);
			}

		public virtual void Pan(double distance)
			{
			_dateScalerGeneric.Pan(distance);
			}

		public virtual void FishEyeMove(double fishEyeDistance)
			{
			_dateScalerGeneric.FishEyeMove(fishEyeDistance);
			}

		public virtual void FishEyeResize(double fishEyeChange)
			{
			_dateScalerGeneric.FishEyeResize(fishEyeChange);
			}

		public FishEyeMagnification FishEyeMagnification
			{
			get
				{
				return _dateScalerGeneric.FishEyeMagnification;
				}
			set
				{
				_dateScalerGeneric.FishEyeMagnification = value;
				}
			}

		#region ScaleMarkerBrush
		private Brush _scaleMarkerBrush;
		public Brush ScaleMarkerBrush
			{
			get
				{
				return _scaleMarkerBrush;
				}
			set
				{
				_scaleMarkerBrush = value;
				Invalidate();
				}
			}
		#endregion




		#region Prefix and Starts

		public string PrefixWeek
			{
			get
				{
				return _dateScalerGeneric.PrefixWeek;
				}
			set
				{
				_dateScalerGeneric.PrefixWeek = value;
				}
			}

		public string PrefixQuarter
			{
			get
				{
				return _dateScalerGeneric.PrefixQuarter;
				}
			set
				{
				_dateScalerGeneric.PrefixQuarter = value;
				}
			}

		public DayOfWeek StartOfWeek
			{
			get { return _dateScalerGeneric.StartOfWeek; }
			set { _dateScalerGeneric.StartOfWeek = value; }
			}
		#endregion





		#region OnBeforeScaleOrSpanChange
		public event BeforeScaleOrSpanChangeEventHandler OnBeforeScaleOrSpanChange;
		#endregion


		#region OnScaleChangeEvent
		public event EventHandler OnScaleChangeEvent;
		#endregion


		protected virtual void _dateScalerGeneric_OnScaleChangeEvent(object sender, EventArgs e)
			{
			if (OnScaleChangeEvent != null)
				OnScaleChangeEvent(this, e);
			}

		protected virtual void _dateScalerGeneric_OnBeforeScaleOrSpanChange(object dateScaler, BeforeScaleOrSpanChangeArgs e)
			{
			if (OnBeforeScaleOrSpanChange != null)
				OnBeforeScaleOrSpanChange(this, e);
			}

		/// <summary>
		/// Current gesture state. Any value other than none keeps chart notifications batched on
		/// the timer.
		/// </summary>
		public enum userop
			{
			none,
			zoom,
			pan,
			fisheyemove,
			fisheyeresize,
			}
		}
	}
