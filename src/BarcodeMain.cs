/*
 * Prints price labels: Main downloads a text list from a URL, decodes it as code page 1255 and
 * splits each line on "#^#" into fields. Then it prints one label per line through a PrintDocument
 * whose PrintPage handler walks the rows using the shared resultArr and currInd. Main returns "1"
 * on success, or "-1;" plus the error message, last step, printer and path.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.EnterpriseServices;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using IDAutomation.NetAssembly;

namespace Barcode_MadbekotDll
{
    [Guid("FA8F8300-8E77-4B36-B43D-C9EB2D645D91")]
    [EventTrackingEnabled(true)]
    public class BarcodeMain : ServicedComponent,IBarcodeMain, IDisposable
    {
        public StreamReader streamToPrint;
        public FontEncoder Encode = new FontEncoder();
        
        /// <summary>
        /// Index of the row the next PrintPage call will print; Main resets it before each print
        /// run.
        /// </summary>
        private int currInd = 0;
        private string BarKod;
        private string BarKodNm;
        private string PrtNm;
        private string Mhr;
        private string logo;
        /// <summary>
        /// One list of fields per input line, rebuilt on every call to Main.
        /// </summary>
        private List<List<string>> resultArr = new List<List<string>>();
        private string Result;
        private string Makat;


        public string Main(string Path, string PrinterNm)
        {
            // Records the last step reached, so the error text shows where a failure happened.
            string _step="--beg--";
            string _printer="";
            try
            {
                Result = "0";
                _step = "--get printer---";
                // An empty result leaves the system default printer in place, because PrinterName
                // is only set when a match was found.
                _printer = List_all_Printers(PrinterNm);
                _step = "--after get printer---"+ _printer;

                Encoding Encoder = Encoding.GetEncoding(1255); /*UTF 8 does not work that well*/
                streamToPrint = new StreamReader(WebRequest.Create(Path).GetResponse().GetResponseStream(), Encoder);

                _step = "--after get list---";

                //read from the html
                List<string> result = new List<string>();
                int cc = 0;
                using (streamToPrint)
                {
                    while (!streamToPrint.EndOfStream)
                    {
                        cc = cc + 1;
                        _step = "--get line--->" + cc;
                        result.Add(streamToPrint.ReadLine());
                    }
                }
              
                _step = "--PrintDocument--";
                PrintDocument pd = new PrintDocument();
               
                // Size is in hundredths of an inch, so the label is about 2.86 by 1.38 inches.
                pd.DefaultPageSettings.PaperSize = new PaperSize("USER", 286, 138);
                _step = "--PrinterSettings--";

                if (_printer != "" && _printer != null)
                    pd.PrinterSettings.PrinterName = _printer;
            
                // Each call prints its own list from the first row, whatever an earlier call left.
                resultArr.Clear();
                currInd = 0;
                for (int i = 0; i < result.Count; i++)
                {
                    // Splitting "123#^#Milk#^#5.90#^#Shop#^#77" gives the five fields 123, Milk,
                    // 5.90, Shop and 77, which the page handler reads by position.
                    resultArr.Add(result[i].Split(new string[] { "#^#" }, StringSplitOptions.None).ToList());
                }

                _step = "--after list--";
         
                pd.PrintPage += PrintDocumentOnPrintPage;
                pd.Print();
               
                Result = "1";
            }
            catch (Exception ex)
            {
                Result = "-1;" + ex.Message + System.Environment.NewLine + " Err_L:" + _step + System.Environment.NewLine + " printer:" + _printer + System.Environment.NewLine + " Path:" + Path;
            }
          
            return Result;
        }

        /// <summary>
        /// Prints the row at currInd, so each row must have at least five fields. Field 0 is used
        /// both as the Code128 input and as the readable caption, and the name is cut to 15
        /// characters after trimming.
        /// </summary>
        public void PrintDocumentOnPrintPage(object sender, PrintPageEventArgs e)
        {

            BarKod = Encode.Code128(resultArr[currInd][0], 0, false);
            BarKodNm = resultArr[currInd][0];
             PrtNm = resultArr[currInd][1];
             PrtNm =  PrtNm.Trim();
             if (PrtNm.Length >= 15)
                 PrtNm = PrtNm.Substring(0, 15); 
             Mhr = resultArr[currInd][2]; 
             logo = resultArr[currInd][3];
             Makat=resultArr[currInd][4];
            
             // DrawString sets HasMorePages to false, so the check below must run after it. For 3
             // rows, pages 0 and 1 request another page and page 2 ends the job.
             DrawString(e);

            
             if (resultArr.Count != currInd+1)
                e.HasMorePages = true;

             currInd++;
         }

       
        /// <summary>
        /// Matches by case-insensitive substring, so "lbl" finds "Office LBL-1". If several
        /// printers match, the last one listed wins; if none match, it returns an empty string.
        /// </summary>
        public string List_all_Printers(string PrName)
        {
            string Res = "";
            foreach (string printcol in PrinterSettings.InstalledPrinters)
            {
                if (printcol.ToUpper().IndexOf(PrName.ToUpper()) > -1)
                    Res = printcol;
            }
            return Res;
        }

        public void DrawString(PrintPageEventArgs eP)
        {
            // The barcode line only scans if this font is installed, because Code128 returns
            // encoded text for that font rather than an image.
            using (Font f = new Font("Arial", 9))
            using (Font fBar = new Font("IDAutomationC128S", 10, FontStyle.Regular))
            using (SolidBrush br = new SolidBrush(Color.Black))
            using (StringFormat sf = new StringFormat())
            {
                sf.LineAlignment = StringAlignment.Center;
                sf.Alignment = StringAlignment.Center;
                // Each line is centred on the middle of the margin area, and Y values step down
                // the label in page units.
                eP.Graphics.DrawString(logo, f, br, eP.MarginBounds.Left + (eP.MarginBounds.Width / 2), 18, sf);
                eP.Graphics.DrawString(PrtNm, f, br, eP.MarginBounds.Left + (eP.MarginBounds.Width / 2), 33, sf);
                eP.Graphics.DrawString(" ₪ "+Mhr, f, br, eP.MarginBounds.Left + (eP.MarginBounds.Width / 2), 54, sf);
                eP.Graphics.DrawString(BarKod, fBar, br, eP.MarginBounds.Left + (eP.MarginBounds.Width / 2), 75, sf);
                eP.Graphics.DrawString(BarKodNm, f, br, eP.MarginBounds.Left + (eP.MarginBounds.Width / 2), 105, sf);
                eP.Graphics.DrawString(Makat, f, br, eP.MarginBounds.Left + (eP.MarginBounds.Width / 2), 123, sf);
            }
            eP.HasMorePages = false;
        }

        void IDisposable.Dispose()
        {
            // Forwards to the inherited public Dispose of ServicedComponent.
            Dispose();
        }
    }

    /// <summary>
    /// Contract for COM clients, exposing only Main.
    /// </summary>
    interface IBarcodeMain
    { string Main(string Path, string PrinterNm); }
}
