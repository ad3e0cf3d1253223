using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// A hidden form that prints the HTML report m_htmlFileName on the default printer when it is
	/// loaded, and then closes itself: the chart image that the HTML names first, then the report's
	/// text without markup, over as many pages as needed.
	/// </summary>
	public class ScheduledPrintForm : Form
	{
		public string		m_htmlFileName;

		private Image		m_chart;

		private string[]	m_lines;

		private int			m_nextLine;

		public ScheduledPrintForm()
		{
			ShowInTaskbar	= false;
			Opacity			= 0;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			string html = File.ReadAllText(m_htmlFileName);

			Match image = Regex.Match(html, "<img[^>]*src=\"([^\"]+)\"", RegexOptions.IgnoreCase);
			string chartPath = image.Success ? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(m_htmlFileName)), image.Groups[1].Value) : null;

			// Rows and headings end a line, cells are parted by tabs, and the rest of the markup
			// is dropped.
			string text = Regex.Replace(html, "\\s+", " ");
			text = Regex.Replace(text, "<(/tr|/h[1-6]|/p|br|/title)[^>]*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "</t[dh]>", "\t", RegexOptions.IgnoreCase);
			text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
			m_lines = Regex.Split(text.Trim(), " *\n *");
			m_nextLine = 0;

			using(PrintDocument document = new PrintDocument())
			{
				m_chart = chartPath != null && File.Exists(chartPath) ? Image.FromFile(chartPath) : null;
				document.DocumentName		= Path.GetFileName(m_htmlFileName);
				document.PrintController	= new StandardPrintController();
				document.PrintPage			+= new PrintPageEventHandler(PrintPage);
				document.Print();
			}

			Close();
		}

		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			RectangleF area = e.MarginBounds;
			float y = area.Top;

			if(m_chart != null)
			{
				float height = area.Width * m_chart.Height / m_chart.Width;
				e.Graphics.DrawImage(m_chart, area.Left, y, area.Width, height);
				y += height;
				m_chart.Dispose();
				m_chart = null;
			}

			using(Font font = new Font(FontFamily.GenericSansSerif, 9))
			{
				float lineHeight = font.GetHeight(e.Graphics);
				while(m_nextLine < m_lines.Length && y + lineHeight <= area.Bottom)
				{
					e.Graphics.DrawString(m_lines[m_nextLine++], font, Brushes.Black, area.Left, y);
					y += lineHeight;
				}
			}
			e.HasMorePages = m_nextLine < m_lines.Length;
		}
	}
}
