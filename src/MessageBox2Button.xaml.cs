/*
 * Shows a two-button message dialog whose body text can contain clickable links written inline as
 * %LINK:text%$. The constructor fills in the icon, title and buttons, then CreateRichText strips
 * the markers, records each link's span and builds the rich text. Each button carries a
 * caller-chosen integer that is returned through get_result after the dialog closes. A link's
 * number picks what LinkEventTrigger opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Interop;

namespace RROnlineInstaller
{
    /// <summary>
    /// Span of one link in the text after all markers are removed. nStart is inclusive and nEnd
    /// exclusive. nLinkNum stays 0 unless a button-number array assigns it.
    /// </summary>
    public struct HyperLinkStructure
    {
        public int nStart;
        public int nEnd;
        public int nLinkNum;
    }

    public partial class MessageBox2Button : Window
    {
        /// <summary>
        /// Stays -1 until a button is clicked, so closing the dialog any other way reports -1.
        /// </summary>
        private int g_result = -1;
        private const uint nCollectLogDay = 2;

        /// <summary>
        /// An empty label keeps the button's default content. A negative ID hides that button.
        /// Otherwise the ID is stored in the button's DataContext for the click handler to read
        /// back. arnButtonNumber supplies one link number per link, in the order the links appear
        /// in the text.
        /// </summary>
        public MessageBox2Button(string striconName, string strTitle, string strText, string strLeftText, string strRightText, int nIDLeft, int nIDRight, int[] arnButtonNumber = null)
        {
            InitializeComponent();

            this.FontFamily = Startup.LoadFont();

            CommonFunction.UpdateImage(this.messageboxIcon, striconName);

            this.messageboxTitle.Text = strTitle;

            CreateRichText(this.messageboxText, strText, arnButtonNumber);

            if (false == string.IsNullOrEmpty(strLeftText))
            {
                this.messageboxButtonLeft.Content = strLeftText;
            }
            if (0 > nIDLeft)
            {
                this.messageboxButtonLeft.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.messageboxButtonLeft.DataContext = nIDLeft;
            }

            if (false == string.IsNullOrEmpty(strRightText))
            {
                this.messageboxButtonRight.Content = strRightText;
            }
            if (0 > nIDRight)
            {
                this.messageboxButtonRight.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.messageboxButtonRight.DataContext = nIDRight;
            }
        }

        /// <summary>
        /// Starts the log the first time it is needed, so callers can write without setting it up
        /// first.
        /// </summary>
        private void WriteLog(string strLog, string strCategory = "MessageBox2Button")
        {
            if (false == TsDotNetLib.LogManager.IsLogReady())
                TsDotNetLib.LogManager.BeginLog(Startup.m_strLogFolder, "RRInstaller");

            TsDotNetLib.LogManager.WriteLog(strLog, strCategory);
        }

        void CreateRichText(RichTextBox richTextbox, string strText, int[] arnButtonNumber = null)
        {
            List<HyperLinkStructure> listLink = new List<HyperLinkStructure>();

            string text = strText;
            int nIndex = 0;

            while (true)
            {
                nIndex = text.IndexOf("%LINK:");
                if (nIndex < 0)
                    break;

                // The search starts after "%LINK:", so a missing "%$" returns -1. The check below
                // then stops parsing, and any remaining markers are shown as literal text.
                int nLinkEnd = text.IndexOf("%$", nIndex + 6);

                if (nLinkEnd < nIndex + 6)
                    break;

                HyperLinkStructure info = new HyperLinkStructure();
                info.nStart = nIndex;
                // Positions refer to the text once both markers are removed. For "ab%LINK:cd%$ef",
                // nIndex is 2 and nLinkEnd is 10, so nEnd is 4 and "cd" spans 2..4 of "abcdef".
                info.nEnd = nLinkEnd - 6;
                // Links are found left to right, so the list is sorted by nStart, which the
                // rendering loop relies on.
                listLink.Add(info);

                // The closing marker is removed first so nIndex stays valid. Removing the opening
                // marker first would shift nLinkEnd left by 6.
                text = text.Remove(nLinkEnd, 2);

                text = text.Remove(nIndex, 6);
            }

            if (arnButtonNumber != null)
            {
                // On a count mismatch the method returns before building the paragraph, so the
                // text box keeps its previous content.
                if (listLink.Count != arnButtonNumber.Length)
                {
                    WriteLog("Wording link number doesn't match button number count");
                    return;
                }
                for (int i = 0; i < listLink.Count; i++)
                {
                    HyperLinkStructure info = listLink[i];
                    info.nLinkNum = arnButtonNumber[i];
                    listLink[i] = info;
                }
            }

            // Builds one paragraph by walking the text with nIndex. Plain runs and hyperlinks are
            // added in order until the end is reached. For "abcdef" with link 2..4, the result is
            // "ab" plain, then link "cd", then "ef" plain.
            Paragraph paragraph = new Paragraph();
            paragraph.Margin = new Thickness(0);
            paragraph.LineHeight = 25;

            nIndex = 0;
            while ((nIndex != text.Length))
            {
                if (0 != listLink.Count)
                {
                    HyperLinkStructure info = listLink[0];

                    if (info.nStart > nIndex)
                    {
                        // Text between the previous position and this link's start is added as a
                        // plain run. Nothing is added when the link starts right at nIndex.
                        Run run = new Run(text.Substring(nIndex, info.nStart - nIndex));
                        run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                        paragraph.Inlines.Add(run);
                    }
                    Hyperlink hyperLink = new Hyperlink();
                    hyperLink.IsEnabled = true;
                    hyperLink.Inlines.Add(text.Substring(info.nStart, info.nEnd - info.nStart));
                    hyperLink.NavigateUri = new Uri("https://www.vendor.example/tw/");
                    // info is declared inside the loop body, so each handler captures its own copy
                    // and its own nLinkNum. The handler runs LinkEventTrigger; this code never
                    // opens the Uri itself.
                    hyperLink.RequestNavigate += (sender, args) =>
                    {
                        LinkEventTrigger(info.nLinkNum);
                    };
                    hyperLink.Style = FindResource("HyperLinkStyle") as Style;
                    paragraph.Inlines.Add(hyperLink);

                    // Jumps past the link. Any text after the last link is handled by the else
                    // branch once the list is empty.
                    nIndex = info.nEnd;
                    listLink.RemoveAt(0);
                }
                else
                {
                    Run run = new Run(text.Substring(nIndex, text.Length - nIndex));
                    run.Foreground = new SolidColorBrush(CommonFunction.ColorFromString("#B6C3D6"));
                    paragraph.Inlines.Add(run);
                    nIndex = text.Length;
                }
            }

            richTextbox.Document.Blocks.Add(paragraph);
            // The new paragraph is added first, so the first block is the one that was already in
            // the document. Removing it leaves the built paragraph in its place.
            richTextbox.Document.Blocks.Remove(richTextbox.Document.Blocks.FirstBlock);
            richTextbox.UpdateLayout();
        }

        /// <summary>
        /// Link numbers 1, 2, 3 and 100 to 103 open the localized support page. Any other number,
        /// including the default 0, does nothing. A failure starting the process is logged rather
        /// than thrown into the UI.
        /// </summary>
        void LinkEventTrigger(int nLinkNum)
        {
            try
            {
                switch (nLinkNum)
                {
                    case 1:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 2:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 3:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 100:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 101:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 102:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    case 103:
                        WriteLog("Click support link");
                        System.Diagnostics.Process.Start(Startup.LoadLanguage("LinkSupportPage"));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
            }
        }

        public int get_result()
        {
            return g_result;
        }

        private void messageboxButtonLeft_Click(object sender, RoutedEventArgs e)
        {
            // The cast expects the int stored by the constructor. Setting DialogResult closes a
            // dialog shown with ShowDialog.
            g_result = (int)this.messageboxButtonLeft.DataContext;
            this.DialogResult = true;
        }

        private void messageboxButtonRight_Click(object sender, RoutedEventArgs e)
        {
            g_result = (int)this.messageboxButtonRight.DataContext;
            this.DialogResult = true;
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing anywhere on it.
            this.DragMove();
        }

        /// <summary>
        /// Resets the RichTextBox cursor to an arrow while the mouse moves over the message,
        /// instead of the text-editing cursor.
        /// </summary>
        private void messageboxText_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var richTextBox = sender as RichTextBox;
            if (null != richTextBox)
                richTextBox.Cursor = System.Windows.Input.Cursors.Arrow;
        }
   }
}
