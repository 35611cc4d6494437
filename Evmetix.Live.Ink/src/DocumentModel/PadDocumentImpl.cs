using System;
using System.Collections.Generic;
using System.Linq;
using Evmetix.nPadReader;
using System.IO;
using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink.DocumentModel
{
  /// <summary>
  /// Defines a document model of Evmetix Pen. A document is a set of pages.
  /// </summary>
  internal class PadDocumentImpl : Document
  {
    // Pad object from nPadReader.
    private Pad Pad;

    /// <summary>
    /// A PAD document constructor.
    /// </summary>
    /// <param name="documentStream">Document stream containing PAD file.</param>
    public PadDocumentImpl(Stream documentStream)
    {
      if (documentStream == null)
      {
        throw new InvalidParameterException("The stream to create document cannot be empty");
      }
      // Pad class requires byte[] as parameter, so covert stream to that array.
      byte[] padBuff;
      padBuff = ToByteArray(documentStream);
      documentStream.Close();

      // Create nPadReader Pad class.
      Pad = new nPadReader.Pad(padBuff);
      // Initialize properties.
      _properties = PadPropertyImpl.InitializeProperties(Pad.Properties);
      // Initialize pages.
      InitiliazePages();
      // Initialize undefined pages.
      InitiliazeUnderfinedPages();
    }

    private byte[] ToByteArray(Stream stream)
    {
      stream.Position = 0;
      byte[] buffer = new byte[stream.Length];
      int totalBytesCopied = 0;
      while (totalBytesCopied < stream.Length)
        totalBytesCopied += stream.Read(buffer, totalBytesCopied, Convert.ToInt32(stream.Length) - totalBytesCopied);
      return buffer;
    }
    /// <summary>
    /// Initialize document pages. Share the dimension data with pages.
    /// </summary>
    private void InitiliazePages()
    {
      _pages = new List<Page>();
      foreach (var padPage in Pad.Pages)
      {
        if (!padPage.PageAddress.Contains('*')) //Known address?
        _pages.Add(new PadPageImpl(padPage));
      }
    }
    /// <summary>
    /// Initialize undefined pages
    /// </summary>
    private void InitiliazeUnderfinedPages()
    {
      _undefinedPages = new List<Page>();
    }
  }
}
