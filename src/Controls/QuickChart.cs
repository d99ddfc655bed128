/*
 * Draws an array of numbers as a polyline on a templated canvas, with optional background bands, a
 * centred threshold band, grid lines and a border drawn beneath the line. Drawing runs when
 * GraphData changes, when the handlers for load and size change fire, and in each case goes
 * through ConvertData, which scales the values to canvas pixels and hands the points to DrawChart.
 * DrawChart clears the canvas and adds its layers in a fixed order, so the data line is added last
 * and sits on top. The canvas is found in OnApplyTemplate, and every drawing path depends on it
 * and on its ActualWidth and ActualHeight. Only a GraphData change redraws by itself; the styling
 * properties take effect at the next redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MimeTec.Applications.VPad.Controls
{
	public partial class QuickChart : UserControl
    {
		#region Private Variables

		/// <summary>
		/// Null until OnApplyTemplate finds the canvas part; OnGraphDataChanged and
		/// OnChartSizeChanged check for this before drawing.
		/// </summary>
		private Canvas _cnvChart;
		/// <summary>
		/// Receives SideBarContent in LoadGraph; it stays null if the template has no part with
		/// that name.
		/// </summary>
		private ContentControl _cntSideBar;

		#endregion

		#region Constructor

		public QuickChart()
		{
			InitializeComponent();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Looks up the named parts once the template is applied. A missing part leaves its field
		/// null, because FindElement returns null rather than throwing.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_cnvChart = (Canvas)FindElement("ChartCanvas");
			_cntSideBar = (ContentControl)FindElement("SideBarControl");
		}

		#endregion

		#region Properties

		public static readonly DependencyProperty BottomBarContentProperty = DependencyProperty.Register("BottomBarContent", typeof(object), typeof(QuickChart), new PropertyMetadata(null));
		public object BottomBarContent
		{
			get { return GetValue(BottomBarContentProperty); }
			set { SetValue(BottomBarContentProperty, value); }
		}
		/// <summary>
		/// Top of the value range. Ceiling minus Floor is the divisor for the vertical scale in
		/// ConvertData.
		/// </summary>
		public static readonly DependencyProperty CeilingProperty = DependencyProperty.Register("Ceiling", typeof(double), typeof(QuickChart), new PropertyMetadata(100d));
		public double Ceiling
		{
			get { return (double)GetValue(CeilingProperty); }
			set { SetValue(CeilingProperty, value); }
		}
		/// <summary>
		/// When true, ConvertData clamps each value into Floor..Ceiling. When false, a value
		/// outside that range maps past the canvas edge.
		/// </summary>
		public static readonly DependencyProperty ClipDataProperty = DependencyProperty.Register("ClipData", typeof(bool), typeof(QuickChart), new PropertyMetadata(true));
		public bool ClipData
		{
			get { return (bool)GetValue(ClipDataProperty); }
			set { SetValue(ClipDataProperty, value); }
		}
		/// <summary>
		/// Selects one background pattern in DrawDecorator. The branches there compare against
		/// single values, so only one pattern is drawn at a time.
		/// </summary>
		public static readonly DependencyProperty GridDecoratorProperty = DependencyProperty.Register("GridDecorator", typeof(Decorators), typeof(QuickChart), new PropertyMetadata(Decorators.None));
		public Decorators GridDecorator
		{
			get { return (Decorators)GetValue(GridDecoratorProperty); }
			set { SetValue(GridDecoratorProperty, value); }
		}
		public static readonly DependencyProperty GridDecoratorFillProperty = DependencyProperty.Register("GridDecoratorFill", typeof(SolidColorBrush), typeof(QuickChart), new PropertyMetadata(Brushes.LightGray));
		public SolidColorBrush GridDecoratorFill
		{
			get { return (SolidColorBrush)GetValue(GridDecoratorFillProperty); }
			set { SetValue(GridDecoratorFillProperty, value); }
		}
		public static readonly DependencyProperty FloorProperty = DependencyProperty.Register("Floor", typeof(double), typeof(QuickChart), new PropertyMetadata(0d));
		public double Floor
		{
			get { return (double)GetValue(FloorProperty); }
			set { SetValue(FloorProperty, value); }
		}
		public static readonly DependencyProperty GraphBackgroundProperty = DependencyProperty.Register("GraphBackground", typeof(Brush), typeof(QuickChart), new PropertyMetadata(Brushes.White));
		public Brush GraphBackground
		{
			get { return (Brush)GetValue(GraphBackgroundProperty); }
			set { SetValue(GraphBackgroundProperty, value); }
		}
		public static readonly DependencyProperty GraphBorderBrushProperty = DependencyProperty.Register("GraphBorderBrush", typeof(Brush), typeof(QuickChart), new PropertyMetadata(Brushes.LightGray));
		public Brush GraphBorderBrush
		{
			get { return (Brush)GetValue(GraphBorderBrushProperty); }
			set { SetValue(GraphBorderBrushProperty, value); }
		}
		public static readonly DependencyProperty GraphBorderThicknessProperty = DependencyProperty.Register("GraphBorderThickness", typeof(Thickness), typeof(QuickChart), new PropertyMetadata(new Thickness(0.5)));
		public Thickness GraphBorderThickness
		{
			get { return (Thickness)GetValue(GraphBorderThicknessProperty); }
			set { SetValue(GraphBorderThicknessProperty, value); }
		}
        /// <summary>
        /// The only property registered with a change callback, so assigning a new array redraws at
        /// once.
        /// </summary>
        public static readonly DependencyProperty GraphDataProperty = DependencyProperty.Register("GraphData", typeof(double[]), typeof(QuickChart), new PropertyMetadata(null, OnGraphDataChanged));
		public double[] GraphData
		{
			get { return (double[])GetValue(GraphDataProperty); }
			set { SetValue(GraphDataProperty, value); }
		}
		/// <summary>
		/// Skips drawing before the template has supplied the canvas, and keeps the previous
		/// drawing when the new value is null.
		/// </summary>
		private static void OnGraphDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			QuickChart chart = d as QuickChart;
			if (chart._cnvChart == null)
				return;
			if (e.NewValue == null)
				return;
			double[] data = (double[])e.NewValue;
			chart.ConvertData(data);
		}
		/// <summary>
		/// Band height in pixels. The canvas height divided by this, truncated, gives the number of
		/// rows. DrawGrid returns early when it is below 1, even in the vertical-only mode.
		/// </summary>
		public static readonly DependencyProperty GridHorizontalFrequencyProperty = DependencyProperty.Register("GridHorizontalFrequency", typeof(int), typeof(QuickChart), new PropertyMetadata(25));
		public int GridHorizontalFrequency
		{
			get { return (int)GetValue(GridHorizontalFrequencyProperty); }
			set { SetValue(GridHorizontalFrequencyProperty, value); }
		}
		public static readonly DependencyProperty GridLineProperty = DependencyProperty.Register("GridLine", typeof(GridLines), typeof(QuickChart), new PropertyMetadata(GridLines.None));
		public GridLines GridLine
		{
			get { return (GridLines)GetValue(GridLineProperty); }
			set { SetValue(GridLineProperty, value); }
		}
		public static readonly DependencyProperty GridStrokeProperty = DependencyProperty.Register("GridStroke", typeof(SolidColorBrush), typeof(QuickChart), new PropertyMetadata(Brushes.LightGray));
		public SolidColorBrush GridStroke
		{
			get { return (SolidColorBrush)GetValue(GridStrokeProperty); }
			set { SetValue(GridStrokeProperty, value); }
		}
		public static readonly DependencyProperty GridThicknessProperty = DependencyProperty.Register("GridThickness", typeof(double), typeof(QuickChart), new PropertyMetadata(0.5d));
		public double GridThickness
		{
			get { return (double)GetValue(GridThicknessProperty); }
			set { SetValue(GridThicknessProperty, value); }
		}
		/// <summary>
		/// Band width in pixels, used the same way against the canvas width for columns.
		/// </summary>
		public static readonly DependencyProperty GridVerticalFrequencyProperty = DependencyProperty.Register("GridVerticalFrequency", typeof(int), typeof(QuickChart), new PropertyMetadata(25));
		public int GridVerticalFrequency
		{
			get { return (int)GetValue(GridVerticalFrequencyProperty); }
			set { SetValue(GridVerticalFrequencyProperty, value); }
		}
		public static readonly DependencyProperty LineStrokeProperty = DependencyProperty.Register("LineStroke", typeof(SolidColorBrush), typeof(QuickChart), new PropertyMetadata(Brushes.Green));
		public SolidColorBrush LineStroke
		{
			get { return (SolidColorBrush)GetValue(LineStrokeProperty); }
			set { SetValue(LineStrokeProperty, value); }
		}
		public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(QuickChart), new PropertyMetadata(1d));
		public double LineThickness
		{
			get { return (double)GetValue(LineThicknessProperty); }
			set { SetValue(LineThicknessProperty, value); }
		}
		public static readonly DependencyProperty SideBarContentProperty = DependencyProperty.Register("SideBarContent", typeof(object), typeof(QuickChart), new PropertyMetadata(null));
		public object SideBarContent
		{
			get { return GetValue(SideBarContentProperty); }
			set { SetValue(SideBarContentProperty, value); }
		}
		/// <summary>
		/// Height of the threshold band as a percentage of the canvas height; 0 turns the band off.
		/// </summary>
		public static readonly DependencyProperty ThresholdProperty = DependencyProperty.Register("Threshold", typeof(double), typeof(QuickChart), new PropertyMetadata(0d));
		public double Threshold
		{
			get { return (double)GetValue(ThresholdProperty); }
			set { SetValue(ThresholdProperty, value); }
		}
		public static readonly DependencyProperty ThresholdFillProperty = DependencyProperty.Register("ThresholdFill", typeof(SolidColorBrush), typeof(QuickChart), new PropertyMetadata(Brushes.LightGray));
		public SolidColorBrush ThresholdFill
		{
			get { return (SolidColorBrush)GetValue(ThresholdFillProperty); }
			set { SetValue(ThresholdFillProperty, value); }
		}
		public static readonly DependencyProperty ThresholdStrokeProperty = DependencyProperty.Register("ThresholdStroke", typeof(SolidColorBrush), typeof(QuickChart), new PropertyMetadata(Brushes.DarkGray));
		public SolidColorBrush ThresholdStroke
		{
			get { return (SolidColorBrush)GetValue(ThresholdStrokeProperty); }
			set { SetValue(ThresholdStrokeProperty, value); }
		}

		#endregion

		#region Enums

		/// <summary>
		/// Background patterns drawn by DrawDecorator behind the grid and the data line.
		/// </summary>
		public enum Decorators
		{
			None,
			Checkered,
			Horizontal,
			HorizontalBlock,
			HorizontalHalf,
			Vertical,
			VerticalBlock,
			VerticalHalf
		}

		/// <summary>
		/// Line layouts drawn by DrawGrid. CenterLine draws one horizontal line at half height and
		/// ignores the frequencies.
		/// </summary>
		public enum GridLines
		{
			None,
			Horizontal,
			Vertical,
			Both,
			CenterLine
		}

		#endregion

		#region Functions

		/// <summary>
		/// Maps each value to a canvas point. Values share the width evenly from X 0 to
		/// ActualWidth, and Y is the value's offset from Floor scaled by ActualHeight over the
		/// range, so Floor maps to Y 0. Example: a 300 by 200 canvas, Floor 0, Ceiling 100, data
		/// {0, 30, 100, 50} gives points (0,0), (100,60), (200,200), (300,100). An empty array
		/// returns without clearing the canvas.
		/// </summary>
		private void ConvertData(double[] Data)
		{
			if (Data.Length < 1)
				return;
			Point[] _dataPoints = new Point[Data.Length];
			double _DataHeightRatio = _cnvChart.ActualHeight / (Ceiling - Floor);
			// A single point has no spacing and stays at X 0.
			double _DataWidthRatio = Data.Length > 1 ? _cnvChart.ActualWidth / (Data.Length - 1) : 0;
			for (int i = 0; i < Data.Length; i++)
			{
				double _cData = Data[i];
				if (ClipData)
				{
					if (_cData > Ceiling)
						_cData = Ceiling;
					if (_cData < Floor)
						_cData = Floor;
				}
				// Uses the clamped value when ClipData is on; otherwise the raw value.
				_dataPoints[i].Y = _DataHeightRatio * (_cData - Floor);
				_dataPoints[i].X = _DataWidthRatio * i;
			}
			DrawChart(_dataPoints);
		}
		/// <summary>
		/// Clears the canvas and rebuilds it. Children added later draw over earlier ones, so the
		/// order is decorator, threshold band, grid, border, and last the data line.
		/// </summary>
		private void DrawChart(Point[] Data)
		{
			_cnvChart.Children.Clear();
			DrawDecorator();
			DrawThreshold();
			DrawGrid();
			// The border is drawn only when a grid or decorator is active. Each side takes its own
			// thickness from the matching side of GraphBorderThickness.
			if (GridLine != GridLines.None || GridDecorator != Decorators.None)
			{
				Line _Left = new Line()
				{
					X1 = 0,
					X2 = 0,
					Y1 = 0,
					Y2 = _cnvChart.ActualHeight,
					Stroke = GraphBorderBrush,
					StrokeThickness = GraphBorderThickness.Left
				};
				_cnvChart.Children.Add(_Left);
				Line _Right = new Line()
				{
					X1 = _cnvChart.ActualWidth,
					X2 = _cnvChart.ActualWidth,
					Y1 = 0,
					Y2 = _cnvChart.ActualHeight,
					Stroke = GraphBorderBrush,
					StrokeThickness = GraphBorderThickness.Right
				};
				_cnvChart.Children.Add(_Right);
				Line _Top = new Line()
				{
					X1 = 0,
					X2 = _cnvChart.ActualWidth,
					Y1 = 0,
					Y2 = 0,
					Stroke = GraphBorderBrush,
					StrokeThickness = GraphBorderThickness.Top
				};
				_cnvChart.Children.Add(_Top);
				Line _Bottom = new Line()
				{
					X1 = 0,
					X2 = _cnvChart.ActualWidth,
					Y1 = _cnvChart.ActualHeight,
					Y2 = _cnvChart.ActualHeight,
					Stroke = GraphBorderBrush,
					StrokeThickness = GraphBorderThickness.Bottom
				};
				_cnvChart.Children.Add(_Bottom);
			}
			{
				// The polyline takes the points in array order, so the line runs left to right as
				// ConvertData laid them out.
				Polyline _Line = new Polyline()
				{
					StrokeThickness = LineThickness,
					Stroke = LineStroke,
				};
				for (int i = 0; i < Data.Length; i++)
				{
					_Line.Points.Add(Data[i]);
				}
				_cnvChart.Children.Add(_Line);
			}
		}
		/// <summary>
		/// The canvas has no Canvas.Left or Canvas.Top set here, so every rectangle sits at the
		/// top-left corner and its Margin shifts it into place.
		/// </summary>
		private void DrawDecorator()
		{
			if (GridDecorator == Decorators.Horizontal)
			{
				if (GridHorizontalFrequency < 1)
					return;
				// Number of bands that fit, truncated. Example: height 200, frequency 25 gives 8
				// bands of 25; the loop runs 4 times and fills every second band at tops 25, 75,
				// 125 and 175. A canvas shorter than one band gives a count of 0 and no
				// rectangles.
				int _HorizontalFreq = (int)(_cnvChart.ActualHeight / GridHorizontalFrequency);
				double _HozSpace = _cnvChart.ActualHeight / _HorizontalFreq;
				double _cHozSpace = _HozSpace;
				for (int i = _HorizontalFreq / 2, x = 0; x < i; x++)
				{
					Rectangle Rect = new Rectangle()
					{
						Width = _cnvChart.ActualWidth,
						Height = _HozSpace,
						Margin = new Thickness(0, _cHozSpace, 0, 0),
						Fill = GridDecoratorFill
					};
					_cnvChart.Children.Add(Rect);
					_cHozSpace += _HozSpace * 2;
				}
			}
			if (GridDecorator == Decorators.HorizontalBlock)
			{
				if (GridHorizontalFrequency < 1)
					return;
				int _HorizontalFreq = (int)(_cnvChart.ActualHeight / GridHorizontalFrequency);
				// Blocks are two bands tall. With 8 bands of 25, blocks are 50 high; the loop runs
				// 8 / 4 = 2 times, placing them at tops 50 and 150.
				double _HozSpace = (_cnvChart.ActualHeight / _HorizontalFreq) * 2;
				double _cHozSpace = _HozSpace;
				for (int i = _HorizontalFreq / 4, x = 0; x < i; x++)
				{
					Rectangle Rect = new Rectangle()
					{
						Width = _cnvChart.ActualWidth,
						Height = _HozSpace,
						Margin = new Thickness(0, _cHozSpace, 0, 0),
						Fill = GridDecoratorFill
					};
					_cnvChart.Children.Add(Rect);
					_cHozSpace += _HozSpace * 2;
				}
			}
			if (GridDecorator == Decorators.HorizontalHalf)
			{
				// Fills only the top half of the canvas.
				double _HozSpace = _cnvChart.ActualHeight / 2;
				Rectangle Rect = new Rectangle()
				{
					Width = _cnvChart.ActualWidth,
					Height = _HozSpace,
					Margin = new Thickness(0, 0, 0, 0),
					Fill = GridDecoratorFill
				};
				_cnvChart.Children.Add(Rect);
			}
			else if (GridDecorator == Decorators.Vertical)
			{
				if (GridVerticalFrequency < 1)
					return;
				// Same scheme as the horizontal bands but across the width. Example: width 300,
				// frequency 25 gives 12 columns of 25 and fills 6 of them, starting at left 25 and
				// stepping 50.
				int _vertFreq = (int)(_cnvChart.ActualWidth / GridVerticalFrequency);
				double _VerSpace = _cnvChart.ActualWidth / _vertFreq;
				double _cVerSpace = _VerSpace;
				for (int i = _vertFreq / 2, x = 0; x < i; x++)
				{
					Rectangle Rect = new Rectangle()
					{
						Width = _VerSpace,
						Height = _cnvChart.ActualHeight,
						Margin = new Thickness(_cVerSpace, 0, 0, 0),
						Fill = GridDecoratorFill
					};
					_cnvChart.Children.Add(Rect);
					_cVerSpace += _VerSpace * 2;
				}
			}
			else if (GridDecorator == Decorators.VerticalBlock)
			{
				if (GridVerticalFrequency < 1)
					return;
				int _vertFreq = (int)(_cnvChart.ActualWidth / GridVerticalFrequency);
				// Blocks two columns wide; 12 columns give 12 / 4 = 3 blocks of 50 at lefts 50,
				// 150 and 250.
				double _VerSpace = (_cnvChart.ActualWidth / _vertFreq) * 2;
				double _cVerSpace = _VerSpace;
				for (int i = _vertFreq / 4, x = 0; x < i; x++)
				{
					Rectangle Rect = new Rectangle()
					{
						Width = _VerSpace,
						Height = _cnvChart.ActualHeight,
						Margin = new Thickness(_cVerSpace, 0, 0, 0),
						Fill = GridDecoratorFill
					};
					_cnvChart.Children.Add(Rect);
					_cVerSpace += _VerSpace * 2;
				}
			}

			if (GridDecorator == Decorators.VerticalHalf)
			{
				// Fills only the left half of the canvas.
				double _VerSpace = _cnvChart.ActualWidth / 2;
				Rectangle Rect = new Rectangle()
				{
					Width = _VerSpace,
					Height = _cnvChart.ActualHeight,
					Margin = new Thickness(0, 0, 0, 0),
					Fill = GridDecoratorFill
				};
				_cnvChart.Children.Add(Rect);
			}

			if (GridDecorator == Decorators.Checkered)
			{
				if (GridVerticalFrequency < 1)
					return;
				if (GridHorizontalFrequency < 1)
					return;
				// Cells reuse the grid sizing in both directions. The counter starts each row at the
				// row's index, and a cell is filled whenever the counter is even, so rows alternate.
				int _vertFreq = (int)(_cnvChart.ActualWidth / GridVerticalFrequency);
				int _HorizontalFreq = (int)(_cnvChart.ActualHeight / GridHorizontalFrequency);
				double _HozSpace = _cnvChart.ActualHeight / _HorizontalFreq;
				double _VerSpace = _cnvChart.ActualWidth / _vertFreq;
				// The counter is raised before each test. Row 0 starts at 0, so its first cell
				// tests 1 and stays empty and columns 1 and 3 fill. Row 1 starts at 1, so columns
				// 0 and 2 fill.
				int _Stripe = 0;
				for (int x = 0; x < _HorizontalFreq; x++)
				{
					_Stripe = x;
					for (int i = 0; i < _vertFreq; i++)
					{
						_Stripe++;
						if (_Stripe % 2 == 0)
						{
							Rectangle Rect = new Rectangle()
							{
								Width = _VerSpace,
								Height = _HozSpace,
								Margin = new Thickness(_VerSpace * i, _HozSpace * x, 0, 0),
								Fill = GridDecoratorFill
							};
							_cnvChart.Children.Add(Rect);
						}
					}
				}
			}
		}
		/// <summary>
		/// Lines start one spacing in from the top or left edge, and there are as many lines as
		/// bands, so the last line lands on the bottom or right edge. Example: height 200,
		/// frequency 25 gives horizontal lines at 25, 50 and so on up to 200.
		/// </summary>
		private void DrawGrid()
		{
			if (_cnvChart.ActualHeight < 1)
				return;
			if (_cnvChart.ActualWidth < 1)
				return;
			if (GridHorizontalFrequency < 1)
				return;
			// Returns after the centre line so no other grid mode is drawn with it.
			if (GridLine == GridLines.CenterLine)
			{
				Line _CenterLine = new Line()
				{
					X1 = 0,
					X2 = _cnvChart.ActualWidth,
					Y1 = _cnvChart.ActualHeight / 2,
					Y2 = _cnvChart.ActualHeight / 2,
					Stroke = GridStroke,
					StrokeThickness = GridThickness
				};
				_cnvChart.Children.Add(_CenterLine);
				return;
			}
			if (GridLine == GridLines.Horizontal)
			{
				if (GridHorizontalFrequency < 1)
					return;
				int _HorizontalFreq = (int)(_cnvChart.ActualHeight / GridHorizontalFrequency);
				double _HozSpace = _cnvChart.ActualHeight / _HorizontalFreq;
				double _cHozSpace = _HozSpace;
				for (int i = 0; i < _HorizontalFreq; i++)
				{
					Line _HorizontalLine = new Line()
					{
						X1 = 0,
						X2 = _cnvChart.ActualWidth,
						Y1 = _cHozSpace,
						Y2 = _cHozSpace,
						Stroke = GridStroke,
						StrokeThickness = GridThickness
					};
					_cnvChart.Children.Add(_HorizontalLine);
					_cHozSpace += _HozSpace;
				}
				return;
			}
			if (GridLine == GridLines.Vertical)
			{
				if (GridVerticalFrequency < 1)
					return;
				int _vertFreq = (int)(_cnvChart.ActualWidth / GridVerticalFrequency);
				double _VerSpace = _cnvChart.ActualWidth / _vertFreq;
				double _cVerSpace = _VerSpace;
				for (int i = 0; i < _vertFreq; i++)
				{
					Line _VerticalLine = new Line()
					{
						X1 = _cVerSpace,
						X2 = _cVerSpace,
						Y1 = 0,
						Y2 = _cnvChart.ActualHeight,
						Stroke = GridStroke,
						StrokeThickness = GridThickness
					};
					_cnvChart.Children.Add(_VerticalLine);
					_cVerSpace += _VerSpace;
				}
				return;
			}
			// Draws the horizontal set first and then the vertical set. Unlike the Vertical
			// branch, this branch does not test GridVerticalFrequency.
			if (GridLine == GridLines.Both)
			{
				int _vertFreq = (int)(_cnvChart.ActualWidth / GridVerticalFrequency);
				int _HorizontalFreq = (int)(_cnvChart.ActualHeight / GridHorizontalFrequency);
				double _HozSpace = _cnvChart.ActualHeight / _HorizontalFreq;
				double _cHozSpace = _HozSpace;
				double _VerSpace = _cnvChart.ActualWidth / _vertFreq;
				double _cVerSpace = _VerSpace;

				for (int i = 0; i < _HorizontalFreq; i++)
				{
					Line _HorizontalLine = new Line()
					{
						X1 = 0,
						X2 = _cnvChart.ActualWidth,
						Y1 = _cHozSpace,
						Y2 = _cHozSpace,
						Stroke = GridStroke,
						StrokeThickness = GridThickness
					};
					_cnvChart.Children.Add(_HorizontalLine);
					_cHozSpace += _HozSpace;
				}
				for (int i = 0; i < _vertFreq; i++)
				{
					Line _VerticalLine = new Line()
					{
						X1 = _cVerSpace,
						X2 = _cVerSpace,
						Y1 = 0,
						Y2 = _cnvChart.ActualHeight,
						Stroke = GridStroke,
						StrokeThickness = GridThickness
					};
					_cnvChart.Children.Add(_VerticalLine);
					_cVerSpace += _VerSpace;
				}
			}
		}
		/// <summary>
		/// Draws a band centred vertically whose height is Threshold percent of the canvas height.
		/// Example: height 200 and Threshold 50 give a 100-high band starting at 50, covering 50 to
		/// 150. It is sized from the canvas only, not from Floor or Ceiling.
		/// </summary>
		private void DrawThreshold()
		{
			if (Threshold == 0)
				return;
			if (_cnvChart.ActualHeight == 0)
				return;
			double _TargetRange = _cnvChart.ActualHeight * (Threshold / 100);
			double _Border = (_cnvChart.ActualHeight - _TargetRange) / 2;
			Rectangle _Threshold = new Rectangle()
			{
				Fill = ThresholdFill,
				Height = _TargetRange,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
				Margin = new Thickness(0, _Border, 0, 0),
				Stroke = ThresholdStroke,
				StrokeThickness = .5,
				Width = _cnvChart.ActualWidth,
			};
			_cnvChart.Children.Add(_Threshold);
		}
		/// <summary>
		/// Moves SideBarContent into the side bar part only when both exist, then draws any data
		/// already set. Data assigned before the template was applied is drawn here, because
		/// OnGraphDataChanged skipped it.
		/// </summary>
		private void LoadGraph()
		{
			if (_cntSideBar != null)
			{
				if (SideBarContent != null)
				{
					_cntSideBar.Content = SideBarContent;
				}
			}
			if (GraphData != null)
			{
				ConvertData(GraphData);
			}
		}
		/// <summary>
		/// Returns null when no template is applied or the lookup throws, so callers see a missing
		/// part as null.
		/// </summary>
		private object FindElement(string Name)
		{
			try
			{
				if (Template != null)
					return FindName(Name);
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Redraws from the current GraphData so the points are rescaled to the new ActualWidth and
		/// ActualHeight.
		/// </summary>
		private void OnChartSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (GraphData != null)
			{
				if(_cnvChart != null)
				{
					_cnvChart.Children.Clear();
					ConvertData(GraphData);
				}
			}
		}
		/// <summary>
		/// Forwards to LoadGraph, which handles the case where no canvas or no data exists yet.
		/// </summary>
		private void OnGraphLoaded(object sender, RoutedEventArgs e)
		{
			LoadGraph();
		}

		#endregion
    }
}
