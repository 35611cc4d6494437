using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Evmetix.Live.Ink;
using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink.DocumentModel
{
  /// <summary>
  /// Defines a document model of Evmetix Pen. A document is a set of pages.
  /// </summary>
  public abstract class Document : IProperties
  {
    /// <summary>
    /// Hidden base constructor.
    /// </summary>
    protected Document()
    {
    }


    #region Properties

    /// <summary>
    /// A set of document pages.
    /// </summary>
    public Page[] Pages
    {
      get
      {
        return _pages.ToArray();
      }
    }
    /// <summary>
    /// Returns a set of document pages which has Missing Shelf in PageAddress so their address is not known
    /// but they may belong to this document.
    /// </summary>
    public Page[] UndefinedPages
    {
      get
      {
        return _undefinedPages.ToArray();
      }
    }


    /// <summary>
    /// Get the property with the specified name.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns>If there is a property with the specified name it is returned, otherwise the retyurn value is null.</returns>
    public object GetProperty(string propertyName)
    {
      Property prop =
        (from pr in _properties
         where pr.Name == propertyName
         select pr).FirstOrDefault();

      return prop;
    }

    /// <summary>
    /// Properties of the document.
    /// </summary>
    public Property[] Properties { get { return _properties.ToArray(); } }

    #endregion

    #region Document management.
    /// <summary>
    /// Find the page with the specified address
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public Page GetPage(PageAddress address)
    {
      Page pageToFind = Pages.Where(page => page.Address == address).FirstOrDefault();
      if (pageToFind == null)
        pageToFind = UndefinedPages.Where(page => page.Address == address).FirstOrDefault();
      return pageToFind;
    }

    public void AddStrokes(InkItem[] inkData)
    {
      foreach (var inkItem in inkData)
      {
        var stroke = inkItem as Stroke;
        if (stroke != null)
        {
          var sAdd = stroke.PageAddress;
          if (sAdd.IsStyle())
          {
            _Style.UpdateStyle(stroke);
          }
          else
          {
            var page = GetPage(sAdd);
            if (page == null)
            {
              page = new Page();
              page.Address = stroke.PageAddress;
              _undefinedPages.Add(page);
            }
            //Set the style on this stroke
            stroke.Style = _Style;
            //Add the the stroke to the page
            page.AddStrokes(new Stroke[] { stroke });

          }
        }
      }
    }



    public void RemoveStrokes(InkItem[] inkDataToRemove)
    {
      foreach (var inkItem in inkDataToRemove)
      {
        var stroke = inkItem as Stroke;
        if (stroke != null)
        {
          var page = GetPage(stroke.PageAddress);
          if (page != null)
            page.RemoveStrokes(new Stroke[] { stroke });
        }
      }
      //Remove pages without strokes from _undefinedPages
      var temp = new List<Page>();
      foreach (var page in _undefinedPages)
      {
        if (page.StrokeItems.Length == 0)
          temp.Add(page);
      }
      foreach (var page in temp)
      {
        _undefinedPages.Remove(page);
      }
    }
    public void ClearStrokes()
    {
      foreach (var page in _pages)
      {
        page.ClearStrokes();
      }
      _undefinedPages.Clear();
    }

    /// <summary>
    /// Get all Strokes from document.
    /// </summary>
    /// <returns>Stroke set imbedded into InkData.</returns>
    public InkData GetStrokes()
    {
      List<Page> allDocPages = new List<Page>();
      allDocPages.AddRange(_pages);
      allDocPages.AddRange(_undefinedPages);
      InkData retData = new InkData();
      foreach (var page in allDocPages)
      {
        retData.InkItems.AddRange(page.StrokeItems);
      }
      return retData;
    }

    /// <summary>
    /// Create Document from PAD file.
    /// </summary>
    /// <param name="filePath">FileInfo object to PAD file.</param>
    /// <returns>Instance of type PadDocumentImpl.</returns>
    public static Document Create(FileInfo filePath)
    {
      if (filePath == null)
        throw (new InvalidParameterException("PAD file path is null."));
      if (String.Compare(filePath.Extension, ".pad", true) == 0)
      {
        return new PadDocumentImpl(new FileStream(filePath.ToString(), FileMode.Open));
      }
      return null;      // can't create document of unknown type
    }
    #endregion

    #region Protected
    protected List<Page> _pages;
    protected List<Page> _undefinedPages;
    protected List<Property> _properties;

    #endregion

    #region private

    private InkStyle _Style = InkStyle.Default;
    #endregion
  }


  /// <summary>
  /// A manager of Strokes with different PageAddresses. It can also manage Documents which are sets of pages.
  /// </summary>
  public class DocumentManager
  {
    #region Construction
    /// <summary>
    /// A construcotr without parameters because no initial context is required.
    /// </summary>
    public DocumentManager()
    {
    }
    #endregion
    /// <summary>
    /// Set of documents currently managed.
    /// </summary>
    List<Document> _documents = new List<Document>();
    /// <summary>
    /// Undefined pages, i.e. having no book and no page, but only shelf.
    /// </summary>
    private List<Page> _undefinedPages = new List<Page>();

    #region Document management.
    /// <summary>
    /// Managed pages.
    /// </summary>
    public Page[] Pages
    {
      get
      {
        List<Page> pages = new List<Page>();
        foreach (var doc in _documents)
        {
          var docPages = doc.Pages;
          if (docPages != null)
            pages.AddRange(docPages);
        }
        return pages.ToArray();
      }
    }
    /// <summary>
    /// Returns a set of undefined pages which has Missing Shelf in PageAddress so their address is not known
    /// but they may belong to this document.
    /// </summary>
    public Page[] UndefinedPages
    {
      get
      {
        return _undefinedPages.ToArray();
      }
    }

    /// <summary>
    /// Find the page with the specified address
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public Page GetPage(PageAddress address)
    {
      foreach (var doc in _documents)
      {
        var page = doc.GetPage(address);
        if (page != null)
          return page;
      }
      var undPage = UndefinedPages.Where(page => page.Address == address).FirstOrDefault();
      return undPage;
    }

    /// <summary>
    /// Move new strokes to the managed space.
    /// </summary>
    /// <param name="inkData">New ink data.</param>
    public void AddStrokes(InkItem[] inkData)
    {
      if (inkData == null)
      {
        throw new InvalidParameterException("null Strokes cannot be added.");
      }
      foreach (var inkItem in inkData)
      {
        var stroke = inkItem as Stroke;
        if (stroke != null)
        {
          PageAddress sAdd = stroke.PageAddress;
          if (sAdd.IsStyle())
          {
            _Style.UpdateStyle(stroke);
          }
          else
          {
            var page = GetPage(sAdd);
            if (page == null)
            {
              page = new Page();
              page.Address = stroke.PageAddress;
              _undefinedPages.Add(page);
            }
            // Set the style on this stroke
            stroke.Style = _Style;
            // Add the the stroke to the page
            page.AddStrokes(new Stroke[] { stroke });

          }
        }
      }
    }
    private InkStyle _Style = InkStyle.Default;


    public void RemoveStrokes(InkItem[] inkDataToRemove)
    {
      if (inkDataToRemove == null)
      {
        throw new InvalidParameterException("null Strokes cannot be removed.");
      }
      foreach (var inkItem in inkDataToRemove)
      {
        var stroke = inkItem as Stroke;
        if (stroke != null)
        {
          var page = GetPage(stroke.PageAddress);
          if (page != null)
            page.RemoveStrokes(new Stroke[] { stroke });
        }
        //Remove pages without strokes from _undefinedPages
        var temp = new List<Page>();
        foreach (var page in _undefinedPages)
        {
          if (page.StrokeItems.Length == 0)
            temp.Add(page);
        }
        foreach (var page in temp)
        {
          _undefinedPages.Remove(page);
        }
      }
    }

    public void ClearStrokes()
    {
      foreach (var doc in _documents)
      {
        doc.ClearStrokes();
      }
      _undefinedPages.Clear();
    }

    /// <summary>
    /// Add the specified document to DocumentManager
    /// </summary>
    /// <param name="doc">Document to add.</param>
    public void AddDocument(Document doc)
    {
      if (doc == null)
      {
        throw new InvalidParameterException("Null document cannot be added");
      }
      if (doc.GetStrokes() != null && doc.GetStrokes().InkItems != null && doc.GetStrokes().InkItems.Count > 0)
      {
        throw new InvalidParameterException("Adding document with strokes is not supported.");
      }
      // check if it contain similar pages (with same pagecodes) and add the new pages to undefined
      foreach (var docPage in doc.Pages)
      {
        foreach (var doc1 in _documents)
        {
          foreach (var docPage1 in doc1.Pages)
          {
            if (docPage.Address == docPage1.Address)
              throw new PageAddressUsedException(docPage1.Address.ToString() + " already added in DocumentManager.");
          }
        }
      }
 
      // all unknown pages, which should belong to the new document, move from _undefinedPages to the just added document
      for (int i = _undefinedPages.Count - 1; i >= 0; --i)
      {
        var und = _undefinedPages[i];
        foreach (var docPage in doc.Pages)
        {
          if (und.Address == docPage.Address)
          {
            docPage.AddStrokes(und.StrokeItems);
            _undefinedPages.RemoveAt(i);
            break;
          }
        }
      }

      _documents.Add(doc);   
    }

    /// <summary>
    /// Remove document from the DmanageStrokes.
    /// </summary>
    /// <param name="doc">Document to remove.</param>
    public void RemoveDocument(Document doc)
    {
      if (doc == null)
      {
        throw new InvalidParameterException("Null document cannot be removed");
      }
      if (!_documents.Contains(doc))
      {
        return;
      }
      _documents.Remove(doc);
      foreach (var page in doc.Pages)
      {
        if (page.StrokeItems != null && page.StrokeItems.Length>0)
        {
          Page undPage = new Page();
          undPage.Address = page.Address;
          undPage.AddStrokes(page.StrokeItems);
          _undefinedPages.Add(undPage);
        }
      }
    }
    #endregion
  }
}
