/*
 * Builds a chart from print usage records on an MSChart control and saves it as a JPEG image.
 * CreateChart is the single entry point. It checks its inputs and seeds a SortedList of totals,
 * and ProcessJobRecords adds each record's values into that list. GetRowColSize then sizes an
 * object array, FillChartData fills it, and CreateChart styles the series, applies SetChartType
 * and writes the file through SaveChart. Outside the m_isTCO mode, totals are keyed as
 * "xPart;;printer;;user;;yAxisConstant": the text before the first ";;" becomes a chart row and
 * the rest a column. When m_isTCO is 1, totals are keyed only by MAC address or printer group
 * name. CreateChart reports every failure, including exceptions caught in its helpers, as
 * UAT_INTERNAL_ERROR rather than throwing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using AxMSChart20Lib;

using MSChart20Lib;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.ServerCore;

namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Hidden form that builds a report chart and saves it as an image.
	/// </summary>
	public class CChartForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// The chart control that CreateChart fills, styles and copies to the clipboard; it is
        /// docked to fill the form, and SaveChart passes its Height and Width on when capturing the
        /// bitmap.
        /// </summary>
        public AxMSChart20Lib.AxMSChart axMSChart1;
        /// <summary>
        /// Holds the bitmap read back from the clipboard; its Image is what SaveChart writes to
        /// disk.
        /// </summary>
        private System.Windows.Forms.PictureBox chartPictureBox;
        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        // Chart Constants
        private const string HOURLY             = "UAT3_CHART_HOURLY";
        /// <summary>
        /// With HOURLY above, the constants through SHEETTYPE_COLOR are the X-axis values that
        /// ProcessXAxisDataFromJobRecord switches on; an X axis not among them makes that method
        /// fail, and the record is then left out.
        /// </summary>
        private const string WEEKLY             = "UAT3_CHART_WEEKLY";
        private const string DAILY              = "UAT3_CHART_DAILY";
        private const string MONTHLY            = "UAT3_CHART_MONTHLY";
        private const string YEARLY             = "UAT3_CHART_YEARLY";
        private const string USER               = "UAT3_CHART_USER";
        public  const string PRINTER            = "UAT3_CHART_PRINTER";
        private const string PROTOCOL           = "UAT3_CHART_PROTOCOL";
        private const string MEDIATYPE          = "UAT3_CHART_MEDIATYPE";
        private const string MEDIASIZE          = "UAT3_CHART_MEDIASIZE";
        private const string HOSTNAME           = "UAT3_CHART_HOSTNAME";
        /// <summary>
        /// COLOR, JOBTYPE_COLOR and SHEETTYPE_COLOR switch CreateChart into a breakdown mode where
        /// the rows are seeded in advance from the Y-axis constants below instead of being derived
        /// from each record.
        /// </summary>
        private const string COLOR              = "UAT3_CHART_COLOR";
        private const string JOBTYPE_COLOR      = "UAT3_CHART_JOBTYPE_COLORMONO";
        private const string SHEETTYPE_COLOR    = "UAT3_CHART_SHEETTYPE_COLORMONO";
        /// <summary>
        /// From here on the constants name Y-axis measures: ProcessYAxisDataFromJobRecord maps each
        /// to a value from a record, every composed sort key ends with one, and FillChartData looks
        /// it up as a resource key to label columns.
        /// </summary>
        private const string SHEETSPRINTED      = "UAT3_CHART_SHEETSPRINTED";
        private const string SIDESPRINTED       = "UAT3_CHART_SIDESPRINTED";
        private const string JOBSPRINTED        = "UAT3_CHART_JOBSPRINTED"; 
        private const string SUPPLIESCOST       = "UAT3_CHART_SUPPLIESCOST";
        private const string MEDIACOST          = "UAT3_CHART_MEDIACOST";
        private const string TOTALJOBCOST       = "UAT3_CHART_JOBCOST";
        /// <summary>
        /// The four ink constants, and the job and sheet pairs below, also serve as resource keys
        /// for row labels when the X axis is COLOR, JOBTYPE_COLOR or SHEETTYPE_COLOR.
        /// </summary>
        private const string CYANUSAGE          = "UAT3_CHART_CYAN_USED";
        private const string MAGENTAUSAGE       = "UAT3_CHART_MAGENTA_USED";
        private const string YELLOWUSAGE        = "UAT3_CHART_YELLOW_USED";
        private const string BLACKUSAGE         = "UAT3_CHART_BLACK_USED";
        private const string COLORJOBS          = "UAT3_CHART_COLOR_JOBS";
        private const string MONOCHROMEJOBS     = "UAT3_CHART_MONO_JOBS";
        private const string COLORSHEETS        = "UAT3_CHART_COLOR_SHEETS";
        private const string MONOCHROMESHEETS   = "UAT3_CHART_MONO_SHEETS";

        /// <summary>
        /// Only creates the controls; CreateChart has to be called afterwards to fill the chart and
        /// write the image.
        /// </summary>
        public CChartForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Obrefen.UAT.Reports.CChartForm));
            this.axMSChart1 = new AxMSChart20Lib.AxMSChart();
            this.chartPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.axMSChart1)).BeginInit();
            this.SuspendLayout();
            // 
            // axMSChart1
            // 
            this.axMSChart1.DataSource = null;
            this.axMSChart1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axMSChart1.Location = new System.Drawing.Point(0, 0);
            this.axMSChart1.Name = "axMSChart1";
            this.axMSChart1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axMSChart1.OcxState")));
            this.axMSChart1.Size = new System.Drawing.Size(904, 646);
            this.axMSChart1.TabIndex = 0;
            // 
            // chartPictureBox
            // 
            this.chartPictureBox.Location = new System.Drawing.Point(96, 512);
            this.chartPictureBox.Name = "chartPictureBox";
            this.chartPictureBox.TabIndex = 1;
            this.chartPictureBox.TabStop = false;
            // 
            // CChartForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(904, 646);
            this.Controls.Add(this.chartPictureBox);
            this.Controls.Add(this.axMSChart1);
            this.Name = "CChartForm";
            this.Text = "ChartForm";
            this.Activated += new System.EventHandler(this.ChartForm_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.axMSChart1)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion

        /// <summary>
        /// Hides the form each time it becomes active, so it does not remain on screen.
        /// </summary>
        private void ChartForm_Activated(object sender, System.EventArgs e)
        {
            this.Hide();        
        }

        /// <summary>
        /// To retrieve all data and create chart
        /// </summary>
        public enErrorCodes CreateChart(string      reportName,
                                        string      chartFileName,
                                        CReportTemplateData  reportTemplateData,
                                        bool        bIsGroupWise,
                                        Hashtable   printerGroupCollection,
                                        Hashtable   userGroupCollection,
                                        CUsageRecordCollection     usageRecordCollection,
                                        CNonSuppliesCostCollection nonSuppliesCostCollection)
        {
            // A missing or empty report name or file name, a null template, an empty usage
            // collection or a chart type of None ends the call with UAT_INTERNAL_ERROR before any
            // chart work starts.
            if( ( reportName     == null) || ( reportName     == "" ) ||
                ( chartFileName  == null) || ( chartFileName  == "" ) || 
                ( reportTemplateData   == null) || 
                ( usageRecordCollection == null) || ( usageRecordCollection.Count <= 0 ) ||
                ( reportTemplateData.m_chartType == enChartType.None ) )
            {
                return enErrorCodes.UAT_INTERNAL_ERROR;
            }
            
            // At least one grouping is needed, because ProcessJobRecords places every value
            // through a printer group or a user group; with both null no value could be placed.
            if( ( printerGroupCollection == null) && ( userGroupCollection == null) )
            {
                return enErrorCodes.UAT_INTERNAL_ERROR;
            }
            // Holds each helper's result so a failure is returned unchanged to the caller.
            enErrorCodes uat3ErrorCode = enErrorCodes.UAT_NONE;
            
            // Carries the X-axis part of the current key between ProcessXAxisDataFromJobRecord and
            // ProcessJobRecords; in breakdown mode it stays empty, since those keys leave the X
            // part out.
            string      tempSortKey     = "";
            // Maps each sort key to a running total, a double or null for a seeded key no record
            // has reached; being sorted by key, it also fixes the order of rows and columns in the
            // chart.
            SortedList  tempSortedList  = new SortedList();
            // Separates the parts of every sort key; ProcessXAxisDataFromJobRecord uses its own
            // single space only as a trailing marker inside the X part.
            const       string seperator         = ";;";
            // True only for the COLOR, JOBTYPE_COLOR and SHEETTYPE_COLOR X axes; it tells
            // ProcessJobRecords to update seeded keys by suffix instead of creating new keys.
            bool        bHasYAxis       = false;
            // Cache of MAC address to printer name, filled on the PRINTER X axis when no printer
            // groups were given; it lives here so the cache lasts across all records.
            Hashtable   tmpPrinterCollection = null;
            
            try
            {
                // When m_isTCO is 1 the chart has one value per printer or per printer group, so
                // the list is seeded with those keys up front and ProcessJobRecords only adds to
                // keys that already exist.
                if( reportTemplateData.m_isTCO == 1 ) 
                {
                    Hashtable   tempPrinterCollection = null;
                    // A null printerGroupCollection throws here and the catch below returns
                    // UAT_INTERNAL_ERROR, so this mode needs printer groups even though the check
                    // above accepts user groups alone.
                    foreach (object key in printerGroupCollection.Keys)
                    {
                        if( !bIsGroupWise ) 
                        {
                            // Each group maps MAC addresses to printer names, and the MAC
                            // addresses become keys with a null total. A MAC address listed in two
                            // groups makes Add throw, which also ends in UAT_INTERNAL_ERROR.
                            tempPrinterCollection = (Hashtable)(printerGroupCollection[key]) ;
                            foreach (string tempKey in tempPrinterCollection.Keys)
                                tempSortedList.Add(tempKey, null);
                        }
                        else
                        {
                            // Group-wise, the group names themselves are the keys, so all printers
                            // of a group add into one total.
                            tempSortedList.Add(key.ToString(),null);
                        }
                    }
                    
                    // No printers at all leaves nothing to chart.
                    if( tempSortedList.Count == 0 )
                    {
                        return enErrorCodes.UAT_INTERNAL_ERROR;
                    }
                }
                else
                {
                    // Outside the m_isTCO mode at least one Y axis is needed and the first entry
                    // must be non-empty; an empty array fails on the index and is caught below.
                    if( (reportTemplateData.m_axis == null) || (reportTemplateData.m_axis.m_Yaxis == null) || 
                        (reportTemplateData.m_axis.m_Yaxis[0] == null) || (reportTemplateData.m_axis.m_Yaxis[0] == "" ) )
                    {
                        return enErrorCodes.UAT_INTERNAL_ERROR;
                    }

                    // With an X axis that is not a breakdown, or with none at all, bHasYAxis stays
                    // false, nothing is seeded and rows are built from each record.
                    if( ( reportTemplateData.m_axis.m_Xaxis != null) && ( reportTemplateData.m_axis.m_Xaxis != "" ) )
                    {
                        switch( reportTemplateData.m_axis.m_Xaxis )
                        {
                            // A COLOR X axis turns the four ink measures into rows: each call
                            // seeds one null key per printer and user combination, labelled with
                            // the ink's resource text. An ink not listed among the Y axes is
                            // seeded with nothing and gets no row.
                            case COLOR:
                                if( AddToSortedList(CYANUSAGE, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }
                                if( AddToSortedList(MAGENTAUSAGE, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }
                                if( AddToSortedList(YELLOWUSAGE, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }
                                if( AddToSortedList(BLACKUSAGE, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }
                                // From here on ProcessJobRecords builds keys without an X part and
                                // adds each value to the seeded key that ends with them.
                                bHasYAxis = true;             
                                break;
                            // Same scheme with two rows, colour jobs and monochrome jobs.
                            case JOBTYPE_COLOR:
                                if( AddToSortedList(COLORJOBS, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }
                                if( AddToSortedList(MONOCHROMEJOBS, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }

                                bHasYAxis = true;
                                break;
                            // Same scheme with colour sheets and monochrome sheets as the two
                            // rows.
                            case SHEETTYPE_COLOR:
                                if( AddToSortedList(COLORSHEETS, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }
                                if( AddToSortedList(MONOCHROMESHEETS, seperator, bIsGroupWise, printerGroupCollection,
                                                     userGroupCollection, reportTemplateData.m_axis.m_Yaxis, 
                                                     null, ref tempSortedList) == false )
                                {
                                    return enErrorCodes.UAT_INTERNAL_ERROR;
                                }
                                bHasYAxis = true;             
                                break;
                            default:
                                // Any other X axis leaves the rows to be derived per record by
                                // ProcessXAxisDataFromJobRecord.
                                bHasYAxis = false;  
                                break;
                        }
                    }

                }

                // Walks every usage record and adds its values into tempSortedList;
                // tmpPrinterCollection and tempSortKey are passed by reference so their contents
                // carry over from record to record.
                if ( (uat3ErrorCode = ProcessJobRecords( reportTemplateData,
                                                         seperator,
                                                         usageRecordCollection, 
                                                         bHasYAxis, 
                                                         bIsGroupWise, 
                                                         printerGroupCollection, 
                                                         ref tmpPrinterCollection,
                                                         userGroupCollection, 
                                                         nonSuppliesCostCollection, 
                                                         ref tempSortKey, 
                                                         ref tempSortedList) ) != enErrorCodes.UAT_NONE )
                {
                    return uat3ErrorCode;
                }

                // Both start at 1 because row 0 holds column labels and column 0 holds row labels;
                // GetRowColSize then adds one per distinct row and column.
                int rowSize = 1;
                int colSize = 1;

                // For example, with m_isTCO at 1 and three printers seeded, both sizes become 4.
                if( ( uat3ErrorCode = GetRowColSize(reportTemplateData.m_isTCO, 
                                                    seperator, 
                                                    tempSortedList,
                                                    ref rowSize,
                                                    ref colSize) ) != enErrorCodes.UAT_NONE)
                {
                    return uat3ErrorCode;
                }

                // Sized from the distinct keys; an index outside it inside FillChartData throws
                // there and is reported as UAT_INTERNAL_ERROR.
                object[,] obj = new object[rowSize, colSize];

                // Writes labels into row 0 and column 0 and the totals into the cells, following
                // the key order of tempSortedList.
                if( ( uat3ErrorCode = FillChartData(ref obj,
                                                    reportTemplateData.m_isTCO, 
                                                    tempSortedList,
                                                    seperator, 
                                                    bIsGroupWise, 
                                                    userGroupCollection, 
                                                    printerGroupCollection) ) != enErrorCodes.UAT_NONE )
                {
                    return uat3ErrorCode;
                }

                // You have to load the data to the axMSChart1 from 1,1 cell
                // for 2D because 0,0 & 0,1 & 1,0 were used for other details
                axMSChart1.ChartData = obj;

                // Set the Location of the Legend to bottom left
                axMSChart1.Legend.Location.LocationType = VtChLocationType.VtChLocationTypeBottomLeft;
                // VtTextWrap* constants are deprecated as of MSChart 2.0
                // Set WordWrap to true in Microsoft Chart 2.0
                axMSChart1.Legend.TextLayout.WordWrap = true;
            
                // Series indices in the chart start at 1; i walks all series while j picks the
                // fill style for blocks of 14 series.
                short i = 1;
                int j    = 0;            
                // Set the Bar color and Fill Style for each bar in the Barchart
                while( i <= axMSChart1.Plot.SeriesCollection.Count( ) )
                {
                    // Set Fill Style
                    switch(j)
                    {
                        // Second block of 14, series 15 to 28: patterned fill with a white pattern
                        // colour. DataPoints index -1 applies the brush to every point of the
                        // series.
                        case 1:
                            axMSChart1.Plot.SeriesCollection.get__Item(i).DataPoints[-1].Brush.Style = VtBrushStyle.VtBrushStylePattern;
                            // Set Bar Color.
                            axMSChart1.Plot.SeriesCollection.get__Item(i).DataPoints[-1].Brush.PatternColor.Set(255, 255, 255);
                            break;
                        // Third block, series 29 to 42: hatched fill with a white pattern colour.
                        case 2:
                            axMSChart1.Plot.SeriesCollection.get__Item(i).DataPoints[-1].Brush.Style = VtBrushStyle.VtBrushStyleHatched;
                            // Set Bar Color.
                            axMSChart1.Plot.SeriesCollection.get__Item(i).DataPoints[-1].Brush.PatternColor.Set(255, 255, 255);
                            break;
                        // Fourth block, series 43 to 56: no fill.
                        case 3:
                            axMSChart1.Plot.SeriesCollection.get__Item(i).DataPoints[-1].Brush.Style = VtBrushStyle.VtBrushStyleNull;
                            break;
                        // First block, series 1 to 14, and any j of 4: solid fill. Resetting j to
                        // 0 restarts the cycle, so series 57 to 70 are solid and series 71 onward
                        // repeat pattern, hatched and null.
                        default:
                            axMSChart1.Plot.SeriesCollection.get__Item(i).DataPoints[-1].Brush.Style = VtBrushStyle.VtBrushStyleSolid;
                            j = 0;
                            break;
                    }
                    
                    // After every 14th series the next style is chosen: j becomes 1, 2, 3 and 4 at
                    // series 14, 28, 42 and 56, and 4 falls into the default branch.
                    if(i%14 == 0)
                        j = j + 1;
                    
                    i++;

                }
            
                // Applied after the data and styles are set; an enChartType value that
                // SetChartType does not list leaves the control's current type in place.
                if( (uat3ErrorCode = SetChartType(reportTemplateData.m_chartType, ref axMSChart1)) != enErrorCodes.UAT_NONE )
                {
                    return uat3ErrorCode;
                }

                // The result of writing the image is the result of the whole call.
                return SaveChart(chartFileName);
                
            }
            catch
            {
                // Any exception, including one thrown by the chart control, ends the call with
                // UAT_INTERNAL_ERROR.
                return enErrorCodes.UAT_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// Adds every usage record's value into sortedList. When m_isTCO is 1, each record's total
        /// job cost goes to its MAC address or printer group, and afterwards each non-supplies cost
        /// is added the same way. Otherwise each record gets an X-axis part, then one value per Y
        /// axis, each added under a key that places it by printer and user or by their groups. A
        /// record whose X axis cannot be mapped is skipped; only an exception or missing
        /// non-supplies costs fail the call.
        /// </summary>
        private enErrorCodes ProcessJobRecords(CReportTemplateData  reportTemplateData,
                                               string               seperator,
                                               CUsageRecordCollection     usageRecordCollection, 
                                               bool                 bHasYAxis, 
                                               bool                 bIsGroupWise, 
                                               Hashtable            printerGroupCollection, 
                                               ref Hashtable        tmpPrinterCollection,
                                               Hashtable            userGroupCollection, 
                                               CNonSuppliesCostCollection nonSuppliesCostCollection, 
                                               ref string           sortKey, 
                                               ref SortedList       sortedList)
        {
            enErrorCodes Code = enErrorCodes.UAT_NONE;
            StringCollection macCollection = null;
            double data = 0;

            try
            {
                // data is reset for each record so a value from the previous record is never
                // carried into this one.
                foreach( CUsageRecord usageRecord in usageRecordCollection )
                {
                    data = 0;
                    //If isTCO ==1 => include NonSuppliesCost data
                    if( reportTemplateData.m_isTCO == 1 )
                    {
                        // This mode requires non-supplies costs; without them the call fails on
                        // the first record.
                        if( nonSuppliesCostCollection == null)
                        {
                            return enErrorCodes.UAT_INTERNAL_ERROR;
                        }
                        // The job's total cost is the value charted for each record in this mode.
                        data = usageRecord.JAT_TOTAL_JOB_COST;
                        Hashtable printerCollection = null;
                        foreach( object key in printerGroupCollection.Keys )
                        {
                            printerCollection = (Hashtable) printerGroupCollection[key];
                            // A record counts only for a group that lists its MAC address with a
                            // non-empty printer name.
                            if( (printerCollection != null) && (printerCollection.Count > 0) )
                            {
                                if( printerCollection.Contains(usageRecord.MAC_ADDRESS) == true)
                                {
                                    if( printerCollection[usageRecord.MAC_ADDRESS].ToString() != "" )
                                    {
                                        if( !bIsGroupWise )
                                        {
                                            // Only MAC addresses seeded by CreateChart accumulate:
                                            // the first value replaces the seeded null and later
                                            // values are summed. Seeding already fails when a MAC
                                            // address is in two groups, so each record is added at
                                            // most once here.
                                            if( sortedList.Contains(usageRecord.MAC_ADDRESS) == true )
                                            {
                                                if( sortedList[usageRecord.MAC_ADDRESS] == null )
                                                {
                                                    sortedList[usageRecord.MAC_ADDRESS] = data;
                                                }
                                                else
                                                {
                                                    sortedList[usageRecord.MAC_ADDRESS] = Convert.ToDouble(sortedList[usageRecord.MAC_ADDRESS]) + data;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Group-wise, the record's cost is added under the
                                            // group's name; the scan stops at the first matching
                                            // address, so each group counts the record once.
                                            foreach(object tempAddress in printerCollection.Keys)
                                            {
                                                if(tempAddress.ToString() == usageRecord.MAC_ADDRESS )
                                                {
                                                    // Reading a key from a SortedList returns null while
                                                    // no value is stored, so the first cost for a group
                                                    // replaces the seeded null and later costs are
                                                    // summed.
                                                    if( sortedList[key.ToString()] == null )
                                                    {
                                                        sortedList[key.ToString()] = data;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        sortedList[key.ToString()] = Convert.ToDouble(sortedList[key.ToString()]) + data;
                                                        break;
                                                    }
                                                }// if(tempAddress == usageRecord.MAC_ADDRESS )
                                            }// end of foreach(object tempAddress in printerCollection.Keys)
                                        }// else of if( !bIsGroupWise )
                                    }//if( printerCollection[usageRecord.MAC_ADDRESS].ToString() != "" )
                                }// if( printerCollection.Contains(usageRecord.MAC_ADDRESS) == true)
                            }// if( (printerCollection != null) && (printerCollection.Count > 0) )
                        }//end of foreach( object key in printerGroupCollection.Keys )
                    }
                    else // Not TCO report
                    {
                        //If the X-Axis is not a color breakdown, build the sort key from it
                        if( bHasYAxis == false )
                        {
                            // Without an X axis every record shares one row keyed by a single
                            // space; an empty first part would instead be skipped by GetRowColSize
                            // and FillChartData.
                            if( ( reportTemplateData.m_axis.m_Xaxis == null ) || ( reportTemplateData.m_axis.m_Xaxis == "" ) )
                            {
                                sortKey = " ";
                            }
                            else
                            {
                                // A record whose X axis fails to map is left out of the chart
                                // altogether.
                                if( ProcessXAxisDataFromJobRecord(reportTemplateData.m_axis.m_Xaxis, 
                                                                  usageRecord, 
                                                                  ref sortKey, 
                                                                  printerGroupCollection, 
                                                                  ref tmpPrinterCollection) != enErrorCodes.UAT_NONE)
                                {
                                    continue;
                                }
                            }
                        }
                                
                        //Fill in Y-Axis data
                        string tempSortKey = sortKey;
                        // tempSortKey keeps the X part, so each Y axis and each group pass below
                        // restarts from it after sortKey has been overwritten with a full key.
                        foreach (string tempAxis in reportTemplateData.m_axis.m_Yaxis)
                        {
                            // A failing Y axis skips only that measure for this record; an
                            // unrecognised Y axis is not a failure but yields a value of 0.
                            if( ProcessYAxisDataFromJobRecord(ref data, 
                                                              tempAxis, 
                                                              usageRecord, 
                                                              ref macCollection, 
                                                              nonSuppliesCostCollection) != enErrorCodes.UAT_NONE)
                            {
                                continue;
                            }
                            Hashtable       tmpPrinterGroupCollection = null;
                            StringCollection tmpUserGroupCollection    = null;
                            // With both printer and user groups, a record is placed only where its
                            // MAC address is in a printer group with a non-empty name and its
                            // non-empty user name is in a user group.
                            if( (printerGroupCollection != null) && ( printerGroupCollection.Count > 0 ) &&
                                (userGroupCollection != null) && ( userGroupCollection.Count > 0 ) )
                            {
                                // Lets the outer loop stop as well once the record has been
                                // counted, when not group-wise.
                                bool bCounted = false;
                                foreach( object printerCollectionKey in printerGroupCollection.Keys )
                                {
                                    tmpPrinterGroupCollection = (Hashtable) printerGroupCollection[printerCollectionKey];
                                    foreach( object userCollectionKey in userGroupCollection.Keys )
                                    {
                                        // Each pair starts again from the X part, so a key built
                                        // for a previous pair is not extended.
                                        sortKey = tempSortKey;
                                        tmpUserGroupCollection    = (StringCollection)userGroupCollection[userCollectionKey];
                                        if( (tmpPrinterGroupCollection.Contains(usageRecord.MAC_ADDRESS) == true) &&
                                            (tmpPrinterGroupCollection[usageRecord.MAC_ADDRESS].ToString() != "")   &&
                                            (tmpUserGroupCollection.Contains(usageRecord.USER_NAME) == true) &&
                                            (usageRecord.USER_NAME != "") )
                                        {
                                            // Not group-wise, the key names the record's own MAC
                                            // address and user: an X part "09 " with MAC AA, user
                                            // U1 and SHEETSPRINTED gives "09
                                            // ;;AA;;U1;;UAT3_CHART_SHEETSPRINTED".
                                            if( !bIsGroupWise )
                                            {
                                                if( !bHasYAxis )
                                                {
                                                    sortKey = sortKey + seperator + usageRecord.MAC_ADDRESS + seperator 
                                                            + usageRecord.USER_NAME + seperator + tempAxis;
                                                }
                                                else
                                                {
                                                    // In breakdown mode the key starts with the
                                                    // separator and has no X part, so it is the suffix
                                                    // of the seeded key "label;;AA;;U1;;axis" that it
                                                    // has to update.
                                                    sortKey = seperator + usageRecord.MAC_ADDRESS + seperator + usageRecord.USER_NAME + seperator + tempAxis;
                                                }
                                            }
                                            else
                                            {
                                                if( !bHasYAxis )
                                                {
                                                    // Group-wise, the group names replace the MAC
                                                    // address and user, so the record adds to every pair
                                                    // of groups that both contain it.
                                                    sortKey = sortKey + seperator + printerCollectionKey.ToString() + seperator 
                                                            + userCollectionKey.ToString() + seperator + tempAxis;
                                                }
                                                else
                                                {
                                                    sortKey = seperator + printerCollectionKey.ToString() + seperator + userCollectionKey.ToString() + seperator + tempAxis;
                                                }
                                            }
                                            // Non-breakdown keys are created or summed; breakdown
                                            // keys only update a seeded key that ends with them.
                                            AddToSortedList(bHasYAxis, sortKey, data, ref sortedList);
                                            bCounted = true;
                                            // Not group-wise, the first matching pair wins, so a
                                            // record counts once even when its printer or user
                                            // appears in several groups.
                                            if( !bIsGroupWise )
                                                break;
                                        }
                                    }// for each object userCollectionKey in userGroupCollection.Keys
                                    if( !bIsGroupWise && bCounted )
                                        break;
                                }// for each
                            }
                            else if( (printerGroupCollection != null) && ( printerGroupCollection.Count > 0 ) )
                            {
                                // With printer groups only, the user slot stays empty, as in "09
                                // ;;AA;;;;UAT3_CHART_SHEETSPRINTED", and the user name is not
                                // checked.
                                foreach( object printerCollectionKey in printerGroupCollection.Keys )
                                {
                                    sortKey = tempSortKey;
                                    tmpPrinterGroupCollection = (Hashtable) printerGroupCollection[printerCollectionKey];
                                    if( (tmpPrinterGroupCollection.Contains(usageRecord.MAC_ADDRESS) == true) &&
                                        (tmpPrinterGroupCollection[usageRecord.MAC_ADDRESS].ToString() != "") )
                                    {
                                        if( !bIsGroupWise )
                                        {
                                            if( !bHasYAxis )
                                            {
                                                sortKey = sortKey + seperator + usageRecord.MAC_ADDRESS + seperator 
                                                        + seperator + tempAxis;
                                            }
                                            else
                                            {
                                                sortKey = seperator + usageRecord.MAC_ADDRESS + seperator + seperator + tempAxis;
                                            }
                                        }
                                        else
                                        {
                                            if( !bHasYAxis )
                                            {
                                                sortKey = sortKey + seperator + printerCollectionKey.ToString() + seperator 
                                                        + seperator + tempAxis;
                                            }
                                            else
                                            {
                                                sortKey = seperator + printerCollectionKey.ToString() + seperator + seperator + tempAxis;
                                            }
                                        }
                                        AddToSortedList(bHasYAxis, sortKey, data, ref sortedList);
                                        // Again only the first matching group counts when not
                                        // group-wise.
                                        if( !bIsGroupWise )
                                            break;
                                    }
                                }// for each
                            }
                            else if( (userGroupCollection != null) && ( userGroupCollection.Count > 0 ) )
                            {
                                // With user groups only, the printer slot stays empty, as in "09
                                // ;;;;U1;;UAT3_CHART_SHEETSPRINTED"; records with an empty user
                                // name are left out.
                                foreach( object userCollectionKey in userGroupCollection.Keys )
                                {
                                    sortKey = tempSortKey;
                                    tmpUserGroupCollection    = (StringCollection)userGroupCollection[userCollectionKey];
                                    if( (tmpUserGroupCollection.Contains(usageRecord.USER_NAME) == true) &&
                                        (usageRecord.USER_NAME != "") )
                                    {
                                        if( !bIsGroupWise ) 
                                        {
                                            if( !bHasYAxis )
                                            {
                                                sortKey = sortKey + seperator + seperator + usageRecord.USER_NAME + seperator + tempAxis;
                                            }
                                            else
                                            {
                                                sortKey = seperator + seperator + usageRecord.USER_NAME + seperator + tempAxis;
                                            }
                                        }
                                        else
                                        {
                                            if( !bHasYAxis )
                                            {
                                                sortKey = sortKey + seperator + seperator + userCollectionKey.ToString() + seperator + tempAxis;
                                            }
                                            else
                                            {
                                                sortKey = seperator + seperator + userCollectionKey.ToString() + seperator + tempAxis;
                                            }
                                        }
                                        AddToSortedList(bHasYAxis, sortKey, data, ref sortedList);
                                        if( !bIsGroupWise )   
                                            break;
                                    }
                                }// for each
                            }
                        }// foreach tempAxis
                    }
                }

                // Non-supplies costs are added once, after all job costs, to the same MAC address
                // or group totals.
                if( reportTemplateData.m_isTCO == 1 )
                {
                    if( nonSuppliesCostCollection == null)
                    {
                        return enErrorCodes.UAT_INTERNAL_ERROR;
                    }

                    foreach(CNonSuppliesCost nonSuppliesCost in nonSuppliesCostCollection )
                    {
                        
                        if( !bIsGroupWise ) 
                        {
                            // Only MAC addresses already in the list receive their cost;
                            // converting a still-null total gives 0, so a printer without jobs
                            // ends up with just its non-supplies cost.
                            if( sortedList.Contains(nonSuppliesCost.MacAddress) == true )
                            {
                                sortedList[nonSuppliesCost.MacAddress] = Convert.ToDouble(sortedList[nonSuppliesCost.MacAddress]) + nonSuppliesCost.Cost;
                            }
                        }
                        else
                        {
                            Hashtable collection = null;
                            // Group-wise, the cost goes to every group that lists the MAC address
                            // with a non-empty printer name and already holds a total.
                            foreach( object printerCollectionKey in printerGroupCollection.Keys )
                            {
                                collection = (Hashtable) printerGroupCollection[printerCollectionKey];
                                if( (collection != null) && (collection.Count > 0) )
                                {
                                    if( (collection.Contains(nonSuppliesCost.MacAddress) == true) &&
                                        (collection[nonSuppliesCost.MacAddress].ToString() != "") )
                                    {
                                        if( (sortedList.Contains(printerCollectionKey) == true) &&
                                            (collection.Contains(nonSuppliesCost.MacAddress) == true) )
                                        {
                                            sortedList[printerCollectionKey] = Convert.ToDouble(sortedList[printerCollectionKey]) + nonSuppliesCost.Cost;
                                        }
                                    }
                                }
                            }// end of foreach( object printerCollectionKey in printerGroupCollection.Keys )
                        }//end of if( !bIsGroupWise )
                    } // end of for loop foreach( CNonSuppliesCost nonSuppliesCost in nonSuppliesCostCollection )
                }
            }
            catch
            {
                // Any exception ends the pass with UAT_INTERNAL_ERROR; totals added before it stay
                // in sortedList.
                return enErrorCodes.UAT_INTERNAL_ERROR;
            }
            return Code;
        }

        /// <summary>
        /// Called to retrieve appropriate data for X-Axis from the Usage Record
        /// </summary>
        private enErrorCodes ProcessXAxisDataFromJobRecord(string      xAxis, 
                                                           CUsageRecord   usageRecord, 
                                                           ref string  sortKey, 
                                                           Hashtable   printerGroupCollection, 
                                                           ref Hashtable   tmpPrinterCollection)
        {
            // Stays UAT_NONE unless the X axis is unknown or a lookup throws; the caller then
            // skips the record.
            enErrorCodes Code = enErrorCodes.UAT_NONE;
            // A trailing space ends the date-based X parts; it is local to this method and differs
            // from the ";;" key separator.
            string seperator = " ";
            try
            {
                switch( xAxis )
                {
                    // Hours are shifted to 1 through 24 and padded to two digits so they sort in
                    // order: an end time in hour 8 gives "09 ", in hour 9 gives "10 ", in hour 23
                    // gives "24 ".
                    case HOURLY:
                        if( usageRecord.JAT_END_TIME.Hour < 9 )
                        {
                            sortKey = 0.ToString() + (usageRecord.JAT_END_TIME.Hour + 1).ToString() + seperator;
                        }
                        else
                        {
                            sortKey = (usageRecord.JAT_END_TIME.Hour + 1).ToString() + seperator;
                        }
                        break;
                    case WEEKLY:
                        // DayOfWeek counts from Sunday as 0, so Sunday gives "1 " and Saturday "7
                        // ".
                        sortKey = ((int)usageRecord.JAT_END_TIME.DayOfWeek + 1).ToString() + seperator;
                        break;
                    case DAILY:
                        // Days of the month are padded to two digits, "01 " to "31 ", so the
                        // string order of the keys follows the calendar.
                        if( usageRecord.JAT_END_TIME.Day < 10 )
                        {
                            sortKey = 0.ToString() + usageRecord.JAT_END_TIME.Day.ToString() + seperator;                            
                        }
                        else
                        {
                            sortKey = usageRecord.JAT_END_TIME.Day.ToString() + seperator;                            
                        }
                        break;
                    case MONTHLY:
                        // Months likewise become "01 " to "12 ".
                        if( usageRecord.JAT_END_TIME.Month < 10 )
                        {
                            sortKey = 0.ToString() + usageRecord.JAT_END_TIME.Month.ToString() + seperator;  
                        }
                        else
                        {
                            sortKey = usageRecord.JAT_END_TIME.Month.ToString() + seperator;  
                        }
                        break;
                    case YEARLY:
                        // The year is used as it is with the trailing space; years of equal length
                        // already sort in order.
                        sortKey = usageRecord.JAT_END_TIME.Year.ToString() + seperator;
                        break;
                    case USER:
                        // The user name is used without a trailing space; an empty name gives an
                        // empty first part, which GetRowColSize and FillChartData skip.
                        sortKey = usageRecord.USER_NAME;
                        break;
                    case PRINTER:
                        // Without printer groups, the printer name is looked up per MAC address
                        // and cached in tmpPrinterCollection, so each address is queried once for
                        // the whole chart.
                        if( printerGroupCollection == null)
                        {
                            if( tmpPrinterCollection == null)
                            {
                                tmpPrinterCollection = new Hashtable();
                            }
                            if( (tmpPrinterCollection.Contains(usageRecord.MAC_ADDRESS) == false) )
                            {
                                CPrintersData printersData = new CPrintersData();
                                // An exception from the lookup or from reading PrinterName is
                                // caught below, and the record is then skipped.
                                CPrinter printerTmp = printersData.GetPrinter(usageRecord.MAC_ADDRESS);
                                tmpPrinterCollection.Add(usageRecord.MAC_ADDRESS, printerTmp.PrinterName);
                                sortKey = printerTmp.PrinterName;
                            }
                            else
                            {
                                sortKey = tmpPrinterCollection[usageRecord.MAC_ADDRESS].ToString();
                            }
                        }
                        else
                        {
                            Hashtable printerCollectionTmp = null;
                            // With printer groups, the name comes from the first group that lists
                            // the MAC address; if none does, sortKey keeps the value it already
                            // had.
                            foreach( object key in printerGroupCollection.Keys )
                            {
                                printerCollectionTmp = (Hashtable) printerGroupCollection[key];
                                if( printerCollectionTmp.Contains(usageRecord.MAC_ADDRESS) == true )
                                {
                                    sortKey = printerCollectionTmp[usageRecord.MAC_ADDRESS].ToString();
                                    break;
                                }
                            }
                        }
                        
                        break;
                    case PROTOCOL:
                        sortKey = usageRecord.JAT_PROTOCOL;
                        break;
                    case MEDIATYPE:
                        sortKey = usageRecord.JAT_MEDIA_TYPE;
                        break;
                    case MEDIASIZE:
                        sortKey = usageRecord.JAT_MEDIA_SIZE;
                        break;
                    case HOSTNAME:
                        sortKey = usageRecord.JAT_HOST_NAME;
                        break;
                    // Breakdown X axes leave sortKey alone; ProcessJobRecords does not call this
                    // method for them, since bHasYAxis is true.
                    case COLOR:
                        break;
                    case JOBTYPE_COLOR:
                        break;
                    case SHEETTYPE_COLOR:
                        break;
                    default:
                        // An unrecognised X axis reports failure, and ProcessJobRecords leaves the
                        // record out.
                        Code = enErrorCodes.UAT_INTERNAL_ERROR;
                        break;
                }
            }
            catch
            {
                Code = enErrorCodes.UAT_INTERNAL_ERROR;
            }
            
            return Code;
        }


        /// <summary>
        /// Called to retrieve appropriate data for Y-Axis from the Usage Record
        /// </summary>
        private enErrorCodes ProcessYAxisDataFromJobRecord(ref double        data, 
                                                           string            yAxis, 
                                                           CUsageRecord         usageRecord, 
                                                           ref StringCollection macAddressCollection, 
                                                           CNonSuppliesCostCollection nonSuppliesCostCollection)
        {
            enErrorCodes Code = enErrorCodes.UAT_NONE;
            
            try
            {
                // data is zeroed first and each measure is tested in turn, so an unknown Y axis
                // yields 0 with UAT_NONE and can still create a zero-valued column.
                data = 0;
                if( yAxis == SHEETSPRINTED )
                {
                    data = usageRecord.JAT_SHEETS_PRINTED;
                }
                if( yAxis == SIDESPRINTED )
                {
                    data = usageRecord.JAT_SIDES_PRINTED;
                }
                if( yAxis == JOBSPRINTED )
                {
                    // Each record is one job, so counting jobs adds 1 per record.
                    data = 1;
                }
                if( yAxis == SUPPLIESCOST )
                {
                    // Supplies cost is the total job cost minus the media cost: a total of 5.0
                    // with 1.5 for media charts 3.5.
                    data = usageRecord.JAT_TOTAL_JOB_COST - usageRecord.JAT_MEDIA_COST;  
                }
                if( yAxis == MEDIACOST )
                {
                    data = usageRecord.JAT_MEDIA_COST;
                }
                if( yAxis == TOTALJOBCOST )
                {
                    data = usageRecord.JAT_TOTAL_JOB_COST;
                }
                if( yAxis == CYANUSAGE )
                {
                    // Ink use adds the standard and high-capacity amounts of the same colour.
                    data = usageRecord.JAT_STD_CYAN_USED + usageRecord.JAT_HI_CAP_CYAN_USED;
                }
                if( yAxis == MAGENTAUSAGE )
                {
                    data = usageRecord.JAT_STD_MAGENTA_USED + usageRecord.JAT_HI_CAP_MAGENTA_USED;
                }
                if( yAxis == YELLOWUSAGE )
                {
                    data = usageRecord.JAT_STD_YELLOW_USED + usageRecord.JAT_HI_CAP_YELLOW_USED;
                }
                if( yAxis == BLACKUSAGE )
                {
                    data = usageRecord.JAT_STD_BLACK_USED + usageRecord.JAT_HI_CAP_BLACK_USED;
                }
                // A job counts as colour when any standard or high-capacity cyan, magenta or
                // yellow amount is non-zero; black use alone does not make it colour.
                if( yAxis == COLORJOBS )
                {
                    if( ( usageRecord.JAT_STD_CYAN_USED      != 0 ) ||
                        ( usageRecord.JAT_STD_MAGENTA_USED   != 0 ) ||
                        ( usageRecord.JAT_STD_YELLOW_USED    != 0 ) ||
                        ( usageRecord.JAT_HI_CAP_CYAN_USED    != 0 ) ||
                        ( usageRecord.JAT_HI_CAP_MAGENTA_USED != 0 ) ||
                        ( usageRecord.JAT_HI_CAP_YELLOW_USED  != 0 ) )
                    {
                        data = 1;
                    }
                }
                if( yAxis == MONOCHROMEJOBS )
                {
                    // The exact complement of the colour test: all six colour amounts are zero and
                    // black may be anything, so each record counts under exactly one of the two
                    // job measures.
                    data = 0;
                    if( ( usageRecord.JAT_STD_CYAN_USED == 0       ) &&
                        ( usageRecord.JAT_STD_MAGENTA_USED == 0    ) &&
                        ( usageRecord.JAT_STD_YELLOW_USED == 0     ) &&
                        ( usageRecord.JAT_HI_CAP_CYAN_USED == 0    ) &&
                        ( usageRecord.JAT_HI_CAP_MAGENTA_USED == 0 ) &&
                        ( usageRecord.JAT_HI_CAP_YELLOW_USED == 0  ) )
                    {
                        data = 1;
                    }
                }
                // Colour sheets take the record's sheet count under the same colour test;
                // otherwise data stays 0.
                if( yAxis == COLORSHEETS )
                {
                    if( ( usageRecord.JAT_STD_CYAN_USED      != 0 ) ||
                        ( usageRecord.JAT_STD_MAGENTA_USED   != 0 ) ||
                        ( usageRecord.JAT_STD_YELLOW_USED    != 0 ) ||
                        ( usageRecord.JAT_HI_CAP_CYAN_USED    != 0 ) ||
                        ( usageRecord.JAT_HI_CAP_MAGENTA_USED != 0 ) ||
                        ( usageRecord.JAT_HI_CAP_YELLOW_USED  != 0 ) )
                    {
                        data = usageRecord.JAT_SHEETS_PRINTED;
                    }
                }
                if( yAxis == MONOCHROMESHEETS )
                {
                    // The complementary test again, so a record's sheets fall under only one of
                    // the two sheet measures.
                    if( ( usageRecord.JAT_STD_CYAN_USED == 0       ) &&
                        ( usageRecord.JAT_STD_MAGENTA_USED == 0    ) &&
                        ( usageRecord.JAT_STD_YELLOW_USED == 0     ) &&
                        ( usageRecord.JAT_HI_CAP_CYAN_USED == 0    ) &&
                        ( usageRecord.JAT_HI_CAP_MAGENTA_USED == 0 ) &&
                        ( usageRecord.JAT_HI_CAP_YELLOW_USED == 0  ) )
                    {
                        data = usageRecord.JAT_SHEETS_PRINTED;
                    }
                }
            }
            catch
            {
                // An exception, for example from a record property, skips only this Y axis for the
                // record.
                Code = enErrorCodes.UAT_INTERNAL_ERROR;
            }
            return Code;
        }

        /// <summary>
        /// Counts the distinct rows and columns FillChartData will need and adds them to the
        /// starting sizes passed in. When isTCO is 1 every key is both a row and a column;
        /// otherwise each key is split at its first separator into a row part and a column part.
        /// </summary>
        private enErrorCodes GetRowColSize( byte      isTCO, 
                                            string    seperator, 
                                            SortedList tempSortedList,
                                            ref int   maxRowSize, 
                                            ref int   maxColSize)
        {
            enErrorCodes Code = enErrorCodes.UAT_NONE;
            string rowKey = null;
            string columnKey = null;

            StringCollection rowKeys    = new StringCollection();
            StringCollection columnKeys = new StringCollection();
            
            try
            {
                if( isTCO == 1 )
                {
                    // Each printer or group gets its own row and its own column, so three keys on
                    // a starting size of 1 give 4 by 4.
                    maxRowSize = maxRowSize + tempSortedList.Count;
                    maxColSize = maxColSize + tempSortedList.Count;
                }
                else
                {
                    int retVal = 0;
                    rowKey    = "";
                    columnKey = "";
                    // Keys without the separator count toward neither size.
                    foreach(string key in tempSortedList.Keys )
                    {
                        if( key == null ) 
                        {
                            break;
                        }
                        if( ( retVal = key.IndexOf(seperator) ) != -1 )
                        {
                            //Get Row Size
                            rowKey = key.Substring(0,retVal);
                            // For "09 ;;AA;;U1;;UAT3_CHART_SHEETSPRINTED" the row is "09 " and the
                            // column "AA;;U1;;UAT3_CHART_SHEETSPRINTED"; in breakdown mode the row
                            // is the resource label.
                            columnKey = key.Substring(retVal + seperator.Length);

                            // FillChartData skips keys with an empty first part, so they get
                            // no row and no column here either.
                            if( rowKey == "" )
                            {
                                continue;
                            }
                            
                            // Each distinct row part adds one row, however many keys share it.
                            if( !rowKeys.Contains(rowKey) )
                            {
                                rowKeys.Add(rowKey);
                                maxRowSize = maxRowSize + 1;
                            }
                            
                            // Get Col size
                            if( !columnKeys.Contains(columnKey) )
                            {
                                // Each distinct remainder adds one column; FillChartData derives
                                // its column key from this same remainder, so it never needs more
                                // columns than are counted here.
                                columnKeys.Add(columnKey);
                                maxColSize = maxColSize + 1;
                            }
                        }
                    }
                }
            }
            catch
            {
                // An exception leaves the sizes as counted so far and reports UAT_INTERNAL_ERROR.
                Code = enErrorCodes.UAT_INTERNAL_ERROR;
            }

            return Code;
        }


        /// <summary>
        /// Copies tempSortedList into obj: row labels in column 0, column labels in row 0, totals
        /// in the cells. Rows follow the sorted keys, a new one opening whenever the first key part
        /// changes. Columns are numbered in the order their column key first appears. A malformed
        /// key or a missing label stops the fill with UAT_INTERNAL_ERROR and leaves obj partly
        /// filled.
        /// </summary>
        private enErrorCodes FillChartData(ref object[,]    obj, 
                                           byte             isTCO, 
                                           SortedList       tempSortedList,
                                           string           seperator, 
                                           bool             bIsGroupWise, 
                                           Hashtable        userGroupCollection, 
                                           Hashtable        printerGroupCollection)
        {
            enErrorCodes Code = enErrorCodes.UAT_NONE;
            // i is the current row and starts at 0, so the first pre-increment lands on row 1; j
            // is the column of the current cell.
            int i = 0;
            int j = 0;
            int retVal = 0;
            string printerKey  = "";
            string axisName    = "";
            string otherKey    = "";
            string tempPrinterCollectionName = "";
            string tempUserCollectionName    = "";
            string tmpPrinterName = "";
            // Column keys in order of first use; a key's position plus 1 is its column in obj,
            // since column 0 holds the row labels.
            StringCollection columnKeys = new StringCollection();
            const string COMMA = ",";

            try
            {
                foreach (string  key in tempSortedList.Keys)
                {
                    tmpPrinterName = "";
                    tempPrinterCollectionName = "";
                    otherKey    = "";
                    // When isTCO is 1 each key is a MAC address or group name and gets its own
                    // row.
                    if( isTCO == 1 )
                    {
                        if( !bIsGroupWise )
                        {
                            Hashtable printerCollectionHashtable = null;
                            // The row label is the printer name from the first group listing the
                            // MAC address.
                            foreach( object printerCollectionKey in printerGroupCollection.Keys )
                            {
                                printerCollectionHashtable = (Hashtable) printerGroupCollection[printerCollectionKey];
                                if( printerCollectionHashtable.Contains(key) == true)
                                {
                                    // The row only advances for a key that was found, so unmatched
                                    // keys leave no empty row between filled ones.
                                    obj[++i,0] = printerCollectionHashtable[key]; 
                                    tmpPrinterName = printerCollectionHashtable[key].ToString();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Group-wise the key must itself be a printer group name.
                            if(printerGroupCollection.Contains(key) == true)
                            {
                                obj[++i,0] = key; 
                                tmpPrinterName = key;
                            }
                        }
                        
                        // A key matched to no printer is skipped without a row or column.
                        if( tmpPrinterName == "" )
                        {
                            continue;
                        }
                        // The printer name is also the column key, so each row holds its value in
                        // its own column: obj[1,0] = "P1", obj[0,1] = "P1", obj[1,1] = its total.
                        // Printers sharing a name share a column.
                        otherKey = tmpPrinterName;
                    }
                    else
                    {
                        //Split up key and locate Y index 
                        if( ( retVal = key.IndexOf(seperator) ) == -1 )
                        {
                            // Keys without the separator are ignored, as in GetRowColSize.
                            continue;
                        }
                        // The first part is the row label: the X part, or in breakdown mode the
                        // resource label of the ink, job type or sheet type.
                        string printerNameKey = key.Substring(0,retVal);

                        //Skip if no Printer Group Name key
                        if( (printerNameKey == null) || (printerNameKey == "" ) )
                        {
                            // Keys with an empty first part, such as those from an empty user name
                            // on the user X axis, are skipped here, as in GetRowColSize.
                            continue;
                        }

                        // A new row opens only when the first part differs from the previous
                        // key's, which relies on keys with equal first parts being adjacent in the
                        // sorted order.
                        if( printerNameKey != printerKey )
                        {
                            obj[++i,0] = printerNameKey;
                        }
                        printerKey = printerNameKey;

                        // The rest has the form "printer;;user;;axis", where the printer or user
                        // part may be empty.
                        string tempRightKey = key.Substring(retVal + seperator.Length);
                        if( tempRightKey == ""  )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }
                        if( ( retVal = tempRightKey.IndexOf(seperator) ) == -1 )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }

                        // The printer part: a MAC address, or a printer group name when
                        // group-wise.
                        tempPrinterCollectionName = tempRightKey.Substring(0,retVal);
                        if( tempPrinterCollectionName == null )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }
                        tempRightKey = tempRightKey.Substring(retVal + seperator.Length);
                        if( tempRightKey == null  )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }
                        if( ( retVal = tempRightKey.IndexOf(seperator) ) == -1 )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }
                        // The user part: a user name, or a user group name when group-wise.
                        tempUserCollectionName = tempRightKey.Substring(0,retVal);
                        if( tempUserCollectionName == null )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }

                        // What remains is the Y-axis constant.
                        tempRightKey = tempRightKey.Substring(retVal + seperator.Length);
                        if( tempRightKey == null  )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }

                        // The constant is a resource key; its text becomes the last part of the
                        // column label, and a missing entry stops the fill with an error.
                        axisName = CReportGenerator.stringTableRes.GetString(tempRightKey);
                        if( (axisName == null) || (axisName == "") )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }

                        // Build the column label from printer and user names
                        if( !bIsGroupWise )
                        {
                            // Not group-wise, the label shows the printer name from the first
                            // group listing the MAC address, while the MAC address itself goes
                            // into the column key, so two printers with the same name still get
                            // separate columns.
                            if( ( tempPrinterCollectionName != null) && ( tempPrinterCollectionName != "" ) )
                            {
                                Hashtable printerCollectionHashtable = null;
                                foreach( object printerCollectionKey in printerGroupCollection.Keys )
                                {
                                    printerCollectionHashtable = (Hashtable) printerGroupCollection[printerCollectionKey];
                                    if( printerCollectionHashtable.Contains(tempPrinterCollectionName) == true)
                                    {
                                        tmpPrinterName = printerCollectionHashtable[tempPrinterCollectionName] + COMMA;
                                        otherKey   = tempPrinterCollectionName;
                                        break;
                                    }
                                }
                            }

                            // The user goes into label and key only when some user group lists it.
                            if( (tempUserCollectionName != null) && (tempUserCollectionName != "" ) )
                            {
                                StringCollection tmpUserGroupCollection = null;
                                foreach( object userCollectionKey in userGroupCollection.Keys )
                                {
                                    tmpUserGroupCollection    = (StringCollection)userGroupCollection[userCollectionKey];
                                    if( tmpUserGroupCollection.Contains(tempUserCollectionName) == true )
                                    {
                                        tmpPrinterName = tmpPrinterName + tempUserCollectionName + COMMA;
                                        otherKey = otherKey + tempUserCollectionName;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Group-wise, only names that exist as group keys are used, and the
                            // group name serves for both label and key.
                            if( ( tempPrinterCollectionName != null) && (tempPrinterCollectionName != "" ) )
                            {
                                if( printerGroupCollection.Contains(tempPrinterCollectionName) == true ) 
                                {
                                    tmpPrinterName = tempPrinterCollectionName + COMMA; 
                                    otherKey   = tempPrinterCollectionName;
                                }
                            }

                            if( (tempUserCollectionName != null) && ( tempUserCollectionName != "" ) )
                            {
                                if( userGroupCollection.Contains(tempUserCollectionName) == true ) 
                                {
                                    tmpPrinterName = tmpPrinterName + tempUserCollectionName + COMMA; 
                                    otherKey = otherKey + tempUserCollectionName;
                                }
                            }
                        }
                        // A key whose printer and user parts both fail to resolve has no label and
                        // stops the fill with an error.
                        if( tmpPrinterName == "" )
                        {
                            Code = enErrorCodes.UAT_INTERNAL_ERROR;
                            break;
                        }
                        
                        // For printer "P1", user "U1" and a resource text "Sheets", the label is
                        // "P1,U1,Sheets" and the column key is the MAC address followed by
                        // "U1Sheets".
                        tmpPrinterName  = tmpPrinterName + axisName;
                        otherKey    = otherKey + axisName;
                     
                    }

                    // A new column key takes the next free column: with two keys already seen, j
                    // becomes 2 and the pre-increment writes the label to column 3.
                    if( columnKeys.Contains(otherKey) == false)
                    {
                        j = columnKeys.Count;
                        columnKeys.Add(otherKey);
                        obj[0, ++j] = tmpPrinterName;
                    }
                    else
                    {
                        // A known column key maps back to its position plus 1.
                        j = columnKeys.IndexOf(otherKey) + 1;
                    }
                    // The cell gets the total, which is null for a seeded breakdown key that no
                    // record reached.
                    obj[i,j] = tempSortedList[key];
                }
            }
            catch
            {
                Code = enErrorCodes.UAT_INTERNAL_ERROR;
            }
            return Code;
        }

        /// <summary>
        /// Maps the report's chart type onto a 2D chart type; the stacked variants use the same
        /// type with Stacking on, and Pie also turns Stacking on. Values not listed leave the
        /// control unchanged.
        /// </summary>
        private enErrorCodes SetChartType(enChartType chartType, ref AxMSChart20Lib.AxMSChart axMSChart1 ) 
        {
            enErrorCodes Code = enErrorCodes.UAT_NONE;
            try
            {
                if( chartType == enChartType.Bar )
                {
                    axMSChart1.chartType = VtChChartType.VtChChartType2dBar;
                    axMSChart1.Stacking  = false;
                }
                else if( chartType == enChartType.Area )
                {
                    axMSChart1.chartType = VtChChartType.VtChChartType2dArea;
                    axMSChart1.Stacking  = false;
                }
                else if( chartType == enChartType.Step )
                {
                    axMSChart1.chartType = VtChChartType.VtChChartType2dStep;
                    axMSChart1.Stacking  = false;
                }
                else if( chartType == enChartType.Pie )
                {
                    axMSChart1.chartType = VtChChartType.VtChChartType2dPie;
                    axMSChart1.Stacking  = true;
                }
                else if( chartType == enChartType.Stacked_Bar )
                {
                    axMSChart1.chartType = VtChChartType.VtChChartType2dBar;
                    axMSChart1.Stacking  = true;
                }
                else if( chartType == enChartType.Stacked_Area )
                {
                    axMSChart1.chartType = VtChChartType.VtChChartType2dArea;
                    axMSChart1.Stacking  = true;
                }
                else if( chartType == enChartType.Stacked_Step )
                {
                    axMSChart1.chartType = VtChChartType.VtChChartType2dStep;
                    axMSChart1.Stacking  = true;
                }
            }
            catch
            {
                Code = enErrorCodes.UAT_INTERNAL_ERROR;
            }
            return Code;
        }

        /// <summary>
        /// Seeds breakdown rows for one measure: if sortKey is among the Y axes, it adds a key
        /// "label;;printer;;user;;sortKey" for every MAC address and user combination, or every
        /// pair of group names when group-wise, where label is the resource text for sortKey. Each
        /// key gets the data argument, which CreateChart passes as null, so cells stay empty until
        /// records add to them. Returns false on missing input, a missing label or an exception.
        /// </summary>
        private bool AddToSortedList(string      sortKey, 
                                     string      seperator, 
                                     bool        bIsGroupWise, 
                                     Hashtable   printerGroupCollection, 
                                     Hashtable   userGroupCollection, 
                                     string[]    yAxes, 
                                     string      data, 
                                     ref SortedList sortedList)
        {
            // Any of these missing makes the seeding fail, and CreateChart then returns
            // UAT_INTERNAL_ERROR.
            if( (sortKey  == null) || (sortKey  == "" ) ||
                (seperator == null) || (seperator == "")||
                (yAxes == null) || (sortedList == null))
            {
                return false;
            }

            // The measure's resource text becomes the row label, so a measure without text cannot
            // be seeded.
            string tmpSortKey = CReportGenerator.stringTableRes.GetString(sortKey);
            if( (tmpSortKey == null) || (tmpSortKey == "" ) )
            {
                return false;
            }
            // The label already ends with the separator, so the later parts join with exactly one
            // separator between each.
            tmpSortKey = tmpSortKey + seperator;

            try
            {
                // Only a measure listed among the Y axes is seeded; otherwise nothing is added and
                // true is still returned.
                foreach( string yAxis in yAxes )
                {
                    if( yAxis == sortKey )
                    {
                        Hashtable printerCollection = null;
                        StringCollection userCollection = null;
                        string tempData = "";
                        if( (printerGroupCollection != null) && ( printerGroupCollection.Count > 0 ) &&
                            (userGroupCollection != null) && ( userGroupCollection.Count > 0 ) )
                        {
                            foreach( object printerCollectionKey in printerGroupCollection.Keys )
                            {
                                foreach( object userCollectionKey in userGroupCollection.Keys )
                                {
                                    // Not group-wise, every MAC address of the printer group is
                                    // crossed with every user of the user group: one printer AA
                                    // and users U1 and U2 give "label;;AA;;U1;;axis" and
                                    // "label;;AA;;U2;;axis".
                                    if( !bIsGroupWise )
                                    {
                                        printerCollection = (Hashtable) printerGroupCollection[printerCollectionKey];
                                        userCollection    = (StringCollection)userGroupCollection[userCollectionKey];
                                        foreach(string macAddress in printerCollection.Keys)
                                        {
                                            foreach(string userName in userCollection)
                                            {
                                                tempData = tmpSortKey + macAddress + seperator
                                                         + userName + seperator + yAxis;
                                                // The same combination can arise from another pair
                                                // of groups, so an existing key is kept; adding it
                                                // again would throw.
                                                if(sortedList.Contains(tempData)== false)
                                                {
                                                    sortedList.Add(tempData,data); 
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Group-wise the key uses the two group names, one key per
                                        // pair of groups.
                                        tempData = tmpSortKey + printerCollectionKey.ToString() + seperator
                                                 + userCollectionKey.ToString() + seperator + yAxis;
                                        if(sortedList.Contains(tempData)== false)
                                        {
                                            sortedList.Add(tempData,data); 
                                        }
                                    }
                                }
                            }
                        }
                        else if( (printerGroupCollection != null) && ( printerGroupCollection.Count > 0 ) )
                        {
                            // With printer groups only, the user slot is empty, as in
                            // "label;;AA;;;;axis", matching the keys ProcessJobRecords builds in
                            // that case.
                            foreach( object printerCollectionKey in printerGroupCollection.Keys )
                            {
                                if( !bIsGroupWise )
                                {
                                    printerCollection = (Hashtable) printerGroupCollection[printerCollectionKey];
                                    foreach(string macAddress in printerCollection.Keys)
                                    {
                                        tempData = tmpSortKey + macAddress + seperator
                                                 + seperator + yAxis;
                                        if(sortedList.Contains(tempData)== false)
                                        {
                                            sortedList.Add(tempData,data); 
                                        }
                                    }
                                }
                                else
                                {
                                    tempData = tmpSortKey + printerCollectionKey.ToString() + seperator
                                             + seperator + yAxis;
                                    if(sortedList.Contains(tempData)== false)
                                    {
                                        sortedList.Add(tempData,data); 
                                    }
                                }
                            }
                        }
                        else if( (userGroupCollection != null) && ( userGroupCollection.Count > 0 ) )
                        {
                            foreach( object userCollectionKey in userGroupCollection.Keys )
                            {
                                if( !bIsGroupWise )
                                {
                                    userCollection    = (StringCollection)userGroupCollection[userCollectionKey];
                                    foreach(string userName in userCollection)
                                    {
                                        // With user groups only, the printer slot is empty: the
                                        // label's own trailing separator plus this one give
                                        // "label;;;;U1;;axis".
                                        tempData = tmpSortKey + seperator
                                                 + userName + seperator + yAxis;
                                        if(sortedList.Contains(tempData)== false)
                                        {
                                            sortedList.Add(tempData,data); 
                                        }
                                    }
                                }
                                else
                                {
                                    tempData = tmpSortKey + seperator
                                             + userCollectionKey.ToString() + seperator + yAxis;
                                    if(sortedList.Contains(tempData)== false)
                                    {
                                        sortedList.Add(tempData,data); 
                                    }
                                }
                            }
                        }
                        // The scan stops at the first Y axis equal to the measure.
                        break;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one value to the totals. When bHasYAxis is false, the key is added or summed. When
        /// it is true, only an already seeded key can be updated, so values for series that were
        /// never seeded are dropped.
        /// </summary>
        private bool AddToSortedList(bool bHasYAxis, string sortKey, double data, ref SortedList sortedList)
        {
            try
            {
                if( !bHasYAxis ) 
                {
                    if( sortedList.Contains(sortKey) == false )
                    {
                        sortedList.Add(sortKey, data);
                    }
                    else
                    {
                        // The stored total is an object, so it is converted before adding; a
                        // seeded null converts to 0.
                        sortedList[sortKey] = Convert.ToDouble(sortedList[sortKey]) + data;
                    }
                }
                else
                {
                    // In breakdown mode sortKey is only the end of a seeded key, so the keys are
                    // scanned for the first one that ends with it.
                    foreach( string key in sortedList.Keys )
                    {
                        if( key.EndsWith(sortKey) ) 
                        {
                            if( sortedList[key] == null )
                            {
                                sortedList[key] = data;
                            }
                            else
                            {
                                sortedList[key] = Convert.ToDouble(sortedList[key]) + data;
                            }
                            // Writing a value changes the SortedList being enumerated, so the loop
                            // must stop right after the write or the next enumeration step would
                            // throw; it also means only the first match is updated.
                            break;
                        }
                    }
                }
            }
            catch
            {
                // An exception returns false; totals already in the list are kept.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Captures the chart as a bitmap through the clipboard and writes it to fileName in JPEG
        /// format.
        /// </summary>
        private enErrorCodes SaveChart(string fileName)
        {
            try
            {
                // Places a picture of the chart on the clipboard, which the helper then reads
                // back.
                axMSChart1.EditCopy();
                // The helper receives the form's window handle and the chart's height and width;
                // its result is the only source of the image.
                Bitmap bitmap = ClipboardHelper.GetBitmapFromClipboard(this.Handle, axMSChart1.Height, axMSChart1.Width);
                // No bitmap means nothing was captured, reported as an internal error.
                if( bitmap == null )
                {
                    return enErrorCodes.UAT_INTERNAL_ERROR;
                }
                // The bitmap is held by the picture box and written through its Image property.
                chartPictureBox.Image = bitmap;
                // Written as JPEG whatever extension fileName has.
                chartPictureBox.Image.Save(fileName,System.Drawing.Imaging.ImageFormat.Jpeg);
                return enErrorCodes.UAT_NONE;
            }
            catch
            {
                // A clipboard or file error, such as a path that cannot be written, ends in
                // UAT_INTERNAL_ERROR.
                return enErrorCodes.UAT_INTERNAL_ERROR;
            }

        }
    }
}
