// Stand-in for the MSChart 2.0 ActiveX control, which does not exist outside Windows. It keeps the
// members the reports component calls and draws the chart data plainly: one bar per value, with
// the row labels below, and no styling. It is not the real control.
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using MSChart20Lib;

namespace AxMSChart20Lib
{
	public class AxMSChart : Control, ISupportInitialize
	{
		private object[,]		m_chartData;

		public object			DataSource;

		public AxHost.State		OcxState;

		public Legend			Legend		= new Legend();

		public Plot				Plot		= new Plot();

		public VtChChartType	chartType	= VtChChartType.VtChChartType2dBar;

		public bool				Stacking;

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// The grid of the chart: row 0 and column 0 hold labels, and each value column is a series.
		/// </summary>
		public object ChartData
		{
			get { return m_chartData; }
			set
			{
				m_chartData = (object[,])value;
				Plot.SeriesCollection.SetCount(m_chartData.GetLength(1) - 1);
			}
		}

		/// <summary>
		/// Draws the chart on a bitmap of the control's size and puts it on the clipboard as PNG
		/// bytes under the format "PNG".
		/// </summary>
		public void EditCopy()
		{
			using(Bitmap bitmap = new Bitmap(Width, Height))
			using(Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
				DrawBars(g);

				MemoryStream stream = new MemoryStream();
				bitmap.Save(stream, ImageFormat.Png);
				Clipboard.SetData("PNG", stream.ToArray());
			}
		}

		private void DrawBars(Graphics g)
		{
			if(m_chartData == null)
				return;

			int rows = m_chartData.GetLength(0) - 1;
			int cols = m_chartData.GetLength(1) - 1;
			if(rows <= 0 || cols <= 0)
				return;

			double max = 0;
			foreach(object value in m_chartData)
				if(value is double && (double)value > max)
					max = (double)value;

			const int margin	= 20;
			int plotHeight		= Height - 3 * margin;
			float barWidth		= (float)(Width - 2 * margin) / (rows * (cols + 1));

			using(Font font = new Font(FontFamily.GenericSansSerif, 8))
			{
				for(int row = 1; row <= rows; row++)
				{
					float x = margin + (row - 1) * (cols + 1) * barWidth;
					g.DrawString(Convert.ToString(m_chartData[row, 0]), font, Brushes.Black, x, Height - 2 * margin);

					for(int col = 1; col <= cols; col++)
					{
						double value = m_chartData[row, col] == null ? 0 : Convert.ToDouble(m_chartData[row, col]);
						float height = max > 0 ? (float)(plotHeight * value / max) : 0;
						g.FillRectangle(Brushes.SteelBlue, x + (col - 1) * barWidth, Height - 2 * margin - height, barWidth - 1, height);
					}
				}
			}
		}
	}
}

namespace MSChart20Lib
{
	public enum VtChChartType
	{
		VtChChartType2dBar,
		VtChChartType2dArea,
		VtChChartType2dStep,
		VtChChartType2dPie
	}

	public enum VtBrushStyle
	{
		VtBrushStyleNull,
		VtBrushStyleSolid,
		VtBrushStylePattern,
		VtBrushStyleHatched
	}

	public enum VtChLocationType
	{
		VtChLocationTypeBottomLeft
	}

	public class Legend
	{
		public Location		Location	= new Location();
		public TextLayout	TextLayout	= new TextLayout();
	}

	public class Location
	{
		public VtChLocationType	LocationType;
	}

	public class TextLayout
	{
		public bool		WordWrap;
	}

	public class Plot
	{
		public SeriesCollection	SeriesCollection = new SeriesCollection();
	}

	/// <summary>
	/// One series per value column of the chart data, numbered from 1.
	/// </summary>
	public class SeriesCollection
	{
		private System.Collections.Generic.List<Series> m_series = new System.Collections.Generic.List<Series>();

		internal void SetCount(int count)
		{
			m_series.Clear();
			for(int i = 0; i < count; i++)
				m_series.Add(new Series());
		}

		public short Count()
		{
			return (short)m_series.Count;
		}

		public Series get__Item(short index)
		{
			return m_series[index - 1];
		}
	}

	public class Series
	{
		public DataPoints	DataPoints = new DataPoints();
	}

	/// <summary>
	/// Data points by index; -1 stands for the whole series.
	/// </summary>
	public class DataPoints
	{
		private System.Collections.Generic.Dictionary<short, DataPoint> m_points = new System.Collections.Generic.Dictionary<short, DataPoint>();

		public DataPoint this[short index]
		{
			get
			{
				if(!m_points.ContainsKey(index))
					m_points[index] = new DataPoint();
				return m_points[index];
			}
		}
	}

	public class DataPoint
	{
		public Brush	Brush = new Brush();
	}

	public class Brush
	{
		public VtBrushStyle	Style;
		public VtColor		PatternColor = new VtColor();
	}

	public class VtColor
	{
		public short	Red;
		public short	Green;
		public short	Blue;

		public void Set(short red, short green, short blue)
		{
			Red		= red;
			Green	= green;
			Blue	= blue;
		}
	}
}
