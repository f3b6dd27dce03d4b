using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using JalnoVan.Properties;

namespace Client.QPY.Cmd
{
    /// <summary>
    /// Prints receipts, one line of text per line, on the printer named in the settings.
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Titles of the pages a receipt comes from (source 1 to 3); source 4 has none.
        /// </summary>
        private static readonly string[] Titles = { "维修单据小票", "采购入库单", "采购订单" };

        /// <summary>
        /// Prints datas, starting new pages as it needs; nothing when it is empty.
        /// </summary>
        /// <param name="source">The page it comes from, "1" to "4".</param>
        /// <param name="type">1: the receipt starts with the source's title; 0: text only.</param>
        public void ClientInfo(string datas, string source, int type)
        {
            if (string.IsNullOrEmpty(datas))
            {
                return;
            }
            List<string> lines = new List<string>(datas.Replace("\r\n", "\n").Split('\n'));
            int index;
            if (type == 1 && int.TryParse(source, out index) && index >= 1 && index <= Titles.Length)
            {
                lines.Insert(0, Titles[index - 1]);
            }
            int next = 0;
            using (PrintDocument document = new PrintDocument())
            using (Font font = new Font(FontFamily.GenericSansSerif, 10))
            {
                if (!string.IsNullOrEmpty(Settings.Default.PrinterName))
                {
                    document.PrinterSettings.PrinterName = Settings.Default.PrinterName;
                }
                document.PrintController = new StandardPrintController();
                document.PrintPage += (s, e) =>
                {
                    // In points, as Mono's libgdiplus puts the default unit (1/100 inch) on paper as points.
                    e.Graphics.PageUnit = GraphicsUnit.Point;
                    float height = font.GetHeight(e.Graphics);
                    float y = e.MarginBounds.Top * 0.72f;
                    while (next < lines.Count && y + height <= e.MarginBounds.Bottom * 0.72f)
                    {
                        e.Graphics.DrawString(lines[next++], font, Brushes.Black, e.MarginBounds.Left * 0.72f, y);
                        y += height;
                    }
                    e.HasMorePages = next < lines.Count;
                };
                document.Print();
            }
        }
    }
}
