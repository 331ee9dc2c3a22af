using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// Shows the news of a theme: its title, its image, a "subscribe" link to its URL and one
    /// link per news item. A subclass supplies the controls.
    /// </summary>
    public abstract class PanelNews : UserControl
    {
        private string url;

        protected abstract bool waitState { get; set; }

        protected abstract void setImage(Image img);

        protected abstract Label tituloLabel { get; set; }

        protected abstract Label subscribLabel { get; set; }

        protected abstract TableLayoutPanel tableNews { get; set; }

        /// <summary>
        /// The news are put in the table on the next loop of the main thread; the loading picture
        /// shows until then.
        /// </summary>
        protected void Initialize(DatosNoticias not_d, string url, Image img)
        {
            this.url = url;
            if (img != null)
            {
                setImage(img);
            }
            if (not_d != null && not_d.Titulo != null)
            {
                tituloLabel.Text = not_d.Titulo;
            }
            if (!Utils.isEmpty(url))
            {
                subscribLabel.Visible = true;
                subscribLabel.Click += (s, e) => openUrl(this.url);
            }
            waitState = true;
            ThreadHelper.OnNextLoop(new ThreadHelper.THCodeDel(() =>
            {
                try
                {
                    fillNews(not_d == null ? null : not_d.Datos);
                }
                finally
                {
                    waitState = false;
                }
            }));
        }

        /// <summary>
        /// One row per news item: its date, if any, then its title as a link to its url.
        /// </summary>
        private void fillNews(List<Dictionary<string, string>> news)
        {
            TableLayoutPanel table = tableNews;
            table.SuspendLayout();
            table.Controls.Clear();
            table.RowStyles.Clear();
            table.RowCount = 0;
            if (news != null)
            {
                foreach (Dictionary<string, string> item in news)
                {
                    string title, link, date;
                    item.TryGetValue("title", out title);
                    item.TryGetValue("url", out link);
                    item.TryGetValue("date", out date);
                    LinkLabel l = new LinkLabel();
                    l.AutoSize = true;
                    l.MaximumSize = new Size(table.MaximumSize.Width, 0);
                    l.Text = (Utils.isEmpty(date) ? "" : date + "  ") + title;
                    if (!Utils.isEmpty(link))
                    {
                        l.LinkClicked += (s, e) => openUrl(link);
                    }
                    else
                    {
                        l.LinkArea = new LinkArea(0, 0);
                    }
                    table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    table.Controls.Add(l, 0, table.RowCount);
                    table.RowCount++;
                }
            }
            table.ResumeLayout(true);
        }

        private static void openUrl(string link)
        {
            try
            {
                Process.Start(link);
            }
            catch (Exception e)
            {
                LogReg.Log(DateTime.Now.ToString() + " : " + e.Message);
            }
        }
    }
}
