/*
 * Drives Excel through COM to keep a record sheet in a single workbook file. The constructor
 * starts a hidden Excel or attaches to a running one. OpenExcel then opens the workbook at
 * pathFile, or builds a new "Record" sheet with header cells if no file is there. The cell methods
 * read and write that sheet, and finish saves it in the Excel 97-2003 format and closes it.
 * Callers must set pathFile, call OpenExcel, use the cell methods, then call finish, because all
 * of them share the workbook, sheet and range fields.
 */
using System;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel; //microsoft Excel 14 object in references-> COM tab
using System.Drawing;
using System.Diagnostics;
using System.IO;

namespace RTLS
{
    class SetxlsAPI
    {
        private Excel.Application excelApp;
        private Excel.Workbook wBook;
        private Excel.Worksheet wSheet;
        /// <summary>
        /// Reassigned by every cell method, so it only ever holds the last cell touched.
        /// </summary>
        private Excel.Range wRange;

        /// <summary>
        /// Holds whether Excel could be reached; when false, excelApp may be unset and every other
        /// method can fail.
        /// </summary>
        public bool cflag;
        /// <summary>
        /// Read by both OpenExcel and finish, so it must hold a full path containing a backslash
        /// before OpenExcel is called.
        /// </summary>
        public string pathFile = "";
        public SetxlsAPI()
        {
            cflag = initailExcel();
        }

        private bool initailExcel()
        {

            bool flag = false;
            // Any process named EXCEL counts as a running instance, and GetActiveObject below then
            // attaches to the one registered as active.
            foreach (Process pro in Process.GetProcesses())
            {
                if (pro.ProcessName == "EXCEL")
                {
                    flag = true;
                    break;
                }
            }

            try
            {
                if (!flag)  //沒開啟,create new
                {
                    excelApp = new Excel.Application();
                }
                else//已開啟，取用
                {
                    object obj = System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");
                    excelApp = obj as Excel.Application;
                }
                // Hiding Excel and turning alerts off keeps dialogs such as overwrite prompts from
                // blocking the automated SaveAs and Close.
                excelApp.Visible = false;
                excelApp.DisplayAlerts = false;
                
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in creating, attaching or setting options ends here and only shows
                // up as cflag being false.
                return false;
            }
        }
        
        public void OpenExcel()
        {
            wBook = null;
            wSheet = null;
            wRange = null;
            
            //open new worksheet
            try
            {
                // A missing pathFile falls through to building a new workbook. An existing file
                // that fails to open throws to the caller, so it is never saved over.
                wBook = excelApp.Workbooks.Open(pathFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing);
                wSheet = (Excel.Worksheet)wBook.Sheets[1];
                wSheet.Activate();
            }
            catch(Exception) when (!File.Exists(pathFile))
            {
                wBook = excelApp.Workbooks.Add(Type.Missing);
                wSheet = (Excel.Worksheet)wBook.Worksheets[1];
                wSheet.Name = "Record";

                
                // Lays out the new sheet: a count header in A1 with its value in A2 starting at
                // "0", and five column headers in row 3.
                WriteHeaderCell(1, 1, "總數");
                WriteCell(2, 1, "0");

                WriteHeaderCell(3, 1, "名稱");
                WriteHeaderCell(3, 2, "標籤碼");
                WriteHeaderCell(3, 3, "類型");
                WriteHeaderCell(3, 4, "進入時間");
                WriteHeaderCell(3, 5, "離開時間");
                
            }
        }


        //####set xlsx cell API#####//
        //標頭API
        public void WriteHeaderCell(int row, int col, string str)
        {
            //MarshalExcel
            wRange = wSheet.Range[wSheet.Cells[row, col], wSheet.Cells[row, col]];
            wRange.Select();
            wRange.Font.Color = ColorTranslator.ToOle(Color.White);
            wRange.Interior.Color = ColorTranslator.ToOle(Color.DimGray);
            // Only columns 1 to 5 get a fixed width: 26, 8, 8, 18 and 18. Header cells in any
            // other column keep Excel's width.
            switch (col)
            {
                case 1:
                    wRange.ColumnWidth = 26;
                    break;
                case 2:
                    wRange.ColumnWidth = 8;       //8
                    break;
                case 3:
                    wRange.ColumnWidth = 8;       //8
                    break;

                case 4:
                    wRange.ColumnWidth = 18;    //18
                    break;
                case 5:
                    wRange.ColumnWidth = 18;    //18
                    break;
            }
            
            //MarshalWorkbook
            wSheet.Cells[row,col] = str;       //write data into cell

            wRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;    
        }

        public void WriteCell(int row, int col, string str)
        {
            //MarshalWorkbook
            wSheet.Cells[row, col] = str;       //write data into cell

            //MarshalExcel
            wRange = wSheet.Range[wSheet.Cells[row, col], wSheet.Cells[row, col]];
            // Columns 1 to 3 are given a text format and right alignment; other columns keep the
            // General format.
            if (col == 1 || col == 2 || col == 3)      //number as text
            {
                wRange.NumberFormat = "@";
                wRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            }
        }           

        public string ReadCell(int row, int col)
        {
            // Value2 is null for an empty cell, which is returned as "". A numeric cell comes back
            // as a double, so 161 reads as "161".
            wRange = (Excel.Range)wSheet.Cells[row, col];
            string ss = "";
            if (wRange.Value2 != null)
                ss = wRange.Value2.ToString();      //"161" -> if(ss =="")

            return ss;

        }

        //action end, plz must to call
        public void finish()
        {
            // The folder is everything before the last backslash; for C:\logs\rec.xls that is
            // C:\logs. With no backslash, LastIndexOf gives -1 and Substring throws before
            // anything is saved.
            if (!Directory.Exists(pathFile.Substring(0, pathFile.LastIndexOf(@"\"))))
                Directory.CreateDirectory(pathFile.Substring(0, pathFile.LastIndexOf(@"\")));

            try
            {
                // xlExcel8 writes the .xls 97-2003 format whatever extension pathFile has, and
                // because alerts are off an existing file is replaced without a prompt.
                wBook.SaveAs(pathFile, Excel.XlFileFormat.xlExcel8, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                System.Reflection.Missing.Value, System.Reflection.Missing.Value, Excel.XlSaveAsAccessMode.xlNoChange,
                                                   System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                   System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                   System.Reflection.Missing.Value);
            }
            finally
            {
                // Only this workbook is closed, saved or not; Excel itself quits only when no
                // other workbook, such as a user's in a reused instance, is left open.
                wBook.Close(false);
                if (excelApp.Workbooks.Count == 0)
                    excelApp.Quit();
            }

        }
    }
}
