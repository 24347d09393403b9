/*
 * Hosts a DocumentViewer that Navigate fills with the fixed document sequence read from an XPS
 * file opened read-only.
 */
using System;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace Talrotro.FunctionBuilder.UI.View.Splashes
{
    /// <summary>
    /// Interaction logic for DocumentViewerSplash.xaml
    /// </summary>
    public partial class DocumentViewerSplash : UserControl
    {
        public DocumentViewerSplash()
        {
            InitializeComponent();
        }

        public void Navigate(String documentPath)
        {
            // Any exception from opening or reading the file is caught and dropped, so the viewer
            // keeps whatever document it showed before.
            try
            {
                var xpsDoc = new XpsDocument(documentPath, System.IO.FileAccess.Read);
                DocumentViewer.Document = xpsDoc.GetFixedDocumentSequence();
            }
            catch (Exception)
            {
            }
        }
    }
}
